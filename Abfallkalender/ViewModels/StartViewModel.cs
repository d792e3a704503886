using Abfallkalender.Models;
using Abfallkalender.Services;
using Newtonsoft.Json;
using Plugin.Calendars;
using Plugin.Calendars.Abstractions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Syncfusion.ListView.XForms;
using Syncfusion.XForms.TextInputLayout;
using Xamarin.Forms.Internals;

namespace Abfallkalender.ViewModels
{
    /// <summary>
    /// View model for the start page: shows the pickup dates for the stored default address or, in
    /// multi-address mode, for one chosen address or for all addresses merged.
    /// </summary>
    public class StartViewModel : BaseViewModel
    {
        private string address;
        private ObservableCollection<NextAppointment> items;
        private ObservableCollection<NextAppointment> mySortesItems;
        private ObservableCollection<LocalAddressMvvm> myAddresses;
        private LocalAddressMvvm selectedAddressItem;

        private bool IsComboboxAdressesAlreadyLoaded; // Here we check if the combobox is loaded already so not trigger unecessry code
        private bool mustSelectAddress;
        private readonly Interfaces.IMessageService _messageService;
        private string ServerEndpoint;
        private string UrlRoot;
        private OSAppTheme currentTheme;
        private PermissionStatus permision;
        private bool isPermissionExportCalendarAskedAlready;
        private bool FormAlreadyLoadedFirsTime; //Here we check if the Main form has been loaded already so not trigger unecessry code
        private bool IsRreplacingDeletedAddress; // We are deleting one address and want te replace with LastSeletectAddress
        private bool IsLoadingAddress; // We came from Async part LoadAllAddresses and doing Sync right after Async so do not need some call
        private bool ComboboxLoadedFirsTime; // First time the combobox is loaded since app restart so we can set up the lastcombobox address

        public string Address
        {
            get { return address; }
            set { address = value; OnPropertyChanged("Address"); }
        }
        public ObservableCollection<NextAppointment> Items
        {
            get { return items; }
            set
            {
                items = value;
            }
        }
        public ObservableCollection<NextAppointment> MySortedItems
        {
            get { return mySortesItems; }
            set
            {
                // The setter stores a sorted copy ordered by ExecutionDate, so the instance passed
                // in is never the one kept, and a null value throws.
                mySortesItems = new ObservableCollection<NextAppointment>(value.OrderBy(x => x.ExecutionDate));
                OnPropertyChanged("MySortedItems");
            }
        }
        public ObservableCollection<LocalAddressMvvm> MyAddresses
        {
            get { return myAddresses; }
            set { myAddresses = value; }
        }
        public LocalAddressMvvm SelectedAddressItem
        {
            get { return selectedAddressItem; }
            set { selectedAddressItem = value; OnPropertyChanged("SelectedAddressItem"); }
        }
        public bool MustSelectAddress
        {
            get { return mustSelectAddress; }
            set { mustSelectAddress = value; OnPropertyChanged("MustSelectAddress"); }
        }
 
        public Command AddAddressCommand { get; }
        public Command ExportCalendarCommand { get; }
        public Command SelectedAddressCommand { get; }

        private bool isOneAddress;
        public bool IsOneAddress
        {
            get { return isOneAddress; }
            set { SetProperty(ref isOneAddress, value); }
        }

