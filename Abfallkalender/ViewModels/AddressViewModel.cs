/*
 * Backs the address page: the user picks a street from a server list, then a house number fetched
 * for that street, and saves it either as the app's one address or as an additional one. State is
 * split between fields bound to the view and App.DataService, which holds the current address, the
 * saved locations and reload flags for other pages. OnAppearing must run first, because the
 * commands read and write the autocomplete, house number combobox and OK button it hands over.
 * Selecting a street fills the house numbers; selecting a number validates the pair and enables
 * OK; saving goes through SaveAddress, which may remove server-side notification token entries of
 * the replaced address via OnCancel. Deleting removes an entry from the lists, the local address
 * database and the server, then picks a new default address.
 */
namespace Abfallkalender.ViewModels
{
    using DevExpress.XamarinForms.Editors;
    using Newtonsoft.Json;
    using Plugin.FirebasePushNotification;
    using Syncfusion.XForms.Buttons;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Net.Http;
    using Xamarin.Essentials;
    using Xamarin.Forms;
    using Abfallkalender.Models;
    using Abfallkalender.Services;
    using Abfallkalender.Views;

    public class AddressViewModel : BaseViewModel
    {
        /// <summary>
        /// Starts true and is kept the opposite of isMultiAddress by the IsMultiAddress setter.
        /// </summary>
        bool isOneAddress = true;
        private string address;
        private bool isMultiAddress;
        private bool haveAlreadyAddress;
        /// <summary>
        /// Set by OnAddAddress when its argument is "ADD", read when a house number is chosen and
        /// when saving, and cleared by OnSave before each save.
        /// </summary>
        private bool IsEnteringAdditionalAddress;
        /// <summary>
        /// Set to true once the number of saved locations reaches MaxAddressesAllowed in
        /// OnSelectedHouseNummber.
        /// </summary>
        private bool IsMaximalAddressCounterActiv;
        private ObservableCollection<LocalAddressMvvm> myAddresses;
        private LocalAddressMvvm selectedAddressItem;
        /// <summary>
        /// Guards LoadComboboxListAddressen so that calling OnAppearing again does not copy
        /// MyLocations into MyAddresses a second time.
        /// </summary>
        private bool IsComboboxAdressesAlreadyLoaded;
        /// <summary>
        /// Set to true each time a message in TextMsg is to be shown.
        /// </summary>
        private bool isOpen;
        private string textMsg;
        private bool isSelectionHouseNumberVisible;
        private AddressName selectedStreet;
        private string selectedHouseNumber;
        private HouseNumbers selectedHouseNumberItem;
        private ObservableCollection<AddressName> myStreets;
        private ObservableCollection<HouseNumbers> myHouseNumbers;
        /// <summary>
        /// The ShowPanelEnterAddress setter keeps this the opposite of showPanelEnterAddress once
        /// that property has been assigned.
        /// </summary>
        bool isNoEnteringAddress = true;
        bool showPanelEnterAddress = true;
        /// <summary>
        /// Both controls stay null until OnAppearing stores them, so the street, clear and house
        /// number commands depend on OnAppearing having run.
        /// </summary>
        private DevExpress.XamarinForms.Editors.AutoCompleteEdit MyAutoCompleteEdit;
        private DevExpress.XamarinForms.Editors.ComboBoxEdit MyCbHouseNumbers;
        public string Address
        {
            get { return address; }
            set
            {
                address = value;
                OnPropertyChanged(nameof(Address));
            }
        }

        /// <summary>
        /// Enabled only by OnSelectedHouseNummber after a street and house number pass
        /// ValidateSave; disabled again when the page appears, when a new street is chosen, when
        /// saving and when the address limit is reached.
        /// </summary>
        public Button Bt_okEdit { get; set; }

    public bool IsOneAddress
        {
            get { return isOneAddress; }
            set { SetProperty(ref isOneAddress, value); }
        }

        /// <summary>
        /// Changes IsOneAddress to the opposite value before storing the new value, so bindings on
        /// both properties switch together.
        /// </summary>
        public bool IsMultiAddress
        {
            get { return isMultiAddress; }
            set 
            { 
                if(value == true)
                {
                    IsOneAddress = false;
                }
                else
                {
                    IsOneAddress = true;
                }
                SetProperty(ref isMultiAddress, value); 
            }
        }

        public bool HaveAlreadyAddress
        {
            get { return haveAlreadyAddress; }
            set { SetProperty(ref haveAlreadyAddress, value); }
        }

         public bool IsNoEnteringAddress
        {
            get { return isNoEnteringAddress; }
            set { SetProperty(ref isNoEnteringAddress, value); }
        }

