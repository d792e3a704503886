/*
 * Backs the detail page for one waste-ABC entry. When Shell sets the ItemId query parameter, an
 * asynchronous load from DataStore fills Id, Text, Name and the list of disposal entries. Every
 * property except Id raises change notification through SetProperty. Tapping a disposal entry
 * opens its link in the system browser. If the link is missing or cannot be opened, a message is
 * shown through the shared message service.
 */
using Abfallkalender.Models;
using System;
using Xamarin.Forms;
using Abfallkalender.Services;

namespace Abfallkalender.ViewModels
{
    /// <summary>
    /// Shell navigation copies the ItemId query parameter into the ItemId property, and that setter
    /// is what starts loading the entry.
    /// </summary>
    [QueryProperty(nameof(ItemId), nameof(ItemId))]
    public class ABCItemDetailViewModel : BaseViewModel
    {
		private readonly Interfaces.IMessageService _messageService;
		private int itemId;
        private string text;
        private string name;
        private System.Collections.Generic.List<WasteAbcDisposalViewModel> wasteAbcDisposalViewModelList;
        public Command<WasteAbcDisposalViewModel> ItemTapped { get; }

        public ABCItemDetailViewModel()
        {
			WasteAbcDisposalViewModelList = new System.Collections.Generic.List<WasteAbcDisposalViewModel>();
			ItemTapped = new Command<WasteAbcDisposalViewModel>(OnItemSelected);

			// GlobalInstance returns one shared service instance instead of creating a new one for
			// each view model.
			_messageService = DependencyService.Get<Interfaces.IMessageService>(DependencyFetchTarget.GlobalInstance);
		}

		public int Id { get; set; }

        public string Text
        {
            get => text;
            set => SetProperty(ref text, value);
        }
        public string Name
        {
            get => name;
            set => SetProperty(ref name, value);
        }

        public System.Collections.Generic.List<WasteAbcDisposalViewModel> WasteAbcDisposalViewModelList
        {
            get => wasteAbcDisposalViewModelList;
            set => SetProperty(ref wasteAbcDisposalViewModelList, value);
        }

        public int ItemId
        {
            get
            {
                return itemId;
            }
            set
            {
                itemId = value;
                // The load is fire-and-forget: the setter returns before the data arrives, and the
                // bound properties update later.
                LoadItemId(value);
            }
        }

        public async void LoadItemId(int itemId)
        {
            try
            {
                var item = await DataStore.GetItemAsync(itemId);
                Id = item.ID;
                Text = item.Remark;
                Name = item.Name; 
                WasteAbcDisposalViewModelList = item.WasteAbcDisposalViewModelList;
            }
            catch (Exception)
            {
            }

        }
        private async void OnItemSelected(WasteAbcDisposalViewModel item)
        {
            if (item == null) return;
			// A null link is turned into an empty string, so null and empty both lead to the
			// no-link message. This changes the tapped item itself.
			if (item.Link == null)
			{
				item.Link = "";
			}
			try
			{
				if (item.Link != "")
				{
					await Xamarin.Essentials.Browser.OpenAsync(item.Link);
				}
				else
				{
					await _messageService.ShowAsync("Es ist kein Link verfügbar");
				}
			}
			catch (Exception)
			{
				await _messageService.ShowAsync("Error: Link existiert nicht");
			}
        }
    }
}
