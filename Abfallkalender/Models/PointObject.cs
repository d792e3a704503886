/*
 * Extends ObjectType with a map position and a point-object type id, name and remark. One instance
 * therefore carries both the inherited display name, id and display flag and its own location.
 * Each new setter raises a change notification with its property's name.
 */
namespace Abfallkalender.Models
{
    public class PointObject : ObjectType
    {
        private double lat;
        private double lon;
        private int bmsPointObjectTypeId;
        private string remark;
        private string bmsPointObjectTypeName;

        /// <summary>
        /// Lat and Lon are stored as given with no range check, so any double value passes through
        /// unchanged.
        /// </summary>
        public double Lat
        {
            get
            {
                return lat;
            }
            set
            {
                lat = value;
                OnPropertyChanged("Lat");
            }
        }

        public double Lon
        {
            get
            {
                return lon;
            }
            set
            {
                lon = value;
                OnPropertyChanged("Lon");
            }
        }

        public int BmsPointObjectTypeId
        {
            get
            {
                return bmsPointObjectTypeId;
            }
            set
            {
                bmsPointObjectTypeId = value;
                OnPropertyChanged("BmsPointObjectTypeId");
            }
        }

        public string Remark
        {
            get
            {
                return remark;
            }
            set
            {
                remark = value;
                OnPropertyChanged("Remark");
            }
        }

        public string BmsPointObjectTypeName
        {
            get
            {
                return bmsPointObjectTypeName;
            }
            set
            {
                bmsPointObjectTypeName = value;
                OnPropertyChanged("BmsPointObjectTypeName");
            }
        }
    }
}