        /// <summary>
        /// Every assignment also sets IsNoEnteringAddress to the opposite value, so the view can
        /// bind either flag.
        /// </summary>
        public bool ShowPanelEnterAddress
        {
            get { return showPanelEnterAddress; }
            set { 
                SetProperty(ref showPanelEnterAddress, value);
                if(value == true)
                {
                    IsNoEnteringAddress = false;
                }
                else
                {
                    IsNoEnteringAddress = true;
                }
            }
        }

        /// <summary>
        /// The setter raises no change notification; the view follows MyAddresses through the
        /// collection's own change events, since its contents are added and removed in place.
        /// </summary>
        public ObservableCollection<LocalAddressMvvm> MyAddresses
        {
            get { return myAddresses; }
            set
            {
                myAddresses = value;
            }
        }

        public LocalAddressMvvm SelectedAddressItem
        {
            get { return selectedAddressItem; }
            set
            {
                selectedAddressItem = value;
                OnPropertyChanged(nameof(SelectedAddressItem));
            }
        }

        public bool IsOpen {
            get { return isOpen; }
            set { SetProperty(ref isOpen, value); }
        }

        public string TextMsg {
            get { return textMsg; }
            set { SetProperty(ref textMsg, value); }
        }

        /// <summary>
        /// Warning shown before an existing address is replaced; it is restored on each house
        /// number selection and when SaveAddress fails.
        /// </summary>
        string defaultTextMsg = "Sie sind im Begriff eine neue Adresse zu wählen. Wenn Sie fortfahren, werden die" +
                        " Einstellungen für die Erinnerungen zu der vorab gewählten Adresse zurückgesetzt" +
                        " oder Sie sollten diese Adresse als zusätzliche Adresse speichern.";

        /// <summary>
        /// AddCommand and SaveCommand receive a string parameter from the view; the other commands
        /// receive an object that is only used by DeleteCommand.
        /// </summary>
        public Command SuggestionChosenCommand { get; }
        public Command SelectedHouseNummberCommand { get; }
        public Command ClearChosenCommand { get; }
        public Command AddCommand { get; }
        public Command SaveCommand { get; }
        
        public Command DeleteCommand { get; }


        public bool IsSelectionHouseNumberVisible
        {
            get => isSelectionHouseNumberVisible;
            set { isSelectionHouseNumberVisible = value; OnPropertyChanged(nameof(IsSelectionHouseNumberVisible)); }
        }

        public AddressName SelectedStreet
        {
            get { return selectedStreet; }
            set
            {
                selectedStreet = value;
                OnPropertyChanged(nameof(SelectedStreet));
            }
        }

        /// <summary>
        /// Holds only the start of the chosen number; its extra, range end and end extra are read
        /// from SelectedHouseNumberItem when saving.
        /// </summary>
        public string SelectedHouseNumber
        {
            get { return selectedHouseNumber; }
            set { 
                    SetProperty(ref selectedHouseNumber, value);
                
                }
        }

        public HouseNumbers SelectedHouseNumberItem
        {
            get { return selectedHouseNumberItem; }
            set { SetProperty(ref selectedHouseNumberItem, value); }
        }

        public ObservableCollection<AddressName> MyStreets
        {
            get { return myStreets; }
            set
            {
                SetProperty(ref myStreets, value);
            }
        }

        public ObservableCollection<HouseNumbers> MyHouseNumbers
        {
            get { return myHouseNumbers; }
            set
            {
                SetProperty(ref myHouseNumbers, value);
            }
        }

        /// <summary>
        /// Prepares empty street and house number lists, wires the commands to their handlers and
        /// starts TextMsg with the replacement warning.
        /// </summary>
        public AddressViewModel()
        {
            Title = "Adresse";
            MyStreets = new ObservableCollection<AddressName>();
            MyHouseNumbers = new ObservableCollection<HouseNumbers>();
            SuggestionChosenCommand = new Command(OnSelectedAddress);
            ClearChosenCommand = new Command(OnClearStreet);
            SelectedHouseNummberCommand = new Command(OnSelectedHouseNummber);
            AddCommand = new Command<string>(OnAddAddress);
            SaveCommand = new Command<string>(OnSave);
            
            DeleteCommand = new Command(OnDeleteAddress);
            TextMsg = defaultTextMsg;
            
            if (MyAddresses == null)
            {
                MyAddresses = new ObservableCollection<LocalAddressMvvm>();
            }
            // A non-empty stored street counts as an already saved address.
            if(App.DataService.Street == "")
            {
                HaveAlreadyAddress = false;
            }
            else
            {
                HaveAlreadyAddress = true;
            }
        }

