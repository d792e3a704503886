/*
 * Describes a house number or a range as bindable strings: a start and an end, each with an extra
 * part, plus a display text. Every setter raises a change notification.
 */
using Abfallkalender.ViewModels;

namespace Abfallkalender.Models
{
    public class HouseNumbers : BaseViewModel
    {
		private string displayNumber;
		private string houseNumberStart;
		private string houseNumberStartExtra;
		private string houseNumberEnd;
		private string houseNumberEndExtra;

		/// <summary>
		/// Only HouseNumberStart and DisplayNumber start as empty strings. The end value and both
		/// extra parts stay null until set, so callers must check them before reading Length.
		/// </summary>
		public HouseNumbers()
		{
			HouseNumberStart = "";
			DisplayNumber = "";
		}

		public string DisplayNumber
		{
			get
			{
				return displayNumber;
			}
			set
			{
				displayNumber = value;
				OnPropertyChanged("DisplayNumber");
			}
		}

		public string HouseNumberStart
		{
			get
			{
				return houseNumberStart;
			}
			set
			{
				houseNumberStart = value;
				OnPropertyChanged("HouseNumberStart");
			}
		}

		public string HouseNumberStartExtra
        {
            get
            {
				return houseNumberStartExtra;
            }
            set
            {
				houseNumberStartExtra = value;
				OnPropertyChanged("HouseNumberStartExtra");
			}
        }

        public string HouseNumberEnd
		{
			get
			{
				return houseNumberEnd;
			}
			set
			{
				houseNumberEnd = value;
				OnPropertyChanged("HouseNumberEnd");
			}
		}

        public string HouseNumberEndExtra
        {
            get
            {
				return houseNumberEndExtra;
			}
            set
            {
				houseNumberEndExtra = value;
				OnPropertyChanged("HouseNumberEndExtra");
			}
        }
    }
}