        private bool isMultiAddress;
        public bool IsMultiAddress
        {
            get { return isMultiAddress; }
            // IsOneAddress is kept as the inverse of IsMultiAddress, so the view can bind either
            // flag without a converter.
            set { if (value) 
                    IsOneAddress = false;
                else
                    IsOneAddress = true;
                SetProperty(ref isMultiAddress, value); }
        }
        public StartViewModel()
        {
            Title = "Meine Information";
            Items = new ObservableCollection<NextAppointment>();
            MyAddresses = new ObservableCollection<LocalAddressMvvm>();

            ServerEndpoint = App.DataService.SettingsRepository.ServerEndPoint;
            UrlRoot = App.DataService.SettingsRepository.UrlRoot;

            AddAddressCommand = new Command(OnAddAddress);
            ExportCalendarCommand = new Command<object>(OnExportCalendar);
            SelectedAddressCommand = new Command<object>(OnSelectedAddress);
            _messageService = DependencyService.Get<Interfaces.IMessageService>();

            IsOneAddress = true;
            ComboboxLoadedFirsTime = true;

            //Here the case if The user close the App and Re Start the App so we keep the last
            //selected Address at least Street, later more
            // Seeds LastSeletectAddress from the persisted default, so a restart can reselect the
            // same address in the combobox by comparing all five address fields.
            LastSeletectAddress = new BaseAddress() { Street = App.DataService.Street, HouseNumber = App.DataService.HouseNumber, HouseNumberExtra = App.DataService.HouseNumberExtra, HouseNumberEnd = App.DataService.HouseNumberEnd, HouseNumberExtraEnd = App.DataService.HouseNumberExtraEnd };
        }
        public void OnAppearing()
        {
            // Clearing the cache key forces the next LoadNextAppointment to query the server again
            // instead of returning early.
            LastStringSelectionServerLoaded = "";

            // An empty street means no address has been saved yet, so the page shows a prompt and
            // an empty list instead of loading dates.
            if (App.DataService.Street == "")
            {
                Address = "HIER MEINE ADRESSE";
                MustSelectAddress = true;
                IsMultiAddress = false;
                Items.Clear();
            }
            else
            {
                // Null house-number parts become empty strings so the Length check and the
                // concatenations below cannot throw.
                if (App.DataService.HouseNumber == null) App.DataService.HouseNumber = "";
                if (App.DataService.HouseNumberExtra == null) App.DataService.HouseNumberExtra = "";
                if (App.DataService.HouseNumberEnd == null) App.DataService.HouseNumberEnd = "";
                if (App.DataService.HouseNumberExtraEnd == null) App.DataService.HouseNumberExtraEnd = "";

                if (App.DataService.HouseNumberEnd.Length > 0)
                {
                    Address = App.DataService.Street + ", " + App.DataService.HouseNumber + App.DataService.HouseNumberExtra + " - " + App.DataService.HouseNumberEnd + App.DataService.HouseNumberExtraEnd;
                }
                else
                {
                    Address = App.DataService.Street + ", " + App.DataService.HouseNumber + App.DataService.HouseNumberExtra;
                }

                //Load bis jetzt keine Adresie selektiert wurde
                if (App.DataService.LastOptionStart == -1 & App.DataService.IsMultiAddress)
                {
                    //keine Adresse selektiert
                }
                else if (App.DataService.IsMultiAddress) // Hier haben wir eine Adresse selektiert diese wird gerade in combobox set werden
                {
                }
                else
                {
                    LoadNextAppointment(null, false);
                }
            }

            // This runs after the single-address load has started, because it is async and may
            // change IsMultiAddress once the server list arrives.
            LoadComboboxListAddressenAndDATA();

            currentTheme = Application.Current.RequestedTheme;
        }

