/*
 * Drives the waste-collection reminder page: it picks an address, loads that address's waste types
 * from the server, preselects the stored choice and registers or removes the device's push token
 * on the server. OnAppearing is the entry point. It fills the address list and calls
 * LoadWasteType, which reads the saved selection (from SQLite with several addresses, from
 * SecureStorage with one) before it fetches the types. Changing a checkbox, the hour or the
 * address ends in trySave, which either registers the current choice (OnSave) or cancels the
 * reminder (OnCancel) when nothing is selected. State is shared through App.DataService,
 * LastSeletectAddress, Items and a set of guard flags that keep programmatic selections from
 * counting as user actions.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Abfallkalender.HelperClass;
using Abfallkalender.Interfaces;
using Abfallkalender.Models;
using Abfallkalender.Services;
using Abfallkalender.Views;
using DevExpress.XamarinForms.Editors;
using Newtonsoft.Json;
using Plugin.FirebasePushNotification;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Abfallkalender.ViewModels
{
    public class NotificationsViewModel : BaseViewModel
    {
        /// <summary>
        /// Sets up the page's fixed state and seeds LastSeletectAddress from the global address. A
        /// token is fetched only when none is known yet.
        /// </summary>
        public NotificationsViewModel()
        {
            ServerEndpoint = App.DataService.SettingsRepository.ServerEndPoint;
            UrlRoot = App.DataService.SettingsRepository.UrlRoot;
            SelectedTimeOfDayCommand = new Command(OnSelectedTimeOfDay);
            SelectedAddressCommand = new Command(OnSelectedAddress);

            this.MyAddresses = new ObservableCollection<LocalAddressMvvm>();

            this.Items = new ObservableCollection<WasteType>();
            ComboboxLoadedFirsTime = true;

            Title = "Erinnerungen";
            Text = "Verpassen Sie keine Leerung" + Environment.NewLine + "und lassen Sie sich von der APP erinnern";
            Description = "Wie viele Tage im Voraus möchten Sie benachrichtigt werden?";

            // The current hour is preselected only if it is in the 05:00–22:00 list. At 03:40,
            // "03:00" is not found, so the default "06:00" is used.
            HoursOfDay = new ObservableCollection<String> { "05:00", "06:00", "07:00", "08:00", "09:00", "10:00", "11:00", "12:00", "13:00", "14:00", "15:00", "16:00", "17:00", "18:00", "19:00", "20:00", "21:00", "22:00" };
            string HourNow = DateTime.Now.Hour.ToString("00") + ":00";
            SelectedHourItem = HoursOfDay.Where(h => h == HourNow).FirstOrDefault();
            if (SelectedHourItem == null)
            {
                SelectedHourItem = "06:00";
            }
            CanShowMSGs = true;
            LastSeletectAddress = new BaseAddress
            {
                Street = App.DataService.Street,
                HouseNumber = App.DataService.HouseNumber,
                HouseNumberExtra = App.DataService.HouseNumberExtra,
                HouseNumberEnd = App.DataService.HouseNumberEnd,
                HouseNumberExtraEnd = App.DataService.HouseNumberExtraEnd
            };
            _messageService = DependencyService.Get<IMessageService>();

            // OnTokenRefresh is async void and is not awaited, so the constructor returns before a
            // token is known.
            if (App.DataService.MyToken.Length == 0)
            {
                OnTokenRefresh();
            }
        }
        /// <summary>
        /// Asks the push plugin for a token. Only a non-empty result from GetTokenAsync is
        /// persisted under "Token". The fallback to the plugin's cached Token property only updates
        /// memory. On an exception, the cached token replaces MyToken only when it is non-empty.
        /// </summary>
        private async void OnTokenRefresh()
        {
            try
            {
                var _myToken = await CrossFirebasePushNotification.Current.GetTokenAsync();
                if (_myToken == null)
                {
                    _myToken = "";
                }

                if (_myToken.Length > 0)
                {
                    App.DataService.MyToken = _myToken;
                    await SecureStorage.SetAsync("Token", App.DataService.MyToken);
                }
                else
                {
                    _myToken = CrossFirebasePushNotification.Current.Token;
                    if (_myToken == null)
                    {
                        _myToken = "";
                    }
                    App.DataService.MyToken = _myToken;
                }

            }
            catch (Exception)
            {
                string _myToken = CrossFirebasePushNotification.Current.Token;
                if (_myToken == null)
                {
                    _myToken = "";
                }
                if (_myToken.Length > 0)
                {
                    App.DataService.MyToken = _myToken;
                }

            }

        }
        /// <summary>
        /// The hour combobox is kept so that stored hours can be pushed into the control directly.
        /// With a single address the waste types load at once. With several, loading waits for an
        /// address to be chosen from the list.
        /// </summary>
        public void OnAppearing(ComboBoxEdit comboForHours)
        {
            MyComboBoxHours = comboForHours;
            if (App.DataService.IsMultiAddress == false)
            {
                IsMultiAddress = false;
                LoadWasteType();
            }
            LoadComboboxListAddressen();

        }
        /// <summary>
        /// Restores which address the page shows. On the first load, a stored notification option
        /// id selects that entry from MyAddresses. Later, if the remembered address is no longer in
        /// the list, it falls back to the global address. IsMultiAddress is then re-synced with the
        /// data service.
        /// </summary>
        void SetLastSelecteAdresseAgain()
        {
            bool _AddressFound = false;

            // LastOptionNotification of -1 means no stored option. In that case, or after the
            // first load, the else branch only checks that the remembered address still exists.
            if (App.DataService.LastOptionNotification != -1 && ComboboxLoadedFirsTime == true)
            {
                LocalAddressMvvm _myAddress = null;
                foreach (var adr in MyAddresses)
                {
                    if (adr.Id == App.DataService.LastOptionNotification)
                    {
                        _myAddress = adr;
                        break;
                    }
                }
                if (_myAddress != null)
                {
                    LastSeletectAddress.Street = _myAddress.Street;
                    LastSeletectAddress.HouseNumber = _myAddress.HouseNumber;
                    LastSeletectAddress.HouseNumberExtra = _myAddress.HouseNumberExtra;
                    LastSeletectAddress.HouseNumberEnd = _myAddress.HouseNumberEnd;
                    LastSeletectAddress.HouseNumberExtraEnd = _myAddress.HouseNumberExtraEnd;
                }
            }
            else
            {

                foreach (var adr in MyAddresses)
                {
                    if (adr.Street == LastSeletectAddress.Street &&
                        adr.HouseNumber == LastSeletectAddress.HouseNumber &&
                        adr.HouseNumberExtra == LastSeletectAddress.HouseNumberExtra &&
                        adr.HouseNumberEnd == LastSeletectAddress.HouseNumberEnd &&
                        adr.HouseNumberExtraEnd == LastSeletectAddress.HouseNumberExtraEnd)
                    {
                        _AddressFound = true;
                        break;
                    }
                }

                if (_AddressFound == false)
                {
                    ReplaceDeleteAddressWithLastSelectedAddress();
                }
            }
            if (App.DataService.IsMultiAddress == true)
            {
                IsMultiAddress = true;
            }
            else
            {
                IsMultiAddress = false;
            }
        }

        /// <summary>
        /// Resets the remembered address to the global one and, if that address is in the list,
        /// selects it. The two flags make OnSelectedAddress skip SelectOneAdresse for this
        /// programmatic change. IsLoadingAddress is cleared in LoadWasteType's finally, and
        /// IsRreplacingDeletedAddress at the end of OnSelectedAddress.
        /// </summary>
        void ReplaceDeleteAddressWithLastSelectedAddress()
        {
            LastSeletectAddress.Street = App.DataService.Street;
            LastSeletectAddress.HouseNumber = App.DataService.HouseNumber;
            LastSeletectAddress.HouseNumberExtra = App.DataService.HouseNumberExtra;
            LastSeletectAddress.HouseNumberEnd = App.DataService.HouseNumberEnd;
            LastSeletectAddress.HouseNumberExtraEnd = App.DataService.HouseNumberExtraEnd;

            LocalAddressMvvm _myAddress = null;
            foreach (var adr in MyAddresses)
            {
                if (adr.Street == LastSeletectAddress.Street &&
                    adr.HouseNumber == LastSeletectAddress.HouseNumber &&
                    adr.HouseNumberExtra == LastSeletectAddress.HouseNumberExtra &&
                    adr.HouseNumberEnd == LastSeletectAddress.HouseNumberEnd &&
                    adr.HouseNumberExtraEnd == LastSeletectAddress.HouseNumberExtraEnd)
                {
                    _myAddress = adr;
                    break;
                }
            }

            if (_myAddress != null)
            {
                IsRreplacingDeletedAddress = true;
                IsLoadingAddress = true;
                SelectedAddressItem = _myAddress;
                LoadWasteType();
                // Persists the fallback as the stored option and as the global and default
                // address, as a user selection through SelectOneAdresse would.
                App.DataService.SetLastOptionNotification(_myAddress.Id);
                App.DataService.WriteNewDefaultGlobal(_myAddress);
                App.DataService.WriteNewDefaultAddress(_myAddress, false, true);
            }
        }
        /// <summary>
        /// Rebuilds MyAddresses only when the data service flags the page as stale, and clears that
        /// flag afterwards, so repeated appearances reuse the list. IsMultiAddress is synced on
        /// every call. The return value is always true.
        /// </summary>
        bool LoadComboboxListAddressen()
        {
            if (App.DataService.NeedReloadNotificationPage == true)
            {
                // Fills MyAddresses in place. The bound ObservableCollection instance stays the
                // same.
                App.DataService.ConstructListAddress("", "", "", "", "", MyAddresses, false, false);
                SetLastSelecteAdresseAgain();
                // Cleared only after SetLastSelecteAdresseAgain has run, so the stored option id
                // is applied on the first load only.
                ComboboxLoadedFirsTime = false;
                if (App.DataService.IsMultiAddress == true)
                {
                    // The matching combobox entry is selected only on the first load with several
                    // addresses, so later reloads keep the user's current selection.
                    if (IsComboboxAdressesAlreadyLoaded == false)
                    {
                        IsComboboxAdressesAlreadyLoaded = true;
                        IsMultiAddress = true;
                        foreach (var adr in MyAddresses)
                        {
                            if (adr.Street == LastSeletectAddress.Street &&
                                adr.HouseNumber == LastSeletectAddress.HouseNumber &&
                                adr.HouseNumberExtra == LastSeletectAddress.HouseNumberExtra &&
                                adr.HouseNumberEnd == LastSeletectAddress.HouseNumberEnd &&
                                adr.HouseNumberExtraEnd == LastSeletectAddress.HouseNumberExtraEnd)
                            {
                                SelectedAddressItem = adr;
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
                App.DataService.NeedReloadNotificationPage = false;

            }
            if (App.DataService.IsMultiAddress == true)
            {
                IsMultiAddress = true;
            }
            else
            {
                IsMultiAddress = false;
            }
            return true;
        }
        /// <summary>
        /// Called when a control changes. Before the first LoadWasteType has finished, every call
        /// is ignored, so preselecting stored values cannot trigger a save or a cancel.
        /// </summary>
        public void trySave()
        {
            if (FormAlreadyLoadedFirsTime == false)
            {
                return;
            }
            if (ValidateSave())
            {
                OnSave();
            }
            else
            {
                // An invalid form cancels the reminder only when no type is selected, the change
                // did not come from picking a new address, and it did not come from the hour
                // combobox. Changing the hour with nothing selected therefore does nothing.
                if (IsSomeTypSelected() == false && ComboboxSelectionNewAddress == false && IsSelectingOneControl_DisableSaveCancelEffect == false)
                {
                    OnCancel();
                }
                // The hour flag holds for one trySave call only.
                IsSelectingOneControl_DisableSaveCancelEffect = false;
            }
        }
        public void OnDisappearing()
        {

        }

        /// <summary>
        /// Registration needs an address with street and house number, an hour and at least one
        /// selected waste type. The house-number extras may be empty.
        /// </summary>
        public bool ValidateSave()
        {
            LocalAddressMvvm address = ShownAddress;
            return (
                address != null
                && !string.IsNullOrEmpty(address.Street)
                && !string.IsNullOrEmpty(address.HouseNumber)
                && !string.IsNullOrEmpty(SelectedHourItem)
                && Items.Where(i => i.IsSelected).Any()
                );
        }
        /// <summary>
        /// Set by OnSelectedTimeOfDay just before trySave, and cleared again by trySave's invalid
        /// branch.
        /// </summary>
        public bool IsSelectingOneControl_DisableSaveCancelEffect;

        /// <summary>
        /// The address that is validated and registered: with several addresses the one shown in
        /// the combobox, otherwise the global address.
        /// </summary>
        LocalAddressMvvm ShownAddress => IsMultiAddress ? SelectedAddressItem : new LocalAddressMvvm
        {
            Street = App.DataService.Street,
            HouseNumber = App.DataService.HouseNumber,
            HouseNumberExtra = App.DataService.HouseNumberExtra,
            HouseNumberEnd = App.DataService.HouseNumberEnd,
            HouseNumberExtraEnd = App.DataService.HouseNumberExtraEnd
        };

        private bool isOneAddress;
        /// <summary>
        /// Always the negation of IsMultiAddress, which sets it. This lets views bind to either
        /// case.
        /// </summary>
        public bool IsOneAddress
        {
            get => isOneAddress;
            set => SetProperty(ref isOneAddress, value);
        }
        private bool isMultiAddress;
        public bool IsMultiAddress
        {
            get { return isMultiAddress; }
            set
            {
                if (value == true)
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
        /// <summary>
        /// Concatenated address fields of the last request, used as a cache key. For example,
        /// Street "Main St", HouseNumber "12", HouseNumberExtra "a" and empty end fields give "Main
        /// St12a".
        /// </summary>
        string LastStringSelectionServerLoaded;
        /// <summary>
        /// Skips the request when the address matches the cache key. Otherwise it clears Items,
        /// reads the saved selection, fetches the types for the address, sets icons and names,
        /// preselects saved types once consent is given, and on the first load syncs a changed push
        /// token with the server.
        /// </summary>
        public async void LoadWasteType()
        {
            if (IsMultiAddress == true)
            {
                if (LastStringSelectionServerLoaded == LastSeletectAddress.Street + LastSeletectAddress.HouseNumber + LastSeletectAddress.HouseNumberExtra + LastSeletectAddress.HouseNumberEnd + LastSeletectAddress.HouseNumberExtraEnd)
                {
                    return;
                }
            }
            else
            {
                if (LastStringSelectionServerLoaded == App.DataService.Street + App.DataService.HouseNumber + App.DataService.HouseNumberExtra + App.DataService.HouseNumberEnd + App.DataService.HouseNumberExtraEnd)
                {
                    return;
                }
            }
            IsBusy = true;

            // Checks the global address even in multi-address mode. Without a global street and
            // house number, the list is only cleared.
            if (App.DataService.Street != "" && App.DataService.HouseNumber != "")
            {
                try
                {
                    this.Items.Clear();

                    bool wasSavedWsteType;
                    // The saved selection is chosen by the data service's flag, while the request
                    // address below is chosen by the IsMultiAddress property.
                    if (App.DataService.IsMultiAddress == true)
                    {
                        wasSavedWsteType = await LoadSettingPageFromSQL();
                    }
                    else
                    {
                        wasSavedWsteType = await IsWasteTypeSaved();
                    }


                    List<WasteType> list;
                    if (IsMultiAddress == true)
                    {
                        // The cache key is set before the request, so a second call meanwhile
                        // returns early; a failed request clears it in the catch below.
                        LastStringSelectionServerLoaded = LastSeletectAddress.Street + LastSeletectAddress.HouseNumber + LastSeletectAddress.HouseNumberExtra + LastSeletectAddress.HouseNumberEnd + LastSeletectAddress.HouseNumberExtraEnd;
                        list = await WebServices.Instance.GetAllWasteTypesFromLocationAsync(LastSeletectAddress.Street,
                                                                                   LastSeletectAddress.HouseNumber,
                                                                                   LastSeletectAddress.HouseNumberExtra,
                                                                                   LastSeletectAddress.HouseNumberEnd,
                                                                                   LastSeletectAddress.HouseNumberExtraEnd,
                                                                                   ConnectionTester.Instance.tokenSource);
                    }
                    else
                    {
                        LastStringSelectionServerLoaded = App.DataService.Street + App.DataService.HouseNumber + App.DataService.HouseNumberExtra + App.DataService.HouseNumberEnd + App.DataService.HouseNumberExtraEnd;
                        list = await WebServices.Instance.GetAllWasteTypesFromLocationAsync(App.DataService.Street,
                                                                                   App.DataService.HouseNumber,
                                                                                   App.DataService.HouseNumberExtra,
                                                                                   App.DataService.HouseNumberEnd,
                                                                                   App.DataService.HouseNumberExtraEnd,
                                                                                   ConnectionTester.Instance.tokenSource);
                    }

                    foreach (var item in list)
                    {
                        // A server icon path becomes a URL on the configured endpoint. Without it,
                        // IDs 0–4 index the built-in icon table directly, and higher IDs share
                        // entry 5. For example, ID 3 uses entry 3 and ID 9 uses entry 5.
                        if (item.AppCalendarIconUrl != null)
                        {
                            item.Icon = ServerEndpoint + UrlRoot + "/img/" + item.AppCalendarIconUrl;
                        }
                        else
                        {
                            if (item.ID < 5)
                            {
                                item.Icon = PalettesAttribute.AppointmentTypeIcons[item.ID];
                            }
                            else
                            {
                                item.Icon = PalettesAttribute.AppointmentTypeIcons[5];
                            }


                        }
                        // For this AppId the server name "DSD" is shown under a different label.
                        // OnSave and SaveCorrectionTokenData map the label back before sending.
                        if (App.DataService.SettingsRepository.AppId == "OF")
                        {

                            if (item.Name == "DSD")
                            {
                                item.Name = "Sack/ Tonne gelb";
                            }
                        }

                        // Saved types are preselected only after the data-sharing consent has been
                        // stored as "x". The backing field is set directly, so the IsAccepted
                        // setter, which would close IsOpen and persist consent again, does not
                        // run.
                        if (App.DataService.AcceptedShareData == "x")
                        {
                            isAccepted = true;

                            // select saved options
                            if (wasSavedWsteType)
                            {
                                if (myWasteTypeList != null)
                                {
                                    foreach (var myWT in myWasteTypeList)
                                    {
                                        // Matched by display name, so the names saved locally must
                                        // be the display labels. OnSave restores them before it
                                        // saves.
                                        if (myWT == item.Name)
                                        {
                                            item.IsSelected = true;
                                        }
                                    }
                                }
                            }
                        }
                        // Cleared once an item is loaded, so the next invalid change after an
                        // address switch can cancel again.
                        ComboboxSelectionNewAddress = false;
                        this.Items.Add(item);
                    }

                    // Without stored or given consent, IsOpen is set and neither preselection nor
                    // the token sync happens.
                    if ((App.DataService.AcceptedShareData != "x") && (IsAccepted == false))
                    {
                        IsOpen = true;
                    }
                    else
                    {
                        // compare Tokens 
                        if ((App.DataService.NewTokenWasGeneratedInSession == true) && (App.DataService.MyToken != App.DataService.OldToken) && (FormAlreadyLoadedFirsTime == false) && Items.Count > 0 && App.DataService.OldToken.Length > 0)
                        {
                            UpdateDeviceTokenModel _myTokenData = new UpdateDeviceTokenModel();
                            _myTokenData.NewDeviceToken = App.DataService.MyToken;
                            _myTokenData.OldDeviceToken = App.DataService.OldToken;
                            bool TokenUpdate = await WebServices.Instance.UpdateDeviceTokenMultiAddressAsync(_myTokenData, ConnectionTester.Instance.tokenSource);
                            if (TokenUpdate == true)
                            {
                                // On success the old token is marked current, so the sync is not
                                // repeated.
                                App.DataService.OldToken = App.DataService.MyToken;
                                App.DataService.NewTokenWasGeneratedInSession = false;
                            }
                            else
                            {
                                // If the update fails, a single-address device with a GUID checks
                                // the server's record for that GUID through CompareTokens.
                                if (App.DataService.GUID.Length > 0)
                                {
                                    if (App.DataService.IsMultiAddress == false)
                                    {
                                        GenericDeviceToken OldTokenBaseOnGuid = await WebServices.Instance.GetGenericDeviceTokenFromUniqueIdAsync(App.DataService.GUID, ConnectionTester.Instance.tokenSource);
                                        CompareTokens(OldTokenBaseOnGuid);
                                    }

                                }
                            }

                        }
                    }
                }
                catch (Exception)
                {
                    // A failed load counts as not loaded, so the next display asks again.
                    LastStringSelectionServerLoaded = "";
                }
                finally
                {
                    this.IsBusy = false;
                    // Setting this here, even after a failure, is what enables trySave for later
                    // changes.
                    FormAlreadyLoadedFirsTime = true;
                    IsLoadingAddress = false;
                }
            }
            else
            {
                this.IsBusy = false;
                this.Items.Clear();
            }

        }
        /// <summary>
        /// When the server's record for this GUID still has notifications enabled under a different
        /// token, that record is deleted and a new one is registered with the current token. A null
        /// record or a matching token leaves the server unchanged.
        /// </summary>
        private async void CompareTokens(GenericDeviceToken oldTokenData)
        {
            if (oldTokenData != null)
            {
                if (oldTokenData.EnableNotification == true && oldTokenData.DeviceToken != App.DataService.MyToken)
                {
                    await WebServices.Instance.DeleteTokenByUniqueUserIdAsync(App.DataService.GUID, ConnectionTester.Instance.tokenSource);
                    SaveCorrectionTokenData();
                }

            }
        }
        public Command SelectedTimeOfDayCommand { get; }
        /// <summary>
        /// Marks the change as coming from the hour control before trySave, so an invalid form does
        /// not cancel the reminder.
        /// </summary>
        void OnSelectedTimeOfDay(object obj)
        {
            IsSelectingOneControl_DisableSaveCancelEffect = true;
            trySave();
        }
        public Command SelectedAddressCommand { get; }
        public bool IsOpen
        {
            get => isOpen;
            set => SetProperty(ref isOpen, value);
        }
        /// <summary>
        /// Accepting consent closes the dialog through IsOpen and persists "x" for
        /// AcceptedShareData. Setting false only stores the value.
        /// </summary>
        public bool IsAccepted
        {
            get => isAccepted;
            set
            {
                SetProperty(ref isAccepted, value);
                if (isAccepted == true)
                {
                    IsOpen = false;
                    SaveAcceptSchareData();
                }
            }
        }
        public bool IsSomeTypSelected()
        {

            return (
                Items.Where(i => i.IsSelected).Any());
        }
        public static bool checkEquality<T>(T[] first, T[] second) =>
              first.SequenceEqual(second);

        #region Daten
        public ObservableCollection<LocalAddressMvvm> MyAddresses { get; set; }
        bool IsComboboxAdressesAlreadyLoaded;
        /// <summary>
        /// One day ahead is the default, and it is also restored by OnCancel and by GetDayValue for
        /// unknown input.
        /// </summary>
        private int days = 1;
        private LocalAddressMvvm selectedAddressItem;
        public LocalAddressMvvm SelectedAddressItem
        {
            get { return selectedAddressItem; }
            set
            {
                selectedAddressItem = value;
                OnPropertyChanged("SelectedAddressItem");
            }
        }

        string text;
        public string Text
        {
            get { return text; }
            set
            {
                SetProperty(ref text, value);
            }
        }

        string description;
        public string Description
        {
            get { return description; }
            set
            {
                SetProperty(ref description, value);
            }
        }

        public int Days
        {
            get { return days; }
            set
            {
                SetProperty(ref days, value);

            }

        }

        string notificationTime;
        public string NotificationTime
        {
            get { return notificationTime; }
            set { SetProperty(ref notificationTime, value); }
        }
        public ObservableCollection<WasteType> Items { get; set; }
        public ObservableCollection<String> HoursOfDay { get; set; }
        public string SelectedHourItem { get; set; }

        bool ComboboxLoadedFirsTime;
        bool FormAlreadyLoadedFirsTime;
        bool CanShowMSGs;
        private string ServerEndpoint;
        private string UrlRoot;

        private readonly IMessageService _messageService;
        private ComboBoxEdit MyComboBoxHours;
        /// <summary>
        /// Guard flags read by OnSelectedAddress so that programmatic address changes are not
        /// treated as user choices.
        /// </summary>
        bool IsRreplacingDeletedAddress;
        bool IsLoadingAddress;

        bool isOpen;
        bool isAccepted;

        /// <summary>
        /// The address whose types are shown in multi-address mode. Its fields are copied in, never
        /// replaced by another instance.
        /// </summary>
        BaseAddress LastSeletectAddress;

        /// <summary>
        /// Saved selection shared between the loaders (IsWasteTypeSaved, LoadSettingPageFromSQL)
        /// and LoadWasteType's preselection loop. Null means nothing is saved.
        /// </summary>
        IEnumerable<string> myWasteTypeList;
        string myWasteHour;
        string myWasteDays;

        /// <summary>
        /// True from an address selection until LoadWasteType adds an item. While true, trySave
        /// does not cancel.
        /// </summary>
        bool ComboboxSelectionNewAddress;

        #endregion
        /// <summary>
        /// Maps "1" to "7" onto Days. Anything else, including "" and "10", gives 1.
        /// </summary>
        void GetDayValue(string DaysString)
        {
            switch (DaysString)
            {
                case "1":
                    Days = 1;
                    break;
                case "2":
                    Days = 2;
                    break;
                case "3":
                    Days = 3;
                    break;
                case "4":
                    Days = 4;
                    break;
                case "5":
                    Days = 5;
                    break;
                case "6":
                    Days = 6;
                    break;
                case "7":
                    Days = 7;
                    break;
                default:
                    Days = 1;
                    break;
            }
        }

        /// <summary>
        /// Stored names are ";"-terminated, so "Bio;Papier;" splits into "Bio", "Papier" and a
        /// trailing empty entry. Null or "" returns null, which the loaders read as nothing saved.
        /// </summary>
        IEnumerable<string> SplitDatabaseStingToMultipleDisplayNames(string databaseString)
        {
            if (!string.IsNullOrEmpty(databaseString))
            {
                return databaseString.Split(';');
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Stores the waste-type selection of a registration locally: in the address's SQLite row
        /// with several addresses, in SecureStorage with one. Then it optionally stores the GUID.
        /// Exceptions are swallowed, so a storage failure leaves the in-memory state only.
        /// </summary>
        async void SaveWasteTypeLocal(InsertDeviceTokenAppModel model, string XGUID, bool MussSaveGuidLocal)
        {
            try
            {                
                string _WasteTypeString = "";
                if (model.WasteTypeNames != null)
                {
                    foreach (string _type in model.WasteTypeNames)
                    {
                        // Each name is followed by ";". For example, "Bio" and "Papier" become
                        // "Bio;Papier;", which SplitDatabaseStingToMultipleDisplayNames reads
                        // back.
                        _WasteTypeString += (_type + ";");
                    }
                }
                if (App.DataService.IsMultiAddress)
                {
                    // Called even with an empty string, which is how OnCancel clears the SQLite
                    // row's selection.
                    SaveWasteTypeSQL(_WasteTypeString, model.NotificationTime, model.Days, XGUID);
                }
                
                // In single-address mode an empty selection writes nothing, so the previous keys
                // stay in SecureStorage.
                if (_WasteTypeString.Length > 0 & App.DataService.IsMultiAddress == false)
                {

                    await SecureStorage.SetAsync("WasteType", _WasteTypeString);
                    // An hour of 0 means no time was set, and the hour and days keys are then
                    // emptied.
                    if (model.NotificationTime > 0)
                    {
                        await SecureStorage.SetAsync("WasteHour", model.NotificationTime.ToString());
                        await SecureStorage.SetAsync("WasteDays", model.Days.ToString());
                    }
                    else
                    {
                        await SecureStorage.SetAsync("WasteHour", "");
                        await SecureStorage.SetAsync("WasteDays", "");

                    }


                }
                if (MussSaveGuidLocal)
                {
                    SaveGUIDLocal(XGUID);
                }


            }
            catch (Exception)
            {


            }
        }
        /// <summary>
        /// Registers the current selection for the shown address and device token on the server. On
        /// success it stores the result locally and marks the token as synced.
        /// </summary>
        async void OnSave()
        {
            InsertDeviceTokenAppModel model = new InsertDeviceTokenAppModel();
            //Set Settings

            model.AppId = App.DataService.SettingsRepository.AppId;
            LocalAddressMvvm address = ShownAddress;
            model.StreetName = address.Street;
            // The house number is assembled from its trimmed parts. "12", "a", "14" and "b" give
            // "12a-14b", and with no end part it is "12a". All four fields must be non-null.
            if (address.HouseNumberEnd.Length > 0)
            {
                model.HouseNumber = address.HouseNumber.Trim() + address.HouseNumberExtra.Trim() + "-" + address.HouseNumberEnd.Trim() + address.HouseNumberExtraEnd.Trim();
            }
            else
            {
                model.HouseNumber = address.HouseNumber.Trim() + address.HouseNumberExtra.Trim();
            }
            model.DeviceToken = App.DataService.MyToken;

            if (Device.RuntimePlatform == Device.iOS) { model.Os = "iOS"; } else if (Device.RuntimePlatform == Device.Android) { model.Os = "Android"; } else { model.Os = "Windows"; }

            model.Days = Days;
            // Takes the first two characters of the hour entry, so "07:00" becomes 7.
            model.NotificationTime = Convert.ToInt32(SelectedHourItem.Substring(0, 2));
            string[] WasteTypes = Items.Where(i => i.IsSelected).Select(x => x.Name)
                    .ToArray();
            if (App.DataService.SettingsRepository.AppId == "OF")
            {
                model.WasteTypeNames = WasteTypes.Select(x => x.Replace("Sack/ Tonne gelb", "DSD"))
                        .ToArray();
            }
            else
            {
                model.WasteTypeNames = WasteTypes;
            }

            // Without a device token nothing is sent; a message asks for the app to be
            // reinstalled.
            if (App.DataService.MyToken.Length == 0)
            {
                await _messageService.ShowAsync("Problem aufgetaucht bei der Identifikation des Gerätes. Bitte installieren Sie die App neu und öffnen Sie danach die App bei bestehender Internetverbindung um die Identifikation zu ermöglichen.");
                return;
            }
            Guid? xguid = await WebServices.Instance.InsertDeviceTokenFromAppMultiAddressesAsync(model, ConnectionTester.Instance.tokenSource);
            if (xguid != null)
            {
                string GuidNumber = App.DataService.GUID;

                if (App.DataService.SettingsRepository.AppId == "OF")
                {
                    // Restores the display labels, so the locally saved names match Items' names
                    // for the next preselection.
                    model.WasteTypeNames = WasteTypes;
                }

                SaveWasteTypeLocal(model, xguid.ToString(), true);

                App.DataService.OldToken = App.DataService.MyToken;
                App.DataService.NewTokenWasGeneratedInSession = false;
                // The GUID is read before the save, so the confirmation appears only on the first
                // registration.
                if (GuidNumber.Length <= 0)
                {
                    if (CanShowMSGs)
                    {
                        await _messageService.ShowAsync("Die Benachrichtigung wurde erfolgreich erfasst... Innerhalb der nächsten 24 Stunden wird der Benachrichtigung-Service eingerichtet und betriebsbereit sein.");
                    }
                }
            }
            else
            {
                await _messageService.ShowAsync("Die Benachrichtigung wurde NICHT korrekt erfasst, bitte versuchen Sie es später erneut.");
            }
        }

        /// <summary>
        /// Re-registers the global address with the current token after CompareTokens has deleted
        /// the old record. Unlike OnSave, it sends the raw HouseNumber without extras or range and
        /// uses the single-address insert call. Locally it stores only the returned GUID.
        /// </summary>
        async void SaveCorrectionTokenData()
        {
            InsertDeviceTokenAppModel model = new InsertDeviceTokenAppModel();
            //Set Settings

            model.AppId = App.DataService.SettingsRepository.AppId;
            model.StreetName = App.DataService.Street;
            model.HouseNumber = App.DataService.HouseNumber;
            model.DeviceToken = App.DataService.MyToken;

            if (Device.RuntimePlatform == Device.iOS) { model.Os = "iOS"; } else if (Device.RuntimePlatform == Device.Android) { model.Os = "Android"; } else { model.Os = "Windows"; }

            model.Days = Days;
            model.NotificationTime = Convert.ToInt32(SelectedHourItem.Substring(0, 2));
            string[] WasteTypes = Items.Where(i => i.IsSelected).Select(x => x.Name)
                    .ToArray();
            if (App.DataService.SettingsRepository.AppId == "OF")
            {
                model.WasteTypeNames = WasteTypes.Select(x => x.Replace("Sack/ Tonne gelb", "DSD"))
                        .ToArray();
            }
            else
            {
                model.WasteTypeNames = WasteTypes;
            }


            Guid? xguid = await WebServices.Instance.InsertDeviceTokenFromAppAsync(model, ConnectionTester.Instance.tokenSource);
            if (xguid != null)
            {
                App.DataService.OldToken = App.DataService.MyToken;
                App.DataService.NewTokenWasGeneratedInSession = false;
                SaveGUIDLocal(xguid.ToString());
            }
        }
        /// <summary>
        /// The in-memory GUID is set before persisting, so it stays in use for this session even if
        /// SecureStorage fails.
        /// </summary>
        async void SaveGUIDLocal(string xGuid)
        {
            try
            {
                App.DataService.GUID = xGuid;
                await SecureStorage.SetAsync("Guid", xGuid);
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Same pattern for consent: memory first, then SecureStorage, with failures ignored.
        /// </summary>
        async void SaveAcceptSchareData()
        {
            try
            {
                App.DataService.AcceptedShareData = "x";
                await SecureStorage.SetAsync("AcceptedShareData", "x");
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Snapshot of the SQLite row taken by SaveWasteTypeSQL, which ReplaceBacklastSQLAddress
        /// writes back when a server delete fails.
        /// </summary>
        private LocalAddress LastSavedSQLAdress;

        /// <summary>
        /// Cancels the reminder for the shown address. Nothing happens before consent has been
        /// given.
        /// </summary>
        async void OnCancel()
        {
            if (IsAccepted == false)
            {
                return;
            }

            string GuidNumber = App.DataService.GUID;
            // DELETE TOKEN FROM DATABASE
            if (IsMultiAddress == true)
            {
                if (SelectedAddressItem == null)
                {
                    return;
                }

                // The model carries no waste types and a zero time. SaveWasteTypeLocal therefore
                // writes an empty selection and clears the hour and days in the SQLite row, and
                // the row's previous state is kept as a snapshot.
                InsertDeviceTokenAppModel model = new InsertDeviceTokenAppModel();
                model.AppId = App.DataService.SettingsRepository.AppId;
                //write to  model.StreetName fruom selecteAddressItems
                model.StreetName = SelectedAddressItem.Street;
                if (SelectedAddressItem.HouseNumberEnd.Length > 0)
                {
                    model.HouseNumber = SelectedAddressItem.HouseNumber.Trim() + SelectedAddressItem.HouseNumberExtra.Trim() + "-" + SelectedAddressItem.HouseNumberEnd.Trim() + SelectedAddressItem.HouseNumberExtraEnd.Trim();
                }
                else
                {
                    model.HouseNumber = SelectedAddressItem.HouseNumber.Trim() + SelectedAddressItem.HouseNumberExtra.Trim();
                }
                model.DeviceToken = App.DataService.MyToken;
                // reset sql data
                SaveWasteTypeLocal(model, GuidNumber, false);

                // If the server keeps the registration, the local row is restored from the
                // snapshot, so local and server state still agree.
                bool Deleted = await WebServices.Instance.DeleteTokenLocationsByTokenAndAddressMultiAddressAsync(model, ConnectionTester.Instance.tokenSource);
                if (!Deleted)
                {
                    ReplaceBacklastSQLAddress();
                }
            }
            else
            {
                // Single address: the whole registration for this GUID is deleted.
                await WebServices.Instance.DeleteTokenByUniqueUserIdAsync(GuidNumber, ConnectionTester.Instance.tokenSource);
            }

            // The checkboxes and Days are reset in both modes, but only single-address mode clears
            // the app's notification info and shows the confirmation.
            foreach (WasteType item in Items)
            {
                item.IsSelected = false;
            }

            Days = 1;

            if (IsMultiAddress == false)
            {
                App.DataService.SetNotificationsOrNUllInfosInApp(null);
                await _messageService.ShowAsync("Die Benachrichtigung wurde erfolgreich deaktiviert.");
            }
        }
        /// <summary>
        /// Loads the SQLite row on first use and keeps a copy of it, as it was before this change,
        /// in LastSavedSQLAdress for ReplaceBacklastSQLAddress. An existing GUID is never
        /// overwritten. Only an empty one is filled.
        /// </summary>
        async void SaveWasteTypeSQL(string MyWasteTypeForSave, int NotificationTime, int NotificationDaysBefore, string XGUID)
        {
            // Without a selected address there is no row to update.
            if (SelectedAddressItem == null)
            {
                return;
            }
            // Try to read Addressen Line from SQL table
            if (SelectedAddressItem.MySQLAdressLoaded == null)
            {
                var dataSQLCurrent = await AddressService.Instance;
                var Data = await dataSQLCurrent.GetOneAdressAsync(SelectedAddressItem);
                SelectedAddressItem.MySQLAdressLoaded = Data;

            }
            // A copy, so that the row as it was before this change can be written back.
            LastSavedSQLAdress = JsonConvert.DeserializeObject<LocalAddress>(JsonConvert.SerializeObject(SelectedAddressItem.MySQLAdressLoaded));

            try
            {
                if (MyWasteTypeForSave != null)
                {
                    SelectedAddressItem.MySQLAdressLoaded.WasteTypeSelected = MyWasteTypeForSave;
                    if (SelectedAddressItem.MySQLAdressLoaded.Guid == null)
                    {
                        SelectedAddressItem.MySQLAdressLoaded.Guid = "";
                    }
                    if (SelectedAddressItem.MySQLAdressLoaded.Guid == "")
                    {
                        SelectedAddressItem.MySQLAdressLoaded.Guid = XGUID;
                    }

                    if (NotificationTime > 0)
                    {
                        SelectedAddressItem.MySQLAdressLoaded.WasteHour = NotificationTime.ToString();
                        SelectedAddressItem.MySQLAdressLoaded.WasteDays = NotificationDaysBefore.ToString();
                    }
                    else
                    {
                        SelectedAddressItem.MySQLAdressLoaded.WasteHour = "";
                        SelectedAddressItem.MySQLAdressLoaded.WasteDays = "";

                    }
                    //save in SQL
                    var dataSQLCurrent = await AddressService.Instance;
                    await dataSQLCurrent.UpdateAddress(SelectedAddressItem.MySQLAdressLoaded);
                    // Flags the address page so that it reloads and shows the changed row.
                    App.DataService.NeedReloadAddressPage = true;
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Writes the snapshot back. Without a snapshot, or if the update throws, nothing changes.
        /// </summary>
        async void ReplaceBacklastSQLAddress()
        {
            if (LastSavedSQLAdress == null)
            {
                return;
            }
            try
            {
                //save in SQL
                var dataSQLCurrent = await AddressService.Instance;
                await dataSQLCurrent.UpdateAddress(LastSavedSQLAdress);
                App.DataService.NeedReloadAddressPage = true;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Reads the single-address selection from SecureStorage into the shared fields. It also
        /// moves the hour combobox and Days. The result is true only when a non-empty waste-type
        /// string is stored.
        /// </summary>
        async Task<bool> IsWasteTypeSaved()
        {
            try
            {

                var myWasteType = await SecureStorage.GetAsync("WasteType");
                myWasteHour = await SecureStorage.GetAsync("WasteHour");
                myWasteDays = await SecureStorage.GetAsync("WasteDays");

                myWasteTypeList = SplitDatabaseStingToMultipleDisplayNames(myWasteType);

                if (myWasteHour != null && myWasteHour != "")
                {
                    // Stored hours have no leading zero. "7" becomes "7:00", which has length 4
                    // and is padded to "07:00", while "18" becomes "18:00". An hour outside the
                    // list, such as "4", keeps the current selection.
                    string hourText = myWasteHour + ":00";
                    if (hourText.Length == 4)
                    {
                        hourText = "0" + hourText;
                    }
                    string hourItem = HoursOfDay.Where(h => h == hourText).FirstOrDefault();
                    if (hourItem != null)
                    {
                        SelectedHourItem = hourItem;
                        if (MyComboBoxHours != null)
                        {
                            // The control is set directly because SelectedHourItem is a plain
                            // property and does not raise a change notification.
                            MyComboBoxHours.SelectedItem = hourItem;
                        }

                    }
                }
                if (myWasteDays == null)
                {
                    myWasteDays = "";
                }
                GetDayValue(myWasteDays);
                if (myWasteTypeList != null)
                {
                    return true;
                }
                else
                {
                    return false;
                };
            }
            catch (Exception)
            {
                return false;
            }


        }

        /// <summary>
        /// The SQLite counterpart of IsWasteTypeSaved. It makes sure an address is selected, reads
        /// its row, fills the shared fields and sets the in-memory GUID from the row.
        /// </summary>
        async Task<bool> LoadSettingPageFromSQL()
        {
            if (SelectedAddressItem == null)
            {
                foreach (LocalAddressMvvm item in MyAddresses)
                {
                    if (item.Street == App.DataService.Street &&
                        item.HouseNumber == App.DataService.HouseNumber &&
                        item.HouseNumberExtra == App.DataService.HouseNumberExtra &&
                        item.HouseNumberEnd == App.DataService.HouseNumberEnd &&
                        item.HouseNumberExtraEnd == App.DataService.HouseNumberExtraEnd)
                    {
                        SelectedAddressItem = item;
                        break;
                    }
                }

                // If the global address is not in the list, a detached entry with Id 0 is used for
                // the lookup. It is not added to MyAddresses.
                if (SelectedAddressItem == null)
                {
                    LocalAddress _myLocalAddress = new LocalAddress()
                    {
                        Id = 0,
                        Street = App.DataService.Street,
                        HouseNumber  = App.DataService.HouseNumber,
                        HouseNumberExtra = App.DataService.HouseNumberExtra,
                        HouseNumberEnd  = App.DataService.HouseNumberEnd ,
                        HouseNumberExtraEnd  = App.DataService.HouseNumberExtraEnd
                    };
                    SelectedAddressItem = new LocalAddressMvvm(_myLocalAddress);
                }
            }

            try
            {
                var dataSQLCurrent = await AddressService.Instance;
                LocalAddress loadedAddress = await dataSQLCurrent.GetOneAdressAsync(SelectedAddressItem);
                if (loadedAddress != null)
                {

                    var myWasteType = loadedAddress.WasteTypeSelected;
                    myWasteHour = loadedAddress.WasteHour;
                    myWasteDays = loadedAddress.WasteDays;

                    // Taken from the row as stored, so an address without a registration replaces
                    // any previous GUID.
                    App.DataService.GUID = loadedAddress.Guid;

                    myWasteTypeList = SplitDatabaseStingToMultipleDisplayNames(myWasteType);

                    if (myWasteHour != null && myWasteHour != "")
                    {
                        string hourText = myWasteHour + ":00";
                        if (hourText.Length == 4)
                        {
                            hourText = "0" + hourText;
                        }
                        string hourItem = HoursOfDay.Where(h => h == hourText).FirstOrDefault();
                        if (hourItem != null)
                        {
                            SelectedHourItem = hourItem;
                            if (MyComboBoxHours != null)
                            {
                                MyComboBoxHours.SelectedItem = hourItem;
                            }

                        }
                    }
                    if (myWasteDays == null)
                    {
                        myWasteDays = "";
                    }
                    GetDayValue(myWasteDays);
                    if (myWasteTypeList != null)
                    {
                        // The row is cached on the address only when it holds a selection.
                        // Otherwise SaveWasteTypeSQL loads it again on first use.
                        SelectedAddressItem.MySQLAdressLoaded = loadedAddress;
                        return true;
                    }
                    return false;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception)
            {
                return false;

            }

        }

        /// <summary>
        /// Handles the address combobox. A real user choice persists the address as the default and
        /// reloads its types. Changes made while the list is first filled, during a fallback or
        /// while loading are ignored.
        /// </summary>
        void OnSelectedAddress(object obj)
        {
            if (SelectedAddressItem == null)
            {
                return;
            }

            // Set for every selection, including programmatic ones, so trySave does not cancel
            // while the new address's types are loading.
            ComboboxSelectionNewAddress = true;
            App.DataService.NeedReloadStartPage = true;

            // fall 1 bewusste Selection kommt vom user
            if (IsComboboxAdressesAlreadyLoaded == true)
            {
                if (IsRreplacingDeletedAddress == false & IsLoadingAddress == false)
                {
                    if (SelectedAddressItem.Street == LastSeletectAddress.Street &&
                    SelectedAddressItem.HouseNumber == LastSeletectAddress.HouseNumber &&
                    SelectedAddressItem.HouseNumberExtra == LastSeletectAddress.HouseNumberExtra &&
                    SelectedAddressItem.HouseNumberEnd == LastSeletectAddress.HouseNumberEnd &&
                    SelectedAddressItem.HouseNumberExtraEnd == LastSeletectAddress.HouseNumberExtraEnd)
                    {
                        // Re-choosing the remembered address is applied only when the entry is not
                        // the one named AllStringName.
                        if (SelectedAddressItem.Name != App.DataService.AllStringName)
                        {
                            SelectOneAdresse(SelectedAddressItem.Id);
                        }
                    }
                    else
                    {
                        SelectOneAdresse(SelectedAddressItem.Id);
                    }
                }

            }
            IsRreplacingDeletedAddress = false;
        }
        /// <summary>
        /// Persists the chosen entry as the stored option and as the global and default address,
        /// then makes it the remembered address. LoadWasteType then sees a new cache key and
        /// fetches its types.
        /// </summary>
        private void SelectOneAdresse(int ComboItemSQLId)
        {
            App.DataService.SetLastOptionNotification(ComboItemSQLId);
            App.DataService.WriteNewDefaultGlobal(SelectedAddressItem);
            App.DataService.WriteNewDefaultAddress(SelectedAddressItem, false, true);
            LastSeletectAddress.Street = SelectedAddressItem.Street;
            LastSeletectAddress.HouseNumber = SelectedAddressItem.HouseNumber;
            LastSeletectAddress.HouseNumberExtra = SelectedAddressItem.HouseNumberExtra;
            LastSeletectAddress.HouseNumberEnd = SelectedAddressItem.HouseNumberEnd;
            LastSeletectAddress.HouseNumberExtraEnd = SelectedAddressItem.HouseNumberExtraEnd;
            LoadWasteType();
        }
    }
}
