/*
 * Backs a page that lists waste-collection appointments fetched from the web service, either for
 * one address or, when several addresses are stored, for every stored location at once.
 * OnAppearing reads the page's stored option and decides whether to fetch all locations or one. In
 * that option, -1 means all addresses, a positive value is an address Id, and 0 is treated as not
 * yet set. OnAppearing then rebuilds the address picker, and picker changes go through
 * OnSelectedAddress, which stores the choice and reloads. ExecuteLoadItemsCommand does every fetch
 * and skips a request whose address key equals LastStringSelectionServerLoaded.
 */
using System;

using Abfallkalender.Models;
using Xamarin.Forms;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Abfallkalender.HelperClass;
using Abfallkalender.Services;

namespace Abfallkalender.ViewModels
{
    public class AppointmentsViewModel : BaseViewModel
    {
        private Appointment _selectedItem;
        /// <summary>
        /// Bound appointment list. In all-address mode each location's results are appended here; a
        /// single-address fetch empties it first.
        /// </summary>
        public ObservableCollection<Appointment> Items { get; set; } = new ObservableCollection<Appointment>();
        public Command LoadItemsCommand { get; }

        public Command<Appointment> ItemTapped { get; }
        /// <summary>
        /// Mirrors App.DataService.IsMultiAddress. ConstructSourceAddressen only sets it true,
        /// while SetLastSelecteAdresseAgain copies the service value either way.
        /// </summary>
        private bool isMultiAddress;

        public bool IsMultiAddress
        {
            get => isMultiAddress;
            set => SetProperty(ref isMultiAddress, value);
        }

        /// <summary>
        /// Picker entries filled by App.DataService.ConstructAddress. Besides real addresses, it
        /// can hold the entry whose Name equals AllStringName, which selects all addresses.
        /// </summary>
        public ObservableCollection<LocalAddressMvvm> MyAddresses { get; set; } = new ObservableCollection<LocalAddressMvvm>();

        private LocalAddressMvvm selectedAddressItem;

        /// <summary>
        /// The setter raises change notification on every assignment, even for the item already
        /// selected, unlike properties that go through SetProperty.
        /// </summary>
        public LocalAddressMvvm SelectedAddressItem
        {
            get
            {
                return selectedAddressItem;
            }
            set
            {
                selectedAddressItem = value;
                OnPropertyChanged("SelectedAddressItem");
            }
        }

        public Command SelectedAddressCommand { get; }

        bool FormAlreadyLoadedFirsTime;
        bool IsComboboxAdressesAlreadyLoaded;
        /// <summary>
        /// True from the constructor until the first LoadComboboxListAddressenAndDATA call. While
        /// it is true, SetLastSelecteAdresseAgain resolves the stored option by Id instead of by
        /// address fields.
        /// </summary>
        bool ComboboxLoadedFirsTime;
        /// <summary>
        /// Set while a removed address is being replaced by the default one, so that
        /// OnSelectedAddress ignores that programmatic selection. OnSelectedAddress clears it at
        /// its end.
        /// </summary>
        bool IsRreplacingDeletedAddress;
        /// <summary>
        /// Second guard for the same replacement. It is cleared when a load finishes or is skipped
        /// by the duplicate check.
        /// </summary>
        bool IsLoadingAddress;
        /// <summary>
        /// Chooses whether this instance uses the calendar option and reload flag or the
        /// appointments option and reload flag.
        /// </summary>
        public bool IsCalenderPage;
        string ServerEndpoint;
        string UrlRoot;
        /// <summary>
        /// Decides between the light icon and the "_D" icon variant when appointments are built.
        /// </summary>
        OSAppTheme currentTheme;
        /// <summary>
        /// Address used by a single-address fetch in multi mode. It is compared field by field with
        /// picker entries to find the matching one.
        /// </summary>
        BaseAddress LastSeletectAddress;
        /// <summary>
        /// The five address parts of the last requested address, joined. For example, Street
        /// "Hauptstr", HouseNumber "12", HouseNumberExtra "a" and two empty parts give
        /// "Hauptstr12a". Emptying it forces the next request to go to the server.
        /// </summary>
        string LastStringSelectionServerLoaded;