        /// <summary>
        /// Picks which address the combobox should show after the list is rebuilt: by stored Id on
        /// the first load after a restart, otherwise by matching the remembered address fields.
        /// </summary>
        private void SetLastSelecteAdresseAgain()
        {
            if (App.DataService.LastOptionStart > 0 && ComboboxLoadedFirsTime)
            {
                LocalAddressMvvm match = null;
                foreach (LocalAddressMvvm item in MyAddresses)
                {
                    if (item.Id == App.DataService.LastOptionStart)
                    {
                        match = item;
                        break;
                    }
                }

                if (match != null)
                {
                    LastSeletectAddress.Street = match.Street;
                    LastSeletectAddress.HouseNumber = match.HouseNumber;
                    LastSeletectAddress.HouseNumberExtra = match.HouseNumberExtra;
                    LastSeletectAddress.HouseNumberEnd = match.HouseNumberEnd;
                    LastSeletectAddress.HouseNumberExtraEnd = match.HouseNumberExtraEnd;
                }
            }
            else
            {
                // A match needs all five fields to be equal, so "12a" and "12" count as different
                // addresses.
                bool FoundAdresse = false;
                foreach (LocalAddressMvvm item in MyAddresses)
                {
                    if (item.Street == LastSeletectAddress.Street && item.HouseNumber == LastSeletectAddress.HouseNumber && item.HouseNumberExtra == LastSeletectAddress.HouseNumberExtra
                    && item.HouseNumberEnd == LastSeletectAddress.HouseNumberEnd && item.HouseNumberExtraEnd == LastSeletectAddress.HouseNumberExtraEnd
                    )
                    {
                        FoundAdresse = true;
                        break;
                    }
                }

                //Es kann passierem das im CBM eine vorher gewählte Adresse gelöscht wird, und es noch eine alte Adresse gibt
                //In diesen Fall muss in die Adresse benutzt werden und nicht die combobox selektierte Adresse verwendet
                if (!FoundAdresse && App.DataService.LastOptionStart != -1)
                {
                    ReplaceDeleteAddressWithLastSelectedAddress();
                }
            }

            if (App.DataService.IsMultiAddress)
            {
                IsMultiAddress = true;
            }
            else
            {
                IsMultiAddress = false;
            }
        }
        /// <summary>
        /// Selects the entry equal to the persisted default address and makes it the new default;
        /// if no entry matches, only LastSeletectAddress is updated.
        /// </summary>
        private void ReplaceDeleteAddressWithLastSelectedAddress()
        {
            LastSeletectAddress.Street = App.DataService.Street;
            LastSeletectAddress.HouseNumber = App.DataService.HouseNumber;
            LastSeletectAddress.HouseNumberExtra = App.DataService.HouseNumberExtra;
            LastSeletectAddress.HouseNumberEnd = App.DataService.HouseNumberEnd;
            LastSeletectAddress.HouseNumberExtraEnd = App.DataService.HouseNumberExtraEnd;

            LocalAddressMvvm match = null;
            foreach (LocalAddressMvvm item in MyAddresses)
            {
                if (item.Street == LastSeletectAddress.Street && item.HouseNumber == LastSeletectAddress.HouseNumber && item.HouseNumberExtra == LastSeletectAddress.HouseNumberExtra
                    && item.HouseNumberEnd == LastSeletectAddress.HouseNumberEnd && item.HouseNumberExtraEnd == LastSeletectAddress.HouseNumberExtraEnd
                    )
                {
                    match = item;
                    break;
                }
            }

            if (match != null)
            {
                // Both flags are set before the selection changes so OnSelectedAddress ignores the
                // event this assignment raises and does not load a second time.
                IsRreplacingDeletedAddress = true;
                IsLoadingAddress = true;
                SelectedAddressItem = match;
                LoadNextAppointment(null, false);
                App.DataService.SetLastOptionStart(match.Id);
                App.DataService.WriteNewDefaultGlobal(match);
                App.DataService.WriteNewDefaultAddress(match, false, true);
            }
        }
        /// <summary>
        /// Rebuilds the combobox list from the server only when NeedReloadStartPage is set, then
        /// restores the selection and the single/multi mode.
        /// </summary>
        private async void LoadComboboxListAddressenAndDATA()
        {
            if (App.DataService.NeedReloadStartPage) //Wir müssen Adresse von Server holen da eine Änderung auf CBM
            {
                bool IsComboBoxFillingDataSucess = await App.DataService.ConstructAddress(MyAddresses, ComboboxLoadedFirsTime, true); // Combobox mit Daten von Server füllen ErstStarten App

                SetLastSelecteAdresseAgain();

                // Cleared after the first rebuild, so later rebuilds match by address fields
                // instead of by the stored Id.
                ComboboxLoadedFirsTime = false;

                if (IsComboBoxFillingDataSucess)
                {
                    if (App.DataService.IsMultiAddress)// Zuerst wird die Meineadresse überprüst wenn ja dann wird es angezeigt
                    {
                        // Set before SelectedAddressItem is assigned so the selection event raised
                        // by the first load already passes the guard in OnSelectedAddress.
                        IsComboboxAdressesAlreadyLoaded = true; //IsComboboxAdressesAlreadyLoaded hier auf true damit wird issue das den Event erst nach der kompletten erste Load der selected adresse triggert.
                        IsMultiAddress = true;

                        // -1 stands for the "all addresses" entry, which is found by its name and
                        // not by address fields.
                        if (App.DataService.LastOptionStart == -1)
                        {
                            foreach (LocalAddressMvvm item in MyAddresses) // Wir müssen Adresse mit Id LastOption küriemen und es zeigen dass diese Adresse selektiert ist
                            {
                                if (item.Name == App.DataService.AllStringName)
                                {
                                    SelectedAddressItem = item;
                                    break;
                                }
                            }
                        }
                        else
                        {
                            foreach (LocalAddressMvvm item in MyAddresses) // Wir müssen Adresse mit Id LastOption küriemen und es zeigen dass diese Adresse selektiert ist
                            {
                                if (item.Street == LastSeletectAddress.Street  && item.HouseNumber == LastSeletectAddress.HouseNumber && item.HouseNumberExtra == LastSeletectAddress.HouseNumberExtra
                                    && item.HouseNumberEnd == LastSeletectAddress.HouseNumberEnd && item.HouseNumberExtraEnd == LastSeletectAddress.HouseNumberExtraEnd
                                    )
                                {
                                    SelectedAddressItem = item;
                                    break;
                                }
                            }
                        }
                        IsMultiAddress = true;
                    }
                    else
                    {
                        IsMultiAddress = false;
                    }
                }
                //Off Refreshing
                App.DataService.NeedReloadStartPage = false;
            }
            // Runs in every case, including a failed rebuild or no reload needed, so the visible
            // mode always follows the stored setting.
            if (App.DataService.IsMultiAddress) // Wir haben zurück arbeiten wie vorher.
            {
                IsMultiAddress = true;
            }
            else
            {
                IsMultiAddress = false;
            }
        }
 