        /// <summary>
        /// Stores the view's controls and fills Address from DataService: a placeholder text when
        /// no street is stored, otherwise the formatted stored address.
        /// </summary>
        public void OnAppearing(DevExpress.XamarinForms.Editors.AutoCompleteEdit autoCompleteEdit, DevExpress.XamarinForms.Editors.ComboBoxEdit cbHouseNumbers, Button bt_ok)
        {
            MyAutoCompleteEdit = autoCompleteEdit;
            MyCbHouseNumbers = cbHouseNumbers;
            Bt_okEdit = bt_ok;
            Bt_okEdit.IsEnabled = false;
            if (App.DataService.Street == "")
            {
                HaveAlreadyAddress = false;
                Address = "HIER MEINE ADRESSE";
                ShowPanelEnterAddress = true;
            }
            else
            {
                HaveAlreadyAddress = true;
                ShowPanelEnterAddress = false;
                // With Street "Ringstraße", HouseNumber "12", HouseNumberExtra "a", HouseNumberEnd
                // "14" and HouseNumberExtraEnd "" the text becomes "Ringstraße, 12a - 14"; without
                // an end it is "Ringstraße, 12a".
                if (App.DataService.HouseNumberEnd.Length > 0)
                {
                    Address = App.DataService.Street + ", " + App.DataService.HouseNumber + App.DataService.HouseNumberExtra + " - " + App.DataService.HouseNumberEnd + App.DataService.HouseNumberExtraEnd;
                }
                else
                {
                    Address = App.DataService.Street + ", " + App.DataService.HouseNumber + App.DataService.HouseNumberExtra;
                }
            }

            // Both loaders are async void and not awaited, so the street and address lists fill in
            // after OnAppearing has returned.
            LoadStreets();
            LoadComboboxListAddressen();
        }

        /// <summary>
        /// Copies the saved locations into MyAddresses on the first call only, takes over
        /// multi-address mode from DataService and rebuilds the list through ConstructAddress when
        /// another page has requested it.
        /// </summary>
        private async void LoadComboboxListAddressen()
        {
            if (IsComboboxAdressesAlreadyLoaded == false)
            {
                foreach (var address in App.DataService.MyLocations)
                {
                    MyAddresses.Add(address);
                }
                IsComboboxAdressesAlreadyLoaded = true;
            }

            // Only switches multi mode on; a false value in DataService leaves IsMultiAddress as
            // it is.
            if (App.DataService.IsMultiAddress == true)
            {
                IsMultiAddress = true;
            }
            // The flag is cleared before ConstructAddress runs, so a single request triggers one
            // rebuild.
            if(App.DataService.NeedReloadAddressPage == true)
            {
                App.DataService.NeedReloadAddressPage = false;
                await App.DataService.ConstructAddress(MyAddresses, true, false);
            }
        }

        /// <summary>
        /// OnAddAddress adds additional addresses
        /// </summary>
        private void OnAddAddress(string arg)
        {
            // A missing argument is treated as "EDIT", so only an explicit "ADD" enters
            // additional-address mode.
            if(arg == null)
            {
                arg = "EDIT";
            }
            if(arg == "ADD")
            {
                IsEnteringAdditionalAddress = true;
            }
            else
            {
                IsEnteringAdditionalAddress = false;
            }
            
            // Both modes open the entry panel; they differ only in how the next save is handled.
            ShowPanelEnterAddress = true;
        }

        /// <summary>
        /// OnSave saves normal or additional addresses
        /// </summary>
        private async void OnSave(string arg)
        {
            // Without a chosen street nothing is saved and the OK button stays disabled.
            if(SelectedStreet == null)
            {
                Bt_okEdit.IsEnabled = false;
                return;
            }

            bool myAdditionalAddress;
            if (IsEnteringAdditionalAddress == true)
            {
                myAdditionalAddress = true;
            }
            else
            {
                myAdditionalAddress = false;
            }
            // Cleared before saving, so the next entry again replaces the current address unless
            // "ADD" is chosen once more.
            IsEnteringAdditionalAddress = false;
            // SelectedHouseNumberItem is read without a null check; OnSelectedHouseNummber sets it
            // before the OK button is enabled.
            SaveAddress(SelectedStreet.Name, SelectedHouseNumber, SelectedHouseNumberItem.HouseNumberStartExtra, SelectedHouseNumberItem.HouseNumberEnd, SelectedHouseNumberItem.HouseNumberEndExtra, myAdditionalAddress);
            // Only a replacing save goes back with ".."; after an additional address the page
            // stays open to show the confirmation and the updated list.
            if(myAdditionalAddress == false)
                await Shell.Current.GoToAsync("..");
        }