        public AppointmentsViewModel()
        {
            Title = "Abfuhrtermine Kalender";

            Items = new ObservableCollection<Appointment>();

            ServerEndpoint = App.DataService.SettingsRepository.ServerEndPoint;
            UrlRoot = App.DataService.SettingsRepository.UrlRoot;

            MyAddresses = new ObservableCollection<LocalAddressMvvm>();

            SelectedAddressCommand = new Command(OnSelectedAddress);

            // The first picker load restores the selection from the stored Id. LastSeletectAddress
            // starts as the global default address, so later field matching has values to compare.
            ComboboxLoadedFirsTime = true;
            LastSeletectAddress = new BaseAddress { Street = App.DataService.Street, HouseNumber = App.DataService.HouseNumber, HouseNumberExtra = App.DataService.HouseNumberExtra, HouseNumberEnd = App.DataService.HouseNumberEnd, HouseNumberExtraEnd = App.DataService.HouseNumberExtraEnd };
        }

        /// <summary>
        /// Emptying the key first lets each appearance fetch again, even for the address shown last
        /// time. The picker is rebuilt afterwards, which can start another load through
        /// SetLastSelecteAdresseAgain.
        /// </summary>
        public void OnAppearing()
        {
            LastStringSelectionServerLoaded = "";
            // Option -1 for this page: in multi mode all locations are fetched only when the
            // page's reload flag is set. In single mode the one address is fetched.
            if (((App.DataService.LastOptionAppointments == -1) & !IsCalenderPage) || ((App.DataService.LastOptionCalendar == -1) & IsCalenderPage))
            {
                //LastOption = -1
                if (App.DataService.IsMultiAddress)
                {
                    IsBusy = true;
                    if (IsCalenderPage)
                    {
                        if (App.DataService.NeedReloadCalenderPage)
                        {
                            LoadAllAddresses();
                        }
                    }
                    else
                    {
                        if (App.DataService.NeedReloadAppointmentsPage)
                        {
                            LoadAllAddresses();
                        }
                    }
                    IsBusy = false;
                }
                else
                {
                    ExecuteLoadItemsCommand(null, false);
                }
            }
            else if (!App.DataService.IsMultiAddress)
            {
                //LastOption != -1 && NOT MultiAdrdress
                ExecuteLoadItemsCommand(null, false);
            }
            // The loads started above are async void and not awaited, so they may still be running
            // when the picker is rebuilt.
            LoadComboboxListAddressenAndDATA();
            // Read by ExecuteLoadItemsCommand when it builds icon paths.
            currentTheme = Application.Current.RequestedTheme;
        }