        /// <summary>
        /// Combobox selection handler. It is ignored until the list is loaded and while a
        /// replacement or load is setting the selection in code.
        /// </summary>
        private void OnSelectedAddress(object obj)
        {
            if (SelectedAddressItem == null)
            {
                return;
            }
            if (IsComboboxAdressesAlreadyLoaded & !IsRreplacingDeletedAddress & !IsLoadingAddress)
            {
                // Selecting the address that is already current reloads only when it is a real
                // address, because the "all" entry carries the same empty fields.
                if (SelectedAddressItem.Street == LastSeletectAddress.Street && SelectedAddressItem.HouseNumber == LastSeletectAddress.HouseNumber && SelectedAddressItem.HouseNumberExtra == LastSeletectAddress.HouseNumberExtra
                    && SelectedAddressItem.HouseNumberEnd == LastSeletectAddress.HouseNumberEnd && SelectedAddressItem.HouseNumberExtraEnd == LastSeletectAddress.HouseNumberExtraEnd
                    )
                {
                    if (SelectedAddressItem.Name != App.DataService.AllStringName) // Here we check the case the afte the last Afressselected got deleted on CBM we select the last Address, means we need no reload addresse on server
                    {
                        SelectOneAdresse(SelectedAddressItem.Id);
                    }
                }
                else if (SelectedAddressItem.Name == App.DataService.AllStringName)// Wir haben alle Adresse Selektiert
                {
                    App.DataService.SetLastOptionStart(-1); // Wir haben alle Addressen geladen Und nix selektiert in letze Zeite
                    LoadAllAddresses();
                }
                else
                {
                    SelectOneAdresse(SelectedAddressItem.Id); //Wir haben eine Adresse aber nicht All Addressen
                }
            }
            // The replace flag covers a single selection event, so it is reset whatever branch
            // ran.
            IsRreplacingDeletedAddress = false;
        }
        /// <summary>
        /// Stores the choice as the new default, in the order Id, then global fields, then saved
        /// address, before loading, because LoadNextAppointment reads LastSeletectAddress.
        /// </summary>
        private void SelectOneAdresse(int ComboItemSQLId)
        {
            App.DataService.SetLastOptionStart(ComboItemSQLId);
            App.DataService.WriteNewDefaultGlobal(SelectedAddressItem); //Gui wird aktualisiert mit der Combobox Item
            App.DataService.WriteNewDefaultAddress(SelectedAddressItem, false, true); //Find it in Datgrid wird nicht angezeigt

            LastSeletectAddress.Street = SelectedAddressItem.Street;
            LastSeletectAddress.HouseNumber = SelectedAddressItem.HouseNumber;
            LastSeletectAddress.HouseNumberExtra = SelectedAddressItem.HouseNumberExtra;
            LastSeletectAddress.HouseNumberEnd = SelectedAddressItem.HouseNumberEnd;
            LastSeletectAddress.HouseNumberExtraEnd = SelectedAddressItem.HouseNumberExtraEnd;

            LoadNextAppointment(null, false);
        }

