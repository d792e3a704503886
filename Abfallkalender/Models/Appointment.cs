/*
 * Describes one dated entry tied to a waste type as a bindable object. Each setter stores its
 * field and raises a change notification named after the property, so bound views refresh. Setting
 * Deadline also sets EndDeadline. The lowercase wastetypename, binsizename and zyktext properties
 * read through to BmsWasteTypeName, SizeName and CycleAsText whenever those are non-null, and fall
 * back to their own fields otherwise. IsVisbleIconMonthView is computed from
 * CounterOthersAppThisDay rather than read from its stored field.
 */
using System;
using Abfallkalender.ViewModels;
using Xamarin.Forms;

namespace Abfallkalender.Models
{
	public class Appointment : BaseViewModel
	{
		private int bmsWasteTypeId;
		private int id;
		private string bmsWasteTypeName;
		private Color color;
		private DateTime deadline;
		private DateTime enddeadline;
		private int emptyingCountCycle;
		private string sizeName;
		private int size;
		private int cycle;
		private int emptyingCount;
		private string cycleAsText;
		private string appCalendarIconUrl;
		private string icon;
		private int counterOthersAppThisDay;
		private bool isCurrentMonth;
		private bool isVisbleIconMonthView;
		private string _wastetypename;
		private string _binsizename;
		private string _zyktext;
		private string _address;
		private bool _isAddressVisible;
		public int BmsWasteTypeId
		{
			get
			{
				return bmsWasteTypeId;
			}
			set
			{
				bmsWasteTypeId = value;
				OnPropertyChanged("BmsWasteTypeId");
			}
		}
		public int Id
		{
			get
			{
				return id;
			}
			set
			{
				id = value;
				OnPropertyChanged("Id");
			}
		}
		public string BmsWasteTypeName
		{
			get
			{
				return bmsWasteTypeName;
			}
			set
			{
				bmsWasteTypeName = value;
				OnPropertyChanged("BmsWasteTypeName");
			}
		}
		public Color Color
		{
			get
			{
				return color;
			}
			set
			{
				color = value;
				OnPropertyChanged("Color");
			}
		}
		public DateTime Deadline
		{
			get
			{
				return deadline;
			}
			set
			{
				deadline = value;
				// Keeps EndDeadline eight hours before Deadline. For example, a Deadline at 06:00
				// yields an EndDeadline of 22:00 on the previous day. The EndDeadline notification
				// fires before the Deadline one, and assigning EndDeadline directly afterwards
				// overrides it until Deadline is set again.
				EndDeadline = deadline.AddHours(-8);
				OnPropertyChanged("Deadline");
			}
		}
		public DateTime EndDeadline
		{
			get
			{
				return enddeadline;
			}
			set
			{
				enddeadline = value;
				OnPropertyChanged("EndDeadline");
			}
		}
		public int EmptyingCountCycle
		{
			get
			{
				return emptyingCountCycle;
			}
			set
			{
				emptyingCountCycle = value;
				OnPropertyChanged("EmptyingCountCycle");
			}
		}
		public string SizeName
		{
			get
			{
				return sizeName;
			}
			set
			{
				sizeName = value;
				OnPropertyChanged("SizeName");
			}
		}
		public int Size
		{
			get
			{
				return size;
			}
			set
			{
				size = value;
				OnPropertyChanged("Size");
			}
		}
		public int Cycle
		{
			get
			{
				return cycle;
			}
			set
			{
				cycle = value;
				OnPropertyChanged("Cycle");
			}
		}
		public int EmptyingCount
		{
			get
			{
				return emptyingCount;
			}
			set
			{
				emptyingCount = value;
				OnPropertyChanged("EmptyingCount");
			}
		}

		public string CycleAsText
		{
			get
			{
				return cycleAsText;
			}
			set
			{
				cycleAsText = value;
				OnPropertyChanged("CycleAsText");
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
				// Returns early when the value is unchanged, so assigning the same URL again
				// stores nothing and raises no event; Icon below follows the same rule.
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

		public int CounterOthersAppThisDay
		{
			get
			{
				return counterOthersAppThisDay;
			}
			set
			{
				counterOthersAppThisDay = value;
				OnPropertyChanged("CounterOthersAppThisDay");
			}
		}

		public bool IsCurrentMonth
		{
			get
			{
				return isCurrentMonth;
			}
			set
			{
				isCurrentMonth = value;
				OnPropertyChanged("IsCurrentMonth");
			}
		}

		public bool IsVisbleIconMonthView
		{
			get
			{
				// Reads only CounterOthersAppThisDay and ignores the stored field. A count of 0 or
				// 1 shows the icon, and 2 or more hides it. A value given to the setter is stored
				// but never returned here.
				if (CounterOthersAppThisDay > 1)
					return false;
				else
					return true;
			}
			set
			{
				isVisbleIconMonthView = value;
				OnPropertyChanged("IsVisbleIconMonthView");
			}
		}
		public string wastetypename
		{
			get
			{
				
				// Prefers BmsWasteTypeName whenever it is non-null, even when it is an empty
				// string. A value set through this property only shows while BmsWasteTypeName is
				// null.
				if (bmsWasteTypeName != null)
					return bmsWasteTypeName;
				return _wastetypename;
			}
			set
			{
				_wastetypename = value;
				OnPropertyChanged("wastetypename");
			}
		}
		public string binsizename
		{
			get
			{
				// Uses the same fallback as wastetypename: SizeName wins when non-null, otherwise
				// the value set here is returned.
				if (sizeName != null)
					return sizeName;
				return _binsizename;

			}
			set
			{
				_binsizename = value;
				OnPropertyChanged("binsizename");
			}
		}
		public string zyktext
		{
			get
			{
				// CycleAsText wins when non-null; otherwise the value set through zyktext is
				// returned.
				if (cycleAsText != null)
					return cycleAsText;
				return _zyktext;

			}
			set
			{
				_zyktext = value;
				OnPropertyChanged("zyktext");
			}
		}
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