        /// <summary>
        /// Aligns LastSeletectAddress and the stored option with the rebuilt picker list. On the
        /// first load with a positive stored Id, the entry with that Id is copied in, or the global
        /// default address if that Id is no longer listed. Later, LastSeletectAddress is looked up
        /// by its five fields. If it is found while the option is 0, its Id becomes the option. If
        /// it is missing and the option is not -1, the default address takes its place.
        /// </summary>
        private void SetLastSelecteAdresseAgain()
        {
            if ((((App.DataService.LastOptionAppointments > 0) & !IsCalenderPage) || ((App.DataService.LastOptionCalendar > 0) & IsCalenderPage)) && ComboboxLoadedFirsTime)
            {

                //Lastoption = bestimmte Adresse

                //Auf diese Weise Null Pointer vermeiden 
                LocalAddressMvvm FoundAddress = null;
                foreach (LocalAddressMvvm item in MyAddresses)
                {
                    if (IsCalenderPage)
                    {
                        if (item.Id == App.DataService.LastOptionCalendar)
                        {
                            FoundAddress = item;
                            break;
                        }
                    }
                    else
                    {
                        if (item.Id == App.DataService.LastOptionAppointments)
                        {
                            FoundAddress = item;
                            break;
                        }
                    }
                }
                if (FoundAddress != null)
                {
                    LastSeletectAddress.Street = FoundAddress.Street;
                    LastSeletectAddress.HouseNumber = FoundAddress.HouseNumber;
                    LastSeletectAddress.HouseNumberExtra = FoundAddress.HouseNumberExtra;
                    LastSeletectAddress.HouseNumberEnd = FoundAddress.HouseNumberEnd;
                    LastSeletectAddress.HouseNumberExtraEnd = FoundAddress.HouseNumberExtraEnd;
                }
                else
                {
                    LastSeletectAddress.Street = App.DataService.Street;
                    LastSeletectAddress.HouseNumber = App.DataService.HouseNumber;
                    LastSeletectAddress.HouseNumberExtra = App.DataService.HouseNumberExtra;
                    LastSeletectAddress.HouseNumberEnd = App.DataService.HouseNumberEnd;
                    LastSeletectAddress.HouseNumberExtraEnd = App.DataService.HouseNumberExtraEnd;
                }
            }
            else
            {
                bool AddressInComboboxFound = false;
                foreach (LocalAddressMvvm item in MyAddresses)
                {
                    if ((item.Street == LastSeletectAddress.Street) && (item.HouseNumber == LastSeletectAddress.HouseNumber) && (item.HouseNumberExtra == LastSeletectAddress.HouseNumberExtra) && (item.HouseNumberEnd == LastSeletectAddress.HouseNumberEnd) && (item.HouseNumberExtraEnd == LastSeletectAddress.HouseNumberExtraEnd))
                    {
                        AddressInComboboxFound = true;
                        if (IsCalenderPage)
                        {
                            if (App.DataService.LastOptionCalendar == 0)
                            {
                                App.DataService.LastOptionCalendar = item.Id;
                            }
                        }
                        else
                        {
                            if (App.DataService.LastOptionAppointments == 0)
                            {
                                App.DataService.LastOptionAppointments = item.Id;
                            }
                        }
                        break;
                    }
                }
                if (!AddressInComboboxFound)
                {
                    //sonst muss man der LastSelectedAddress immer zur Anzeige kommen lassen ( für den Fall gelöschter Adresse) ! ! !
                    if (IsCalenderPage)
                    {
                        if (App.DataService.LastOptionCalendar != -1)
                        {
                            ReplaceDeleteAddressWithLastSelectedAddress();
                        }
                    }
                    else
                    {
                        if (App.DataService.LastOptionAppointments != -1)
                        {
                            ReplaceDeleteAddressWithLastSelectedAddress();
                        }
                    }
                }
            }

            // Keeps the bound flag equal to the service setting, including switching it off, which
            // ConstructSourceAddressen never does.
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
        /// Falls back to the global default address when the remembered one is gone from the list.
        /// If the default is listed, it is selected, fetched and stored as this page's option and
        /// as the new default. If it is not listed, only LastSeletectAddress changes.
        /// </summary>
        void ReplaceDeleteAddressWithLastSelectedAddress()
        {
            LastSeletectAddress.Street = App.DataService.Street;
            LastSeletectAddress.HouseNumber = App.DataService.HouseNumber;
            LastSeletectAddress.HouseNumberExtra = App.DataService.HouseNumberExtra;
            LastSeletectAddress.HouseNumberEnd = App.DataService.HouseNumberEnd;
            LastSeletectAddress.HouseNumberExtraEnd = App.DataService.HouseNumberExtraEnd;

            LocalAddressMvvm FoundAddress = null;
            foreach (LocalAddressMvvm item in MyAddresses)
            {
                if ((item.Street == LastSeletectAddress.Street) && (item.HouseNumber == LastSeletectAddress.HouseNumber) && (item.HouseNumberExtra == LastSeletectAddress.HouseNumberExtra) && (item.HouseNumberEnd == LastSeletectAddress.HouseNumberEnd) && (item.HouseNumberExtraEnd == LastSeletectAddress.HouseNumberExtraEnd))
                {
                    FoundAddress = item;
                    break;
                }
            }
            if (FoundAddress != null)
            {
                // Both flags make OnSelectedAddress skip its work for the selection set next, so a
                // selection event raised by it does not start a second load.
                IsRreplacingDeletedAddress = true;
                IsLoadingAddress = true;
                SelectedAddressItem = FoundAddress;
                // If the key already holds this address, no request is made, and the early return
                // clears IsLoadingAddress.
                ExecuteLoadItemsCommand(null, false);
                if (IsCalenderPage)
                {
                    App.DataService.SetLastOptionCalendar(FoundAddress.Id); // ab jetzt neu am die Stelle von "ALLE"
                }
                else
                {
                    App.DataService.SetLastOptionAppointments(FoundAddress.Id); // ab jetzt neu am die Stelle von "ALLE"
                }
                App.DataService.WriteNewDefaultGlobal(FoundAddress);
                App.DataService.WriteNewDefaultAddress(FoundAddress, false, true);
            }
        }

        /// <summary>
        /// Rebuilds the address list only when the page's reload flag is set, then clears the flag;
        /// the initial combobox selection is made once per view model, at the first load with
        /// several addresses.
        /// </summary>
        void LoadComboboxListAddressenAndDATA()
        {
            if (IsCalenderPage)
            {
                if (App.DataService.NeedReloadCalenderPage)
                {
                    // SetLastSelecteAdresseAgain matches against MyAddresses, so the list is
                    // rebuilt before it runs.
                    ConstructSourceAddressen();
                    SetLastSelecteAdresseAgain();
                }
                // Cleared whether or not it was set, so later appearances reuse the list until
                // something sets the flag again.
                App.DataService.NeedReloadCalenderPage = false;

                // From here on, SetLastSelecteAdresseAgain matches by address fields instead of by
                // stored Id.
                ComboboxLoadedFirsTime = false;
                if (!IsComboboxAdressesAlreadyLoaded && App.DataService.IsMultiAddress)
                {
                    IsComboboxAdressesAlreadyLoaded = true;
                    // With -1, the entry named AllStringName is selected. With any other option,
                    // the entry equal to LastSeletectAddress is selected, except while the option
                    // is 0. The first match ends the method.
                    if (App.DataService.LastOptionCalendar == -1)
                    {
                        foreach (LocalAddressMvvm item in MyAddresses)
                        {
                            if (item.Name == App.DataService.AllStringName)
                            {
                                SelectedAddressItem = item;
                                return;
                            }
                        }
                    }
                    else
                    {
                        foreach (LocalAddressMvvm item in MyAddresses)
                        {
                            if ((item.Street == LastSeletectAddress.Street) && (item.HouseNumber == LastSeletectAddress.HouseNumber) && (item.HouseNumberExtra == LastSeletectAddress.HouseNumberExtra) && (item.HouseNumberEnd == LastSeletectAddress.HouseNumberEnd) && (item.HouseNumberExtraEnd == LastSeletectAddress.HouseNumberExtraEnd) && (App.DataService.LastOptionCalendar != 0))
                            {
                                SelectedAddressItem = item;
                                return;
                            }
                        }
                    }
                }
            }
            else
            {
                // Same steps as the calendar branch, using the appointments option and reload
                // flag.
                if (App.DataService.NeedReloadAppointmentsPage)
                {
                    ConstructSourceAddressen();
                    SetLastSelecteAdresseAgain();
                }
                App.DataService.NeedReloadAppointmentsPage = false;

                ComboboxLoadedFirsTime = false;
                if (!IsComboboxAdressesAlreadyLoaded && App.DataService.IsMultiAddress)
                {
                    IsComboboxAdressesAlreadyLoaded = true;
                    if (App.DataService.LastOptionAppointments == -1)
                    {
                        foreach (LocalAddressMvvm item in MyAddresses)
                        {
                            if (item.Name == App.DataService.AllStringName)
                            {
                                SelectedAddressItem = item;
                                return;
                            }
                        }
                    }
                    else
                    {
                        foreach (LocalAddressMvvm item in MyAddresses)
                        {
                            if ((item.Street == LastSeletectAddress.Street) && (item.HouseNumber == LastSeletectAddress.HouseNumber) && (item.HouseNumberExtra == LastSeletectAddress.HouseNumberExtra) && (item.HouseNumberEnd == LastSeletectAddress.HouseNumberEnd) && (item.HouseNumberExtraEnd == LastSeletectAddress.HouseNumberExtraEnd) && (App.DataService.LastOptionAppointments != 0))
                            {
                                SelectedAddressItem = item;
                                return;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fills MyAddresses through the data service. Whatever the call returns, IsMultiAddress is
        /// set true if the service reports multi-address mode afterwards; this method never sets it
        /// false.
        /// </summary>
        async void ConstructSourceAddressen()
        {
            if (await App.DataService.ConstructAddress(MyAddresses, false, true))
            {
                if (App.DataService.IsMultiAddress)
                {
                    IsMultiAddress = true;
                }
            }
            if (App.DataService.IsMultiAddress)
            {
                IsMultiAddress = true;
            }
        }

        /// <summary>
        /// Fetches each stored location in turn, appending each one's appointments to the emptied
        /// list. The calls are 250 ms apart and not awaited, so requests that take longer can
        /// overlap. Only the call for the last location passes true, which empties the key and
        /// clears IsBusy once its items are added.
        /// </summary>
        async void LoadAllAddresses()
        {
            IsBusy = true;
            Items.Clear();
            // Emptied so the first location is fetched even if it was the last address requested.
            LastStringSelectionServerLoaded = "";

            foreach (LocalAddressMvvm itemInList in App.DataService.MyLocations)
            {
                // The list position marks the last call; with three locations, index 2 equals
                // Count - 1.
                if (App.DataService.MyLocations.IndexOf(itemInList) == (App.DataService.MyLocations.Count - 1))
                {
                    IsBusy = false;
                    //letztes Mal (true)
                    await System.Threading.Tasks.Task.Delay(250);
                    ExecuteLoadItemsCommand(itemInList, true);
                }
                else
                {
                    //noch nicht letztes Mal
                    await System.Threading.Tasks.Task.Delay(250);
                    ExecuteLoadItemsCommand(itemInList, false);
                }
            }
        }
        
        /// <summary>
        /// Fetches appointments for one address and adds them to Items. A non-null LocalAddress
        /// means all-address mode: results are appended and labelled with the location name. With
        /// null, the list is emptied and the address comes from LastSeletectAddress in multi mode,
        /// or from the global default otherwise. A request is skipped when its joined address parts
        /// equal the last requested key.
        /// </summary>
        public async void ExecuteLoadItemsCommand(LocalAddressMvvm LocalAddress, bool IslastLoad)
        {
            if (LocalAddress != null) //multiMode
            {
                if (LastStringSelectionServerLoaded == (LocalAddress.Street + LocalAddress.HouseNumber + LocalAddress.HouseNumberExtra + LocalAddress.HouseNumberEnd + LocalAddress.HouseNumberExtraEnd))
                {
                    return;//Verhinderung Listendoppelung
                }
            }
            else if (App.DataService.IsMultiAddress)
            {
                if (LastStringSelectionServerLoaded == (LastSeletectAddress.Street + LastSeletectAddress.HouseNumber + LastSeletectAddress.HouseNumberExtra + LastSeletectAddress.HouseNumberEnd + LastSeletectAddress.HouseNumberExtraEnd))
                {
                    // The replacement of a deleted address set this before calling; no load follows
                    // to clear it.
                    IsLoadingAddress = false;
                    return;//Verhinderung Listendoppelung
                }
            }
            else
            {
                //Normal LastOption !=-1 !
                if (LastStringSelectionServerLoaded == (App.DataService.Street + App.DataService.HouseNumber + App.DataService.HouseNumberExtra + App.DataService.HouseNumberEnd + App.DataService.HouseNumberExtraEnd))
                {
                    IsLoadingAddress = false;
                    return;//Verhinderung Listendoppelung
                }
            }

            // A global default street and house number are required even when another address is
            // fetched. Without them the list is only emptied.
            if (((App.DataService.Street != "") && (App.DataService.HouseNumber != "")))
            {
                try
                {
                    List<Appointment> items;
                    if (LocalAddress != null) // MultiMode Appointments ( Calen aus MyLocations
                    {
                        //MultiMode
                        LastStringSelectionServerLoaded = LocalAddress.Street + LocalAddress.HouseNumber + LocalAddress.HouseNumberExtra + LocalAddress.HouseNumberEnd + LocalAddress.HouseNumberExtraEnd;
                        items = await WebServices.Instance.KRGetEmptyingsByStreetNameAndNumberAsync(LocalAddress.Street, LocalAddress.HouseNumber, LocalAddress.HouseNumberExtra, LocalAddress.HouseNumberEnd, LocalAddress.HouseNumberExtraEnd, ConnectionTester.Instance.tokenSource);
                    }
                    else
                    {
                        IsBusy = true;

                        Items.Clear();
                        if (App.DataService.IsMultiAddress)
                        {
                            LastStringSelectionServerLoaded = LastSeletectAddress.Street + LastSeletectAddress.HouseNumber + LastSeletectAddress.HouseNumberExtra + LastSeletectAddress.HouseNumberEnd + LastSeletectAddress.HouseNumberExtraEnd;
                            items = await WebServices.Instance.KRGetEmptyingsByStreetNameAndNumberAsync(LastSeletectAddress.Street, LastSeletectAddress.HouseNumber, LastSeletectAddress.HouseNumberExtra, LastSeletectAddress.HouseNumberEnd, LastSeletectAddress.HouseNumberExtraEnd, ConnectionTester.Instance.tokenSource);
                        }
                        else
                        {
                            LastStringSelectionServerLoaded = App.DataService.Street + App.DataService.HouseNumber + App.DataService.HouseNumberExtra + App.DataService.HouseNumberEnd + App.DataService.HouseNumberExtraEnd;
                            items = await WebServices.Instance.KRGetEmptyingsByStreetNameAndNumberAsync(App.DataService.Street, App.DataService.HouseNumber, App.DataService.HouseNumberExtra, App.DataService.HouseNumberEnd, App.DataService.HouseNumberExtraEnd, ConnectionTester.Instance.tokenSource);
                        }
                    }


                    // A null result leaves the list as it is; the key is cleared so that choosing
                    // the address again asks the server again.
                    if (items == null)
                    {
                        //mach nix
                        LastStringSelectionServerLoaded = "";
                        IsBusy = false;
                        return;
                    }

                    // Ids restart at 1 on each call, so in all-address mode items from different
                    // locations can share an Id.
                    int Ids = 0;
                    foreach (var item in items)
                    {
                        // An item whose name matches none of the keywords gets the light-gray
                        // colour below.
                        string PreNameTyp = "";
                        Ids++;
                        item.Id = Ids;
                        item.IsCurrentMonth = true;

                        // Only for AppId "OF" does the DSD type get a different display name.
                        if ((App.DataService.SettingsRepository.AppId == "OF") && (item.BmsWasteTypeName == "DSD"))
                        {
                            item.BmsWasteTypeName = "Sack/ Tonne gelb";
                        }
                        //fix die Bezeichnung("wrong Plural in some langiages") ins Singular
                        if (item.wastetypename.ToUpper().Contains("PAPIER"))
                        {
                            PreNameTyp = "Papier";
                        }
                        if (item.wastetypename.ToUpper().Contains("BIO"))
                        {
                            PreNameTyp = "Bio";
                        }
                        if (item.wastetypename.ToUpper().Contains("REST"))
                        {
                            PreNameTyp = "Rest";
                        }
                        // Later checks overwrite earlier ones, so the order of precedence is DSD
                        // or GELB, then REST, then BIO, then PAPIER. For example, "Bio- und
                        // Restabfall" upper-cased contains both BIO and REST and ends as "Rest".
                        if (item.wastetypename.ToUpper().Contains("DSD") || item.wastetypename.ToUpper().Contains("GELB"))
                        {
                            PreNameTyp = "DSD";
                        }
                        //fix die Farbe
                        var bin = BinsAttribute.bins.Where(ib => (ib.Name == PreNameTyp)).FirstOrDefault();
                        // The keyword is looked up by Name in BinsAttribute.bins, and the first
                        // match supplies the colour.
                        if (bin != null)
                        {
                            item.Color = bin.Color;
                        }
                        else
                        {
                            item.Color = Color.LightGray;
                        }
                        //fix AppCalendarIcon
                        if (item.AppCalendarIconUrl != null)
                        {
                            // With AppCalendarIconUrl "papier.png", the path ends in
                            // "/img/papier.png". In any theme other than Light, every ".png" in
                            // the path becomes "_D.png", giving "papier_D.png".
                            item.Icon = ServerEndpoint + UrlRoot + "/img/" + item.AppCalendarIconUrl;
                            if (currentTheme != OSAppTheme.Light)
                            {
                                item.Icon = item.Icon.Replace(".png", "_D.png");
                            }
                        }
                        else
                        {
                            // Bundled fallback icon used when the server sends no icon name.
                            item.Icon = "wasteseparation40.png";
                        }
                        //fix Adresse des Termins in der Liste anzeigen
                        if (LocalAddress != null)
                        {
                            // In all-address mode each appointment shows which location it belongs
                            // to.
                            item.Address = LocalAddress.Name;
                            item.IsAddressVisible = true;
                        }
                        else
                        {
                            item.IsAddressVisible = false;
                            // The label is hidden here and is filled from the picker selection
                            // when there is one.
                            if (SelectedAddressItem != null)
                            {
                                item.Address = SelectedAddressItem.Name;
                            }
                        }

                        Items.Add(item);
                    }
                    // Only the last call of an all-address run resets the key and busy state.
                    // Single loads keep the key, so the same address is not fetched again, and
                    // reset busy in finally.
                    if (IslastLoad)
                    {
                        LastStringSelectionServerLoaded = "";
                        IsBusy = false;
                    }
                }
                catch (Exception )
                {
                    // Any failure is swallowed. Emptying the key lets the same address be
                    // requested again.
                    LastStringSelectionServerLoaded = "";
                    IsBusy = false;
                }
                finally
                {
                    // Calls from LoadAllAddresses leave IsBusy to the last call; single loads
                    // always end not busy.
                    if(LocalAddress==null)
                    {
                        //nur bei Single Address;
                        IsBusy = false;  //nach Entfernung "IsBusy=true" bei IsMultiAddress erforderlich;
                    }
                    FormAlreadyLoadedFirsTime = true;
                    // Ends the guard set by ReplaceDeleteAddressWithLastSelectedAddress.
                    IsLoadingAddress = false;
                }
            }
            else
            {
                // Without a default street and house number there is nothing to fetch.
                Items.Clear();
                IsBusy = false;
            }
        }
        /// <summary>
        /// Handles a picker change. Each non-null selection marks the start page for reload. Except
        /// during the first load or a programmatic replacement, one of three paths runs. The entry
        /// equal to LastSeletectAddress is stored again and reloaded, though the key may skip the
        /// request. The AllStringName entry sets this page to -1 and loads all locations. Any other
        /// entry becomes the new single address.
        /// </summary>
        private void OnSelectedAddress(object obj)
        {
            if (SelectedAddressItem == null)
            {
                //ist true beim Laden
                return;
            }

            App.DataService.NeedReloadStartPage = true;
            if ((IsComboboxAdressesAlreadyLoaded) & !IsRreplacingDeletedAddress & !IsLoadingAddress)
            {
                if ((SelectedAddressItem.Street == LastSeletectAddress.Street) && (SelectedAddressItem.HouseNumber == LastSeletectAddress.HouseNumber) && (SelectedAddressItem.HouseNumberExtra == LastSeletectAddress.HouseNumberExtra) && (SelectedAddressItem.HouseNumberEnd == LastSeletectAddress.HouseNumberEnd) && (SelectedAddressItem.HouseNumberExtraEnd == LastSeletectAddress.HouseNumberExtraEnd))
                {
                    //Hier gibt es lagichsensch keine Doppelung, da "SelectedAddressItem.Id=-1" nie "== LastSeletectAddress," das ja die immer die echte Adresse hat
                    if (SelectedAddressItem.Name != App.DataService.AllStringName)
                    {
                        SelectOneAdresse(SelectedAddressItem.Id);
                    }
                }
                else if (SelectedAddressItem.Name == App.DataService.AllStringName)
                {
                    if (IsCalenderPage)
                    {
                        App.DataService.SetLastOptionCalendar(-1);
                        // Cleared so the next OnAppearing neither reloads all locations nor
                        // rebuilds the picker until something sets the flag again.
                        App.DataService.NeedReloadCalenderPage = false;
                    }
                    else
                    {
                        App.DataService.SetLastOptionAppointments(-1);
                        App.DataService.NeedReloadAppointmentsPage = false;
                    }
                    LoadAllAddresses();

                }
                else
                {
                    SelectOneAdresse(SelectedAddressItem.Id);
                }

            }
            // Reset on every call, so a replacement suppresses only one selection event.
            IsRreplacingDeletedAddress = false;

        }
        /// <summary>
        /// Stores the chosen picker entry as this page's option and as the default address, then
        /// copies its fields into LastSeletectAddress. The copy has to come before the load,
        /// because ExecuteLoadItemsCommand reads LastSeletectAddress in multi mode.
        /// </summary>
        private void SelectOneAdresse(int ComboItemSQLId)
        {
            if (IsCalenderPage)
            {
                App.DataService.SetLastOptionCalendar(ComboItemSQLId);
            }
            else
            {
                App.DataService.SetLastOptionAppointments(ComboItemSQLId);
            }
            App.DataService.WriteNewDefaultGlobal(SelectedAddressItem);
            App.DataService.WriteNewDefaultAddress(SelectedAddressItem, false, true);

            LastSeletectAddress.Street = SelectedAddressItem.Street;
            LastSeletectAddress.HouseNumber = SelectedAddressItem.HouseNumber;
            LastSeletectAddress.HouseNumberExtra = SelectedAddressItem.HouseNumberExtra;
            LastSeletectAddress.HouseNumberEnd = SelectedAddressItem.HouseNumberEnd;
            LastSeletectAddress.HouseNumberExtraEnd = SelectedAddressItem.HouseNumberExtraEnd;

            ExecuteLoadItemsCommand(null, false);

        }
    }
}