        private BaseAddress LastSeletectAddress;
        private string LastStringSelectionServerLoaded;
        /// <summary>
        /// Loads every saved location one after another into Items; each call sorts the merged
        /// list by date.
        /// </summary>
        private async void LoadAllAddresses()
        {
            IsBusy = true; // IsBusy auf true heisst dass viel andere Funktionalität in Combobox deaktiviert wird.
            Items.Clear();

            LastStringSelectionServerLoaded = "";

            // IndexOf costs linear time per item and returns the first equal element, so a
            // duplicate of the last location would also be treated as last.
            foreach (var item in App.DataService.MyLocations)
            {
                if (App.DataService.MyLocations.IndexOf(item) == App.DataService.MyLocations.Count - 1)
                {
                    // IsBusy is dropped before the last request so the list becomes visible once
                    // the final, sorted batch is added.
                    IsBusy = false; // letze Richtige Location des Combobox oder wenn es nur eine gibt ist diese auch als letze def.
                    // The 250 ms pause spaces the calls out; the calls are async void and not
                    // awaited, so their results can still arrive out of order, and each one sorts.
                    await Task.Delay(250);
                    LoadNextAppointment(item, true);
                }
                else
                {
                    await Task.Delay(250);
                    LoadNextAppointment(item, false);
                }
            }

        }
        private async void OnAddAddress(object obj)
        {
            //Navigation zu AddAdressForm.
            await Shell.Current.GoToAsync("AddressPage");
        }
        
