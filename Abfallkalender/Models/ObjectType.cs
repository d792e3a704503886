/*
 * Holds a named object type with an id, a display flag that starts true, and an image name. Every
 * property except ImageName notifies bindings when set.
 */
using Abfallkalender.ViewModels;

namespace Abfallkalender.Models
{
    public class ObjectType : BaseViewModel
    {
        private string name;

        /// <summary>
        /// AppDisplayName is stored in the field called name.
        /// </summary>
        public string AppDisplayName
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
                OnPropertyChanged("AppDisplayName");
            }
        }

        private int id;
        public int ID
        {
            get
            {
                return id;
            }
            set
            {
                id = value;
                OnPropertyChanged("ID");
            }
        }

		bool isCurrentDisplayed = true;

		public bool IsCurrentDisplayed
		{
			get
			{
				return isCurrentDisplayed;
			}
			set
			{
				isCurrentDisplayed = value;
				OnPropertyChanged("IsCurrentDisplayed");
			}
		}

		public string ImageName
		{
			get;
			set;
		}
	}
}
