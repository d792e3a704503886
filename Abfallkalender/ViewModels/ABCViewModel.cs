/*
 * Drives the waste-ABC list page. OnAppearing clears the selection and reloads all items from
 * DataStore into two collections: Items, which is shown to the user, and OriginalSourceItems,
 * which keeps the unfiltered copy. FilterItems handles a search box's text changes and narrows
 * Items in place against that copy. Setting SelectedItem navigates to the detail page, passing the
 * item's ID as the ItemId query parameter.
 */
using Abfallkalender.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;


namespace Abfallkalender.ViewModels
{
    public class ABCViewModel : BaseViewModel
    {
        private Item _selectedItem;

        public ObservableCollection<Item> Items { get; }
        public ObservableCollection<Item> OriginalSourceItems { get; }

        public Command LoadItemsCommand { get; }
        public Command<Item> ItemTapped { get; }

        public ABCViewModel()
        {
            Title = "Abfall ABC";
            Items = new ObservableCollection<Item>();
            OriginalSourceItems = new ObservableCollection<Item>();

            ItemTapped = new Command<Item>(OnItemSelected);

        }

        async Task ExecuteLoadItemsCommand()
        {

            IsBusy = true;

            try
            {
                // Both collections are cleared first so that reloading does not duplicate entries.
                // A null result from GetItemsAsync leaves both collections empty.
                Items.Clear();
                OriginalSourceItems.Clear();

                var items = await DataStore.GetItemsAsync(true);

                if (items != null)
                {
                    foreach (var item in items)
                    {
                        Items.Add(item);
                        OriginalSourceItems.Add(item);
                    }
                }

            }
            catch (Exception)
            {
            }
            finally
            {
                IsBusy = false;
            }
        }

        private void LoadItemInConstruction()
        {
            Item newItem = new Item();
            newItem.ID = "in construction";
            newItem.Name = "Abfall ABC ist Im Aufbau";
            Items.Add(newItem);
        }
        public void FilterItems(object sender, TextChangedEventArgs e)
        {

            var searchTerm = e.NewTextValue;

            if (string.IsNullOrWhiteSpace(searchTerm))
            {
                searchTerm = string.Empty;
            }

            // Blank input is turned into an empty string, and every name contains the empty
            // string, so the filtered list then holds all items.
            searchTerm = searchTerm.ToLowerInvariant();

            List<Item> filteredList = OriginalSourceItems.Where(x => x.Name.ToLowerInvariant().Contains(searchTerm)).ToList();

            // An empty search term rebuilds Items from scratch, which restores the original source
            // order.
            if (string.IsNullOrWhiteSpace(searchTerm))
            {
                Items.Clear();
                foreach (var currentItem in OriginalSourceItems)
                {
                    Items.Add(currentItem);
                }
                return;
            }
            else
            {
                // Items is updated in place rather than rebuilt: non-matches are removed and
                // missing matches are appended. For example, with A, B, C shown and only B
                // matching, Items becomes B. Widening the search to all three then gives B, A, C,
                // so the order can differ from the source.
                foreach (var currentItem in OriginalSourceItems)
                {
                    if (!filteredList.Contains(currentItem))
                    {
                        Items.Remove(currentItem);
                        continue;
                    }

                    if (!Items.Contains(currentItem))
                    {
                        Items.Add(currentItem);
                    }
                }
            }
        }

        public async void OnAppearing()
        {
            IsBusy = true;
            SelectedItem = null;
            await ExecuteLoadItemsCommand();
        }


        public Item SelectedItem
        {
            get => _selectedItem;
            set
            {
                SetProperty(ref _selectedItem, value);
                // The setter calls OnItemSelected on every assignment. The null set in OnAppearing
                // returns early there, so clearing the selection does not navigate.
                OnItemSelected(value);
            }
        }

        async void OnItemSelected(Item item)
        {
            if (item == null)
                return;

            // The placeholder entry with this ID cannot be opened as a detail page.
            if (item.ID == "in construction")
                return;

            await Xamarin.Forms.Shell.Current.GoToAsync($"ABCItemDetailPage?ItemId={item.ID}");
        }
    }
}