        /// <summary>
        /// Runs when a street suggestion is chosen: loads that street's house numbers from the
        /// server and shows the number combobox when any came back.
        /// </summary>
        async void OnSelectedAddress(object obj)
        {
            Bt_okEdit.IsEnabled = false;
            if (MyAutoCompleteEdit.ChosenSuggestion == null)
            {
                return;
            }
            MyHouseNumbers.Clear();
            try
            {
                SelectedStreet = (AddressName)MyAutoCompleteEdit.ChosenSuggestion;
                if(SelectedStreet == null)
                {
                    return;
                }
                else
                {
                    IEnumerable<HouseNumbers> houseNumbers = await WebServices.Instance.GetHouseNumbersByStreetNameAsync(SelectedStreet.Name, ConnectionTester.Instance.tokenSource);
                    // Cleared once more after the network call returns, so only this response's
                    // numbers are added.
                    MyHouseNumbers.Clear();
                    foreach (HouseNumbers houseNumber in houseNumbers)
                    {
                        // Missing parts are set to empty strings so later Length checks and
                        // comparisons with the stored DataService values work on non-null strings.
                        if (houseNumber.HouseNumberStartExtra == null)
                        {
                            houseNumber.HouseNumberStartExtra = "";
                        }
                        if (houseNumber.HouseNumberEnd == null)
                        {
                            houseNumber.HouseNumberEnd = "";
                        }
                        if (houseNumber.HouseNumberEndExtra == null)
                        {
                            houseNumber.HouseNumberEndExtra = "";
                        }
                        // With start "12", start extra "a", end "14" and end extra "" the display
                        // text is "12a - 14"; with no end it is "12a".
                        if (houseNumber.HouseNumberEnd.Length > 0)
                        {
                            houseNumber.DisplayNumber = houseNumber.HouseNumberStart + houseNumber.HouseNumberStartExtra + " - " + houseNumber.HouseNumberEnd + houseNumber.HouseNumberEndExtra;
                        }
                        else
                        {
                            houseNumber.DisplayNumber = houseNumber.HouseNumberStart + houseNumber.HouseNumberStartExtra;
                        }
                        MyHouseNumbers.Add(houseNumber);
                    }
                    // An empty result leaves the combobox visibility unchanged.
                    if (MyHouseNumbers.Count > 0)
                    {
                        IsSelectionHouseNumberVisible = true;
                    }
                }
                
            }
            catch (Exception ex)
            {
                // Any failure while loading or formatting hides the house number selection.
                IsSelectionHouseNumberVisible = false;
            }
        }
        /// <summary>
        /// Resets the house number list and selection; SelectedStreet keeps its previous value.
        /// </summary>
        void OnClearStreet(object obj)
        {
            MyHouseNumbers.Clear();
            MyCbHouseNumbers.SelectedItem = null;
            IsSelectionHouseNumberVisible = false;
        }
        /// <summary>
        /// True only when a street with a name and a house number have both been selected.
        /// </summary>
        bool ValidateSave()
        {
            if (SelectedStreet != null)
            {
                if (SelectedStreet.Name != null && SelectedHouseNumber != null)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Runs when a house number is chosen: stores it, enables OK if the pair is valid, and
        /// shows a warning or limit message depending on the address mode.
        /// </summary>
        void OnSelectedHouseNummber(object obj)
        {            
            if (MyCbHouseNumbers.SelectedItem == null)
            {
                return;
            }
            // Resets the message so a limit text from an earlier selection is not shown as the
            // replacement warning.
            TextMsg = defaultTextMsg;
            try
            {
                SelectedHouseNumberItem = MyCbHouseNumbers.SelectedItem as HouseNumbers;
                if (SelectedHouseNumberItem != null)
                {
                    SelectedHouseNumber = SelectedHouseNumberItem.HouseNumberStart;
                }
                else
                {
                    return;
                }
                if (SelectedStreet != null && SelectedHouseNumber != null)
                {
                    if (ValidateSave())
                    {
                        Bt_okEdit.IsEnabled = true;
                        ShowPanelEnterAddress = true;
                        // Single-address mode while not adding: the warning appears only when a
                        // stored address exists, differs from the chosen one in any of its five
                        // parts, and DataService.GUID is non-empty.
                        if (App.DataService.IsMultiAddress == false & IsEnteringAdditionalAddress == false)
                        {
                            if (App.DataService.Street.Length > 0 & App.DataService.HouseNumber.Length > 0 && (SelectedStreet.Name != App.DataService.Street ||
                                SelectedHouseNumber != App.DataService.HouseNumber || SelectedHouseNumberItem.HouseNumberStartExtra != App.DataService.HouseNumberExtra || SelectedHouseNumberItem.HouseNumberEnd != App.DataService.HouseNumberEnd
                                || SelectedHouseNumberItem.HouseNumberEndExtra != App.DataService.HouseNumberExtraEnd) && App.DataService.GUID.Length > 0)
                            {
                                IsOpen = true;
                            }
                        }
                        else
                        {
                            // Multi mode or adding: with MaxAddressesSupportedForOption_ALL of 5,
                            // location counts of 5 and 6 both show the notice about the ALL
                            // option.
                            if (App.DataService.MaxAddressesSupportedForOption_ALL == App.DataService.MyLocations.Count || (App.DataService.MaxAddressesSupportedForOption_ALL + 1) == App.DataService.MyLocations.Count)
                            {
                                TextMsg = "Zur Information: Ab " + App.DataService.MaxAddressesSupportedForOption_ALL + " Adressen unterstützt die App die Abfragemöglichkeit für alle Adressen (Option - ALLE- ) in den Abfrageseiten nicht mehr. Natürlich können Sie wie gewohnt nach jeder der Adressen abfragen.";
                                IsOpen = true;
                            }
                            // Checked after the notice above and overwrites its text; with
                            // MaxAddressesAllowed of 10 and 10 saved locations the OK button is
                            // disabled again.
                            if (App.DataService.MaxAddressesAllowed <= App.DataService.MyLocations.Count)
                            {
                                TextMsg = "Sie haben die maximale (" + App.DataService.MaxAddressesAllowed +") Anzahl von Adressen erreicht, die von dieser Anwendung zugelassen wird.";
                                IsOpen = true;
                                Bt_okEdit.IsEnabled = false;
                                IsMaximalAddressCounterActiv = true;
                            }
                        }
                    }
                    else
                    {
                        // Not reached while the enclosing check passes, since ValidateSave tests
                        // the same two values plus the street name.
                        Bt_okEdit.IsEnabled = false;
                        ShowPanelEnterAddress = false;
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Removes the notification tokens of the selected address (multi address)
        /// or of all addresses of this device on the server
        /// </summary>
        async void OnCancel()
        {
            // In multi mode only the token entry of SelectedAddressItem is removed on the server;
            // with no selected item nothing happens.
            if(IsMultiAddress == true)
            {
                if(SelectedAddressItem == null)
                {
                    return;
                }
                InsertDeviceTokenAppModel insertDeviceTokenAppModel = new InsertDeviceTokenAppModel();
                insertDeviceTokenAppModel.AppId = App.DataService.SettingsRepository.AppId;
                insertDeviceTokenAppModel.StreetName = SelectedAddressItem.Street;
                // The server format joins trimmed parts with a bare hyphen for ranges, for example
                // "12a-14", unlike the spaced " - " used for display.
                if (SelectedAddressItem.HouseNumberEnd.Length > 0)
                {
                    insertDeviceTokenAppModel.HouseNumber = SelectedAddressItem.HouseNumber.Trim() + SelectedAddressItem.HouseNumberExtra.Trim() + "-" + SelectedAddressItem.HouseNumberEnd.Trim() + SelectedAddressItem.HouseNumberExtraEnd.Trim();
                }
                else
                {
                    insertDeviceTokenAppModel.HouseNumber = SelectedAddressItem.HouseNumber.Trim() + SelectedAddressItem.HouseNumberExtra.Trim();
                }
                insertDeviceTokenAppModel.DeviceToken = App.DataService.MyToken;
                await WebServices.Instance.DeleteTokenLocationsByTokenAndAddressMultiAddressAsync(insertDeviceTokenAppModel, ConnectionTester.Instance.tokenSource);
            }
            else
            {
                // try to remove all addresses in one run
                if (await WebServices.Instance.DeleteAllTokenLocationsByTokenMultiAddressAsync(App.DataService.MyToken, ConnectionTester.Instance.tokenSource) == false)
                {
                    // Falls back to deleting by DataService.GUID only when the delete by device
                    // token reports false and the GUID is non-empty.
                    if (App.DataService.GUID.Length > 0)
                    {
                        await WebServices.Instance.DeleteTokenByUniqueUserIdAsync(App.DataService.GUID, ConnectionTester.Instance.tokenSource);
                    }
                }
                // Clears the app's notification information after the server deletions, passing
                // null.
                App.DataService.SetNotificationsOrNUllInfosInApp(null);
            }
        }

        /// <summary>
        /// Appends the server's street list to MyStreets; a null result leaves the list unchanged.
        /// </summary>
        private async void LoadStreets()
        {
            IEnumerable<AddressName> mynames = await WebServices.Instance.GetStreetsAsync(ConnectionTester.Instance.tokenSource);
            if(mynames == null)
            {
                return;
            }
            else
            {
                foreach(AddressName name in mynames)
                {
                    MyStreets.Add(name);
                }
            }
        }
        /// <summary>
        /// SaveAddress saves address and additional address.
        /// An additional address is only added to the list of addresses;
        /// otherwise the new address replaces the previous one and the tokens
        /// of the previous address are removed on the server.
        /// </summary>
        private void SaveAddress(string myStreet, string myHouseNumber, string myHouseNumberStartExtra, string myHouseNumberEnd, string myHouseNumberExtraEnd, bool IsAdditionalAddress)
        {
            // An empty street returns before any state is changed.
            if(String.IsNullOrEmpty(myStreet))
            {
                return;
            }
            Bt_okEdit.IsEnabled = false;
            ShowPanelEnterAddress = false;

            // For a device with no saved address, no multi mode and an empty GUID, this removes
            // all server token locations of the device token before the first address is stored.
            VirginAppDeleteAllTokens();

            if (myStreet != null && myHouseNumber != null)
            {
                try
                {
                    // Computed before the DataService fields are overwritten below, because it
                    // compares the new address with the previous one.
                    bool DoReWriteTokenOnServer = false;
                    //Check if new address is == previous selected address
                    if (App.DataService.Street != myStreet || App.DataService.HouseNumber != myHouseNumber || App.DataService.HouseNumberExtra != myHouseNumberStartExtra || App.DataService.HouseNumberEnd != myHouseNumberEnd || App.DataService.HouseNumberExtraEnd != myHouseNumberExtraEnd)
                    {
                        DoReWriteTokenOnServer = true;
                    }
                    if (myHouseNumber == null)
                    {
                        myHouseNumber = "";
                    }
                    bool IsAddressAlreadyAvailable = false;
                    // An additional address is compared with every listed address on all five
                    // parts; a match shows a message and returns before DataService is changed.
                    if (IsAdditionalAddress == true)
                    {
                        foreach(LocalAddressMvvm address in MyAddresses)
                        {
                            if(address.Street == myStreet && address.HouseNumber == myHouseNumber && address.HouseNumberExtra == myHouseNumberStartExtra && address.HouseNumberEnd == myHouseNumberEnd && address.HouseNumberExtraEnd == myHouseNumberExtraEnd)
                            {
                                IsAddressAlreadyAvailable = true;
                            }
                        }
                        if(IsAddressAlreadyAvailable == true)
                        {
                            TextMsg = "Diese Adresse wurde bereits eingetragen.";
                            IsOpen = true;
                            return;
                        }
                        else
                        {
                            // When leaving single-address mode, the current single address is
                            // copied into PendingToEnterInSql, but only if nothing is pending yet.
                            if(App.DataService.IsMultiAddress == false)
                            {
                                if(App.DataService.PendingToEnterInSql == null)
                                {
                                    App.DataService.PendingToEnterInSql = new LocalAddress() { Street = App.DataService.Street,
                                        HouseNumber = App.DataService.HouseNumber, HouseNumberExtra = App.DataService.HouseNumberExtra, 
                                        HouseNumberEnd = App.DataService.HouseNumberEnd, 
                                        HouseNumberExtraEnd = App.DataService.HouseNumberExtraEnd};
                                    
                                }
                            }
                        }
                    }
                    // The new address becomes the current address in DataService in both modes,
                    // including for an additional address.
                    App.DataService.Street = myStreet;
                    App.DataService.HouseNumber = myHouseNumber;
                    App.DataService.HouseNumberExtra = myHouseNumberStartExtra;
                    App.DataService.HouseNumberEnd = myHouseNumberEnd;
                    App.DataService.HouseNumberExtraEnd = myHouseNumberExtraEnd;
                    
                    App.DataService.AddAddress(myStreet, myHouseNumber, myHouseNumberStartExtra, myHouseNumberEnd, myHouseNumberExtraEnd, MyAddresses, IsAdditionalAddress);
                    // Marks the start, appointments, calendar and notification pages to rebuild
                    // their data from the new address.
                    App.DataService.NeedReloadStartPage = true;
                    App.DataService.NeedReloadAppointmentsPage = true;
                    App.DataService.NeedReloadCalenderPage = true;
                    App.DataService.NeedReloadNotificationPage = true;
                    //if we had a previous address and now new address is given
                    //then we have to delete that previous one
                    if(DoReWriteTokenOnServer == true && IsAdditionalAddress == false && App.DataService.GUID.Length > 0)
                    {
                        // OnCancel runs before IsMultiAddress is set to false below, so it still
                        // sees the previous mode; it is async void and not awaited here.
                        OnCancel();
                    }
                    
                    // Adding switches the app to multi-address mode, closes the entry panel and
                    // confirms with a message instead of leaving the page.
                    if (IsAdditionalAddress == true)
                    {
                        App.DataService.SetIsMultiAddress(true);
                        ShowPanelEnterAddress = false;
                        IsMultiAddress = true;
                        TextMsg = "Adresse wurde erfasst.";
                        IsOpen = true;
                        return;
                    }
                    else
                    {
                        App.DataService.SetIsMultiAddress(false);
                        IsMultiAddress = false;
                    }
                }
                catch (Exception ex)
                {
                    // Any failure in this block restores the default warning text.
                    TextMsg = defaultTextMsg;
                }
            }
        }

        /// <summary>
        /// OnDeleteAddress deletes the normal or an additional address
        /// </summary>
        private async void OnDeleteAddress(object obj)
        {
            try
            {
                // The command parameter must be the row's delete SfButton whose BindingContext is
                // the LocalAddressMvvm; any other parameter throws a cast exception that the outer
                // catch absorbs.
                SfButton deleteButton = (SfButton)obj;
                LocalAddressMvvm SelectedLocalAddressMvvm = (LocalAddressMvvm)deleteButton.BindingContext;
                if (SelectedLocalAddressMvvm != null)
                {
                    try
                    {
                        App.DataService.NeedReloadStartPage = true;
                        App.DataService.NeedReloadAppointmentsPage = true;
                        App.DataService.NeedReloadCalenderPage = true;
                        App.DataService.NeedReloadNotificationPage = true;
                        // The entry leaves both in-memory lists before the database delete, so the
                        // count checks below see the remaining addresses.
                        MyAddresses.Remove(SelectedLocalAddressMvvm);
                        App.DataService.MyLocations.Remove(SelectedLocalAddressMvvm);
                        AddressService database = await AddressService.Instance;
                        if (database != null)
                        {
                            await database.DeleteAddress(SelectedLocalAddressMvvm);
                        }

                        // when the deleted address was the default address, the first remaining address becomes the default address
                        if(App.DataService.Street == SelectedLocalAddressMvvm.Street && App.DataService.HouseNumber == SelectedLocalAddressMvvm.HouseNumber 
                            && App.DataService.HouseNumberExtra == SelectedLocalAddressMvvm.HouseNumberExtra
                            && App.DataService.HouseNumberEnd == SelectedLocalAddressMvvm.HouseNumberEnd 
                            && App.DataService.HouseNumberExtraEnd == SelectedLocalAddressMvvm.HouseNumberExtraEnd && myAddresses.Count != 0)
                        {
                            // The first remaining address in list order becomes the new default.
                            LocalAddressMvvm newDefaultAddress = MyAddresses.FirstOrDefault();
                            if (newDefaultAddress != null)
                            {
                                App.DataService.WriteNewDefaultAddress(newDefaultAddress, false, true);
                            }
                        }
                        //I need this boolean to delete all token locations if "No" Address is available
                        bool DeleteAllTokens = false;
                        // No address left: the page returns to its initial state, the local
                        // address table is emptied and every server token location of this device
                        // is removed.
                        if (myAddresses.Count == 0)
                        {
                            HaveAlreadyAddress = false;
                            IsMultiAddress = false;
                            ShowPanelEnterAddress = true;
                            App.DataService.SetIsMultiAddress(false);
                            App.DataService.DeleteOptionAll(null);
                            //information relevant for the push interceptor of the application
                            App.DataService.SetNotificationsOrNUllInfosInApp(null);
                            //Address is an empty new called one..
                            App.DataService.WriteNewDefaultAddress(new LocalAddressMvvm(), false, true);
                            //now clear previous all address in search list of address
                   
                            if (database != null)
                            {
                                await database.DeleteALLAddress();
                            }

                            DeleteAllTokens = await WebServices.Instance.DeleteAllTokenLocationsByTokenMultiAddressAsync(App.DataService.MyToken, ConnectionTester.Instance.tokenSource);
                        }
                        else
                        {
                            LocalAddressMvvm myFirstAddressInList = MyAddresses.FirstOrDefault();
                            // Exactly one address left: the app drops back to single-address mode
                            // with that address as its global default.
                            if(myFirstAddressInList != null && myAddresses.Count == 1)
                            {
                                // only one address remains - it becomes the single address of the app
                                App.DataService.SetIsMultiAddress(false);
                                App.DataService.DeleteOptionAll(myAddresses);
                                App.DataService.SetNotificationsOrNUllInfosInApp(myFirstAddressInList);
                                //we have to write the remaining one as default in sql
                                App.DataService.WriteNewDefaultGlobal(myFirstAddressInList);
                            }
                            
                        }

                        // Delete the token location of the deleted address on the server
                        InsertDeviceTokenAppModel insertDeviceTokenAppModel = new InsertDeviceTokenAppModel();
                        insertDeviceTokenAppModel.AppId = App.DataService.SettingsRepository.AppId;
                        insertDeviceTokenAppModel.StreetName = SelectedLocalAddressMvvm.Street;
                        // Built in the same server format as in OnCancel, for example "12a-14" for
                        // a range.
                        if (SelectedLocalAddressMvvm.HouseNumberEnd.Length > 0)
                        {
                            insertDeviceTokenAppModel.HouseNumber = SelectedLocalAddressMvvm.HouseNumber.Trim() + SelectedLocalAddressMvvm.HouseNumberExtra.Trim() + "-" + SelectedLocalAddressMvvm.HouseNumberEnd.Trim() + SelectedLocalAddressMvvm.HouseNumberExtraEnd.Trim();
                        }
                        else
                        {
                            insertDeviceTokenAppModel.HouseNumber = SelectedLocalAddressMvvm.HouseNumber.Trim() + SelectedLocalAddressMvvm.HouseNumberExtra.Trim();
                        }
                        insertDeviceTokenAppModel.DeviceToken = App.DataService.MyToken;
                        await WebServices.Instance.DeleteTokenLocationsByTokenAndAddressMultiAddressAsync(insertDeviceTokenAppModel, ConnectionTester.Instance.tokenSource);

                        // The confirmation is shown only when the deleted entry has a non-empty
                        // Guid.
                        if(SelectedLocalAddressMvvm.Guid.Length > 0)
                        {
                            TextMsg = "Die Benachrichtigung (für diese Adresse) wurde erfolgreich deaktiviert.";
                            IsOpen = true;
                        }
                        return;
                    }
                    catch (Exception ex)
                    {
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                
            }
        }

        private async void VirginAppDeleteAllTokens()
        {
            // Applies only to a device without a saved address, without multi mode and with an
            // empty GUID; a known token is used directly, otherwise a token is fetched first.
            if (HaveAlreadyAddress == false && App.DataService.IsMultiAddress == false && App.DataService.GUID.Length == 0)
            {
                if(App.DataService.MyToken.Length > 0)
                {
                    await WebServices.Instance.DeleteAllTokenLocationsByTokenMultiAddressAsync(App.DataService.MyToken, ConnectionTester.Instance.tokenSource);
                }
                else
                {
                    OnTokenRefreshAndDeteleALL();
                }
            }
        }

        /// <summary>
        /// Fetches the device token from the push plugin, falling back to its Token property when
        /// the fetch returns nothing or throws, then removes all server token locations for it.
        /// </summary>
        private async void OnTokenRefreshAndDeteleALL()
        {
            try
            {
                var MySpecialToken = await CrossFirebasePushNotification.Current.GetTokenAsync();
                if (MySpecialToken == null)
                {
                    MySpecialToken = "";
                }

                // Only a token returned by GetTokenAsync is written to SecureStorage under
                // "Token"; the fallback value is kept in memory only.
                if (MySpecialToken.Length > 0)
                {
                    App.DataService.MyToken = MySpecialToken;
                    await SecureStorage.SetAsync("Token", App.DataService.MyToken);
                }
                else
                {
                    MySpecialToken = CrossFirebasePushNotification.Current.Token;
                    if (MySpecialToken == null)
                    {
                        MySpecialToken = "";
                    }
                    App.DataService.MyToken = MySpecialToken;
                }
                // Skips the server call when neither source produced a token.
                if (App.DataService.MyToken.Length > 0)
                {
                    await WebServices.Instance.DeleteAllTokenLocationsByTokenMultiAddressAsync(App.DataService.MyToken, ConnectionTester.Instance.tokenSource);
                }
            }
            catch(Exception ex)
            {
                // Inside the catch the cached plugin token is used, and the server call happens
                // only when that token is non-empty.
                var MySpecialToken = CrossFirebasePushNotification.Current.Token;
                if (MySpecialToken == null)
                {
                    MySpecialToken = "";
                }
                if (MySpecialToken.Length > 0)
                {
                    App.DataService.MyToken = MySpecialToken;
                    await WebServices.Instance.DeleteAllTokenLocationsByTokenMultiAddressAsync(App.DataService.MyToken, ConnectionTester.Instance.tokenSource);
                }
            }
        }
    }
}
