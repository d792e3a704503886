/*
 * Holds one scheduled entry for display: an id, a name, an execution date, a bin size, icon data,
 * cycle text and an optional address with its visibility flag. Each setter stores its field and
 * raises a change notification with the property's name. AppCalendarIconUrl, Icon and Cycle return
 * early when the value is unchanged, so reassigning the same string raises nothing, while the
 * other setters notify on every assignment.
 */
using System;
using Abfallkalender.ViewModels;

namespace Abfallkalender.Models
{
    public class NextAppointment : BaseViewModel
    {
        private int id;
        private string name;
        private DateTime executionDate;

        private string binSize;
        private string appCalendarIconUrl;
        private string icon;
        private string cycle;
		private string _address;
		private bool _isAddressVisible;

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
        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
				OnPropertyChanged("Name");
			}
        }
        /// <summary>
        /// Stores the full DateTime as given, time of day included.
        /// </summary>
        public DateTime ExecutionDate
        {
            get
            {
                return executionDate;
            }
            set
            {
                executionDate = value;
				OnPropertyChanged("ExecutionDate");
			}
        }
        public string BinSize
        {
            get
            {
                return binSize;
            }
            set
            {
                binSize = value;
				OnPropertyChanged("BinSize");
			}
        }
        public string AppCalendarIconUrl
        {
            get
            {
                return appCalendarIconUrl;
            }
            set
            {
                // String == compares values, so an equal string from a different source also
                // counts as unchanged and is skipped.
                if (appCalendarIconUrl == value)
                    return;
                appCalendarIconUrl = value;
                OnPropertyChanged("AppCalendarIconUrl");
            }
        }
       
        public string Icon
        {
            get
            {
                return icon;
            }
            set
            {
                if (icon == value)
                    return;
                icon = value;
                OnPropertyChanged("Icon");
            }
        }

        public string Cycle
        {
            get
            {
                return cycle;
            }
            set
            {
                if (cycle == value)
                    return;
                cycle = value;
                OnPropertyChanged("Cycle");
            }
        }
		/// <summary>
		/// Address and IsAddressVisible are set independently, and assigning one does not change
		/// the other.
		/// </summary>
		public string Address
		{
			get
			{
				return _address;
			}
			set
			{
				_address = value;
				OnPropertyChanged("Address");
			}
		}
		public bool IsAddressVisible
		{
			get
			{
				return _isAddressVisible;
			}
			set
			{
				_isAddressVisible = value;
				OnPropertyChanged("IsAddressVisible");
			}
		}
	}
}
