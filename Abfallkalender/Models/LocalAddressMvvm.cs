/*
 * Wraps a saved LocalAddress row in a bindable object and builds a readable Name from its street
 * and house-number parts. Both constructors fill in the parts first and compose Name last, because
 * composing reads the parts. Every string getter and setter except Name's turns null into an empty
 * string, so Length checks on the parts cannot throw. Name is recomposed only when an empty string
 * is assigned to it; later changes to the parts leave an existing Name as it was.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using SQLite;

namespace Abfallkalender.Models
{
    public class LocalAddressMvvm : INotifyPropertyChanged
    {
		private string street;
		private string houseNumber;
		private string houseNumberExtra;
		private string houseNumberEnd;
		private string houseNumberExtraEnd;
		private string name;
		private string guid;
		private string wasteTypeExisting;
		private string wasteTypeSelected;
		private string wasteHour;
		private string wasteDays;

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// CallerMemberName fills in the property name when it is omitted, though every setter here
		/// passes it explicitly.
		/// </summary>
		protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		/// <summary>
		/// Assigning an empty Name after all parts are empty makes the Name setter compose. It
		/// finds Street empty, so Name stays empty.
		/// </summary>
		public LocalAddressMvvm()
		{
			Street = "";
			HouseNumber = "";
			HouseNumberExtra = "";
			HouseNumberEnd = "";
			HouseNumberExtraEnd = "";
			Name = "";
		}

		/// <summary>
		/// Copies every column of the row, but MySQLAdressLoaded stays null, and a null argument
		/// throws. Example: Street "Ring", HouseNumber "5", Extra "a", End "9" and ExtraEnd "b"
		/// give "Ring, 5a - 9b". With End empty the result is "Ring, 5a", and with Street also
		/// empty it is "".
		/// </summary>
		public LocalAddressMvvm(LocalAddress AdressSQL)
		{
			this.Id = AdressSQL.Id;
			this.Street = AdressSQL.Street;
			this.HouseNumber = AdressSQL.HouseNumber;
			this.HouseNumberExtra = AdressSQL.HouseNumberExtra;
			this.HouseNumberEnd = AdressSQL.HouseNumberEnd;
			this.HouseNumberExtraEnd = AdressSQL.HouseNumberExtraEnd;
			this.Guid = AdressSQL.Guid;
			this.WasteTypeExisting = AdressSQL.WasteTypeExisting;
			this.WasteTypeSelected = AdressSQL.WasteTypeSelected;
			this.WasteDays = AdressSQL.WasteDays;
			this.WasteHour = AdressSQL.WasteHour;
			// HouseNumberEnd is tested before Street, so a range is shown even when Street is
			// empty. For example, HouseNumber "5" and End "9" with no street give ", 5 - 9".
			if (HouseNumberEnd.Length > 0)
			{
				Name = Street + ", " + HouseNumber + HouseNumberExtra + " - " + HouseNumberEnd + HouseNumberExtraEnd;
			}
			else if (Street.Length > 0)
			{
				Name = Street + ", " + HouseNumber + HouseNumberExtra;
			}
			else Name = "";

		}

		public int Id { get; set; }

		public string Street
		{
			get
			{
				// Replaces a null field with an empty string on read as well as on write, which
				// covers instances whose field was never assigned. The other part getters do the
				// same.
				if (street == null)
				{
					street = "";
				}
				return street;
			}

			set
			{
				if (value == null)
				{
					value = "";
				}
				street = value;
				OnPropertyChanged("Street");
			}
		}

		public string HouseNumber
		{
			get
			{
				if (houseNumber == null)
				{
					houseNumber = "";
				}
				return houseNumber;
			}
			set
			{
				if (value == null)
				{
					value = "";
				}
				// Unlike Street, this setter raises no change notification, so bindings to
				// HouseNumber do not refresh on assignment. The same holds for HouseNumberExtra
				// and HouseNumberEnd.
				houseNumber = value;
			}
		}

		public string HouseNumberExtra
		{
			get
			{
				if (houseNumberExtra == null)
				{
					houseNumberExtra = "";
				}
				return houseNumberExtra;
			}
			set
			{
				if (value == null)
				{
					value = "";
				}
				houseNumberExtra = value;
			}
		}

		public string HouseNumberEnd
		{
			get
			{
				if (houseNumberEnd == null)
				{
					houseNumberEnd = "";
				}
				return houseNumberEnd;
			}
			set
			{
				if (value == null)
				{
					value = "";
				}
				houseNumberEnd = value;
			}
		}
		public string HouseNumberExtraEnd
		{
			get
			{
				if (houseNumberExtraEnd == null)
				{
					houseNumberExtraEnd = "";
				}
				return houseNumberExtraEnd;
			}
			set
			{
				if (value == null)
				{
					value = "";
				}
				houseNumberExtraEnd = value;
				OnPropertyChanged("HouseNumberExtraEnd");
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
				// A null value is stored as is and returned by the getter, since only the empty
				// string triggers composition.
				name = value;
				// Assigning "" recomposes Name from the current parts with the same rules as the
				// row constructor. Any other value is kept verbatim.
				if (value == "")
				{
					if (HouseNumberEnd.Length > 0)
					{
						name = Street + ", " + HouseNumber + HouseNumberExtra + " - " + HouseNumberEnd + HouseNumberExtraEnd;
					}
					else if (Street.Length > 0)
					{
						name = Street + ", " + HouseNumber + HouseNumberExtra;
					}
					else name = "";
				}

				OnPropertyChanged("Name");
			}
		}
		public string Guid
		{
			get
			{
				if (guid == null)
				{
					guid = "";
				}
				return guid;
			}
			set
			{
				if (value == null)
				{
					value = "";
				}
				guid = value;
				OnPropertyChanged("Guid");
			}
		}
		public string WasteTypeExisting
		{
			get
			{
				if (wasteTypeExisting == null)
				{
					wasteTypeExisting = "";
				}
				return wasteTypeExisting;
			}
			set
			{
				if (value == null)
				{
					value = "";
				}
				wasteTypeExisting = value;
				OnPropertyChanged("WasteTypeExisting");
			}
		}
		public string WasteTypeSelected
		{
			get
			{
				if (wasteTypeSelected == null)
				{
					wasteTypeSelected = "";
				}
				return wasteTypeSelected;
			}
			set
			{
				if (value == null)
				{
					value = "";
				}
				wasteTypeSelected = value;
				OnPropertyChanged("WasteTypeSelected");
			}
		}

		public string WasteHour
		{
			get
			{
				if (wasteHour == null)
				{
					wasteHour = "";
				}
				return wasteHour;
			}
			set
			{
				if (value == null)
				{
					value = "";
				}
				wasteHour = value;
				OnPropertyChanged("WasteHour");
			}
		}

		public string WasteDays
		{
			get
			{
				if (wasteDays == null)
				{
					wasteDays = "";
				}
				return wasteDays;
			}
			set
			{
				if (value == null)
				{
					value = "";
				}
				wasteDays = value;
				OnPropertyChanged("WasteDays");
			}
		}

		/// <summary>
		/// Holds a LocalAddress row reference that neither constructor sets.
		/// </summary>
		public LocalAddress MySQLAdressLoaded { get; set; }
	}
}