        /// <summary>
        /// Loads the pickup dates for one address and adds them to Items. A null LocalAddress means
        /// the current single or combobox address, which replaces the list; a given LocalAddress
        /// means one part of the "all" load, which appends to it.
        /// </summary>
        public async void LoadNextAppointment(LocalAddressMvvm LocalAddress, bool IslastLoad)
        {
            //Check das wir wirklich was laden müssen
            if (LocalAddress != null)
            {
                // The key is the five address fields joined together, so the same address
                // requested twice in a row is fetched only once.
                if (LastStringSelectionServerLoaded == LocalAddress.Street + LocalAddress.HouseNumber + LocalAddress.HouseNumberExtra + LocalAddress.HouseNumberEnd + LocalAddress.HouseNumberExtraEnd)
                {
                    return;// Die letze Selektion wurde schon Laden dorthin brauchen wir nicht mehr
                }
            }
            else // Keine LocalAddress das heisst das es von combobx ausgewählt wurde -> wir müssen überprüfen gegen die vorherige Server seitige geladene Street
            {
                if (App.DataService.IsMultiAddress)
                {
                    if (LastStringSelectionServerLoaded == LastSeletectAddress.Street + LastSeletectAddress.HouseNumber + LastSeletectAddress.HouseNumberExtra + LastSeletectAddress.HouseNumberEnd + LastSeletectAddress.HouseNumberExtraEnd)
                    {
                        return;// Die letze Selektion wurde schon Laden dorthin brauchen wir nicht mehr
                    }
                }
                else
                {
                    if (LastStringSelectionServerLoaded == App.DataService.Street + App.DataService.HouseNumber + App.DataService.HouseNumberExtra + App.DataService.HouseNumberEnd + App.DataService.HouseNumberExtraEnd)
                    {
                        return; // Die letze Selektion wurde schon Laden dorthin brauchen wir nicht mehr
                    }
                }
               
            }


            // A request is only made when both a street and a house number are stored; otherwise
            // the list is emptied.
            if (App.DataService.Street != "" && App.DataService.HouseNumber != "") //Die app wurde schon genutzt
            {
                MustSelectAddress = false; // Can be set to true wenn es keine Adresse gibt

                try
                {
                    IEnumerable<NextAppointment> MyList;
                    if (LocalAddress != null) // Load all Addressen
                    {
                        // The cache key is set before the await, so a second request for the same
                        // address made meanwhile returns early.
                        LastStringSelectionServerLoaded = LocalAddress.Street + LocalAddress.HouseNumber + LocalAddress.HouseNumberExtra + LocalAddress.HouseNumberEnd + LocalAddress.HouseNumberExtraEnd;

                        MyList = await WebServices.Instance.GetNextEmptyingsFromLocationAsync(LocalAddress.Street,
                        LocalAddress.HouseNumber, LocalAddress.HouseNumberExtra, LocalAddress.HouseNumberEnd, LocalAddress.HouseNumberExtraEnd, ConnectionTester.Instance.tokenSource);
                    }
                    else
                    {
                        IsBusy = true; // Wir müssen Itemsource leeren
                        Items.Clear();

                        if (App.DataService.IsMultiAddress)// we load one Address from Combobox so we take this adresse
                        {
                            LastStringSelectionServerLoaded = LastSeletectAddress.Street + LastSeletectAddress.HouseNumber + LastSeletectAddress.HouseNumberExtra + LastSeletectAddress.HouseNumberEnd + LastSeletectAddress.HouseNumberExtraEnd;

                            MyList = await WebServices.Instance.GetNextEmptyingsFromLocationAsync(LastSeletectAddress.Street,
                            LastSeletectAddress.HouseNumber, LastSeletectAddress.HouseNumberExtra, LastSeletectAddress.HouseNumberEnd, LastSeletectAddress.HouseNumberExtraEnd, ConnectionTester.Instance.tokenSource);
                        }
                        else
                        {
                            LastStringSelectionServerLoaded = App.DataService.Street + App.DataService.HouseNumber + App.DataService.HouseNumberExtra + App.DataService.HouseNumberEnd + App.DataService.HouseNumberExtraEnd;

                            MyList = await WebServices.Instance.GetNextEmptyingsFromLocationAsync(App.DataService.Street,
                            App.DataService.HouseNumber, App.DataService.HouseNumberExtra, App.DataService.HouseNumberEnd, App.DataService.HouseNumberExtraEnd, ConnectionTester.Instance.tokenSource);
                        }
                    }
                    // A null result ends the call without touching Items, so the previous list
                    // stays on screen.
                    if (MyList == null)
                    {
                        // Cleared so that choosing the address again asks the server again.
                        LastStringSelectionServerLoaded = "";
                        IsBusy = false;
                        return;
                    }

                    if (MyList != null)
                    {
                        if (MyList.Count() > 0)
                        {
                            Msg = "";
                        }
                        else
                        {
                            Msg = ".";
                        }
                    }
                    else
                    {
                        Msg = "...";
                    }

                    foreach (NextAppointment item in MyList)
                    {
                        if (item.AppCalendarIconUrl != null)
                        {
                            // A server icon path becomes an absolute URL from ServerEndpoint and
                            // UrlRoot; without one, a bundled image is used.
                            item.Icon = ServerEndpoint + UrlRoot + "/img/" + item.AppCalendarIconUrl;
                        }
                        else
                        {
                            item.Icon = "wasteseparation40.png"; //Local resource
                        }
                        if (App.DataService.SettingsRepository.AppId == "OF" && item.Name == "DSD")
                        {
                            item.Name = "Sack/ Tonne gelb";
                        }
                        if (LocalAddress != null)
                        {
                            item.Address = LocalAddress.Name;
                            item.IsAddressVisible = true;
                        }
                        else //Meine Addresse;
                        {
                            item.IsAddressVisible = false; //meine Addresse
                            if(SelectedAddressItem != null) // Hier bei neu Start für single adresse
                                item.Address = SelectedAddressItem.Name;
                        }
                        Items.Add(item);
                    }
                    if (LocalAddress != null)
                    {
                        // Every part sorts the merged list, because the parts' replies can arrive
                        // in any order and each appends to the same Items collection.
                        ObservableCollection<NextAppointment> MySortedList = new ObservableCollection<NextAppointment>(Items.OrderBy(x => x.ExecutionDate));
                        Items.Clear();
                        foreach (NextAppointment item in MySortedList)
                        {
                            Items.Add(item);
                        }
                        if (IslastLoad)
                        {
                            // Reset after the "all" load so a following single-address selection
                            // is not taken for a repeat.
                            LastStringSelectionServerLoaded = "";
                            IsBusy = false;
                        }
                    }
                    // The token is pushed only once per session, after the first load has
                    // finished, when there are dates and when a previous token exists to replace.
                    if (App.DataService.NewTokenWasGeneratedInSession && (App.DataService.MyToken != App.DataService.OldToken) && FormAlreadyLoadedFirsTime && Items.Count > 0 && App.DataService.OldToken.Length > 0)
                    {
                        UpdateDeviceTokenModel MyUpdateToken = new UpdateDeviceTokenModel();
                        MyUpdateToken.NewDeviceToken = App.DataService.MyToken;
                        MyUpdateToken.OldDeviceToken = App.DataService.OldToken;

                        bool returnValue = await WebServices.Instance.UpdateDeviceTokenMultiAddressAsync(MyUpdateToken, ConnectionTester.Instance.tokenSource);
                        if (returnValue)
                        {
                            // After a successful update the new token becomes the old one, so the
                            // condition above does not fire again.
                            App.DataService.OldToken = App.DataService.MyToken;
                            App.DataService.NewTokenWasGeneratedInSession = false;
                            //Device token auf Server geändert.
                        }
                        else // replace falsche Token with old notifcation settings.
                        {
                            // If the update fails, the token record stored on the server under the
                            // device GUID decides whether the old registration is deleted.
                            if (App.DataService.GUID.Length > 0)
                            {
                                GenericDeviceToken responseOldToken = await WebServices.Instance.GetGenericDeviceTokenFromUniqueIdAsync(App.DataService.GUID, ConnectionTester.Instance.tokenSource);

                                CompareTokens(responseOldToken);
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    LastStringSelectionServerLoaded = "";
                    IsBusy = false;
                    return; // Here we can display that server is not available.
                }
                finally
                {
                    // In the "all" load the last call clears IsBusy, so calls for a single part
                    // leave it as it is.
                    if(LocalAddress == null)
                        IsBusy = false;
                    FormAlreadyLoadedFirsTime = true;
                    IsLoadingAddress = false;
                }
            }
            else // Addresse it not Selected or Server Problem, will be displaied attwo points.
            {
                Items.Clear();
                IsBusy = false;
            }
        }
        
        //compare token with old device id to delete old Device token if nessessary (test über DeviceId anders geht das leider nicht!)
        private async void CompareTokens(GenericDeviceToken oldTokenData)
        {
            if (oldTokenData != null)
            {
                if (oldTokenData.EnableNotification && oldTokenData.DeviceToken != App.DataService.MyToken)
                {
                    await WebServices.Instance.DeleteTokenByUniqueUserIdAsync(App.DataService.GUID, ConnectionTester.Instance.tokenSource);
                }
            }
        }

        /// <summary>
        /// Adds the appointment to the first calendar on the device that takes new events. It is an
        /// all-day event; the hours from 8 to 10 only give the start and end values.
        /// </summary>
        private async void ExportCalendar(object obj)
        {
            var calendar = (await CrossCalendars.Current.GetCalendarsAsync()).FirstOrDefault(c => c.CanEditEvents);
            if (calendar == null)
            {
                await _messageService.ShowAsync("Export fehlgeschlagen, kein Kalender auf dem Gerät gefunden.");
            }
            else
            {
                try
                {
                    NextAppointment NextAppointmentToExport = (NextAppointment)obj;
                    if (NextAppointmentToExport != null)
                    {
                        var newEvent = new CalendarEvent
                        {
                            Name = NextAppointmentToExport.Name,
                            Start = NextAppointmentToExport.ExecutionDate.Date.AddHours(8),
                            End = NextAppointmentToExport.ExecutionDate.Date.AddHours(10),
                            AllDay = true
                        };
                        await Plugin.Calendars.CrossCalendars.Current.AddOrUpdateEventAsync(calendar, newEvent);
                        await _messageService.ShowAsync("Abfuhrtermin wurde Ihrem Kalender hinzugefügt.");
                    }
                }
                catch (Exception ex)
                {
                    await _messageService.ShowAsync("Fehler, Abfuhrtermin wurde Ihrem Kalender nicht hinzugefügt. " + ex.Message);
                    return;
                }
            }
        }
        /// <summary>
        /// Checks calendar permission before exporting. On iOS the request is made only once per
        /// page instance; on other platforms it is asked again each time. The result kept is the
        /// one for write access.
        /// </summary>
        private async void OnExportCalendar(object obj)
        {
            permision = await Permissions.CheckStatusAsync<Permissions.CalendarRead>();
            if (permision != PermissionStatus.Granted || isPermissionExportCalendarAskedAlready)
            {
                //if premission not set or denied 
                if (permision != PermissionStatus.Granted)
                {
                    if(!isPermissionExportCalendarAskedAlready & Device.RuntimePlatform == Device.iOS)// Here is worng we allow not permission on IOS before Requesting permission.
                    {
                        permision = await Permissions.RequestAsync<Permissions.CalendarRead>();
                        permision = await Permissions.RequestAsync<Permissions.CalendarWrite>();
                    }
                    else if (Device.RuntimePlatform != Device.iOS)
                    {
                        permision = await Permissions.RequestAsync<Permissions.CalendarRead>();
                        permision = await Permissions.RequestAsync<Permissions.CalendarWrite>();
                    }
                }

                isPermissionExportCalendarAskedAlready = true;
              
                if (permision != PermissionStatus.Granted)
                {
                    await _messageService.ShowAsync("Fehlende Berechtigung zum Exportieren des Kalenders.");
                }
                else
                    ExportCalendar(obj);

            }
            else if (permision != PermissionStatus.Granted)
            {
                await _messageService.ShowAsync("Fehlende Berechtigung zum Exportieren des Kalenders");
            }
            else
            {
                ExportCalendar(obj);
            }
        }
    }
}
