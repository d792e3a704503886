/*
 * Holds one bindable name string whose setter always raises a change notification through the base
 * view model.
 */
using Abfallkalender.ViewModels;

namespace Abfallkalender.Models
{
	public class AddressName : BaseViewModel
	{
		private string name;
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
	}
}
