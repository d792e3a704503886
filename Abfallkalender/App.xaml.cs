/*
 * Starts the application by registering control libraries and services, then blocks until the
 * saved device token and address are read from secure storage into the shared DataService, and
 * only then builds the shell. DataService is one lazily created static instance that every handler
 * here reads and writes. After start, a push token refresh stores the new token and, when an older
 * token exists, asks the web service to swap it. Sleep and resume raise the page reload flags, and
 * start and resume switch the Syncfusion theme to match the requested system theme.
 */
using Abfallkalender.Interfaces;
using Abfallkalender.Services;
using System;
using System.Linq;
using System.Threading.Tasks;
using Plugin.FirebasePushNotification;
using Syncfusion.Licensing;
using Xamarin.Essentials;
using Abfallkalender.Models;
using Xamarin.Forms;

namespace Abfallkalender
{
    public partial class App : Application
    {
        /// <summary>
        /// Created on the first read of DataService, so all code using App.DataService shares this
        /// one object.
        /// </summary>
        private static DataService _dataService;
        public static DataService DataService
        {
            get
            {
                if (_dataService == null)
                {
                    _dataService = new DataService();
                }
                return _dataService;
            }
        }

        public App()
        {
            SyncfusionLicenseProvider.RegisterLicense("YOUR-SYNCFUSION-LICENSE-KEY");
            DevExpress.XamarinForms.Editors.Initializer.Init();
            DevExpress.XamarinForms.CollectionView.Initializer.Init();
            DevExpress.XamarinForms.Navigation.Initializer.Init();
            InitializeComponent();
            DependencyService.Register<IMessageService, HelperClass.MessageService>();
            DependencyService.Register<MockDataStore>();
            // The constructor waits here so that DataService already holds the token and address
            // when AppShell is built on the next line.
            var waitTask = IsAddressSaved();
            waitTask.Wait();
            MainPage = new AppShell();
        }

        private async void Current_OnTokenRefresh(object source, FirebasePushNotificationTokenEventArgs e)
        {
            DataService.MyToken = e.Token;
            // The new token is saved and flagged as new at once. The flag is cleared only after
            // the server accepts the swap below.
            await SecureStorage.SetAsync("Token", DataService.MyToken);
            DataService.NewTokenWasGeneratedInSession = true;
            // The server is contacted only when an earlier token is known and differs from the new
            // one. For example, if OldToken is empty the block is skipped, nothing is sent and the
            // flag stays true.
            if (DataService.MyToken != DataService.OldToken && DataService.OldToken.Length > 0)
            {
                UpdateDeviceTokenModel tokenUpdate = new UpdateDeviceTokenModel();
                tokenUpdate.NewDeviceToken = DataService.MyToken;
                tokenUpdate.OldDeviceToken = DataService.OldToken;
                if (await WebServices.Instance.UpdateDeviceTokenMultiAddressAsync(tokenUpdate, ConnectionTester.Instance.tokenSource))
                {
                    // Making the new token the old one means a later refresh compares against the
                    // token the server now has.
                    DataService.OldToken = DataService.MyToken;
                    DataService.NewTokenWasGeneratedInSession = false;
                }
                else
                {
                    // A failed swap leaves OldToken unchanged, so the next refresh tries the same
                    // old-to-new swap again.
                    DataService.NewTokenWasGeneratedInSession = true;
                }
            }
        }

        private async Task<bool> IsAddressSaved()
        {
            try
            {
                var tokenstore = await SecureStorage.GetAsync("Token");
                if (tokenstore != null)
                {
                    // If MyToken is already set, the stored value is kept only as OldToken, so the
                    // two can be compared and swapped on refresh. Otherwise the stored token
                    // serves as both.
                    if (DataService.MyToken.Length > 0)
                    {
                        DataService.OldToken = tokenstore;
                    }
                    else
                    {
                        DataService.MyToken = tokenstore;
                        DataService.OldToken = tokenstore;
                    }
                }
                string myStreet = await SecureStorage.GetAsync("Street");
                string myHouseNumber = await SecureStorage.GetAsync("HouseNumber");
                string myHouseNumberExtra = await SecureStorage.GetAsync("HouseNumberExtra");
                string myHouseNumberEnd = await SecureStorage.GetAsync("HouseNumberEnd");
                string myHouseNumberExtraEnd = await SecureStorage.GetAsync("HouseNumberExtraEnd");
                string myGUID = await SecureStorage.GetAsync("Guid");
                string myAcceptedShareData = await SecureStorage.GetAsync("AcceptedShareData");
                // Street and house number alone decide whether an address counts as saved. The
                // extra and end parts may be null and are copied as they are.
                if ((myStreet != null) && (myHouseNumber != null))
                {
                    DataService.Street = myStreet;
                    DataService.HouseNumber = myHouseNumber;
                    DataService.HouseNumberExtra = myHouseNumberExtra;
                    DataService.HouseNumberEnd = myHouseNumberEnd;
                    DataService.HouseNumberExtraEnd = myHouseNumberExtraEnd;
                    DataService.GUID = myGUID;
                    DataService.AcceptedShareData = myAcceptedShareData;
                    // The stored option values are loaded only when an address exists.
                    DataService.GetIsMultiAddress();
                    DataService.GetLastOptionStart();
                    DataService.GetLastOptionAppointments();
                    DataService.GetLastOptionCalendar();
                    DataService.GetLastOptionNotification();
                    return true;
                }
                else
                {
                    // The address fields are reset to empty strings, but GUID and share consent
                    // are still taken from storage.
                    DataService.Street = "";
                    DataService.HouseNumber = "";
                    DataService.HouseNumberExtra = "";
                    DataService.HouseNumberEnd = "";
                    DataService.HouseNumberExtraEnd = "";
                    DataService.GUID = myGUID;
                    DataService.AcceptedShareData = myAcceptedShareData;
                    //currently, no address is saved!
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Any storage error counts as no saved address. Fields set before the failure keep
                // their values.
                return false;
            }
        }

        protected override void OnStart()
        {
            base.OnStart();

            // Token refreshes reach Current_OnTokenRefresh only from this point on.
            CrossFirebasePushNotification.Current.OnTokenRefresh += Current_OnTokenRefresh;
            UpdateTheme(null, null);
        }

        protected override void OnSleep()
        {
            // The same five reload flags are raised again in OnResume.
            DataService.NeedReloadNotificationPage = true;
            DataService.NeedReloadAppointmentsPage = true;
            DataService.NeedReloadCalenderPage = true;
            DataService.NeedReloadStartPage = true;
            DataService.NeedReloadAddressPage = true;
        }

        protected override void OnResume()
        {
            base.OnResume();
            DataService.NeedReloadNotificationPage = true;
            DataService.NeedReloadAppointmentsPage = true;
            DataService.NeedReloadCalenderPage = true;
            DataService.NeedReloadStartPage = true;
            DataService.NeedReloadAddressPage = true;
            UpdateTheme(null, null);
        }

        private void UpdateTheme(object sender, EventArgs e)
        {
            var mergedDictionaries = Current.Resources.MergedDictionaries;
            Syncfusion.XForms.Themes.DarkTheme currentDarkTheme = mergedDictionaries.OfType<Syncfusion.XForms.Themes.DarkTheme>().FirstOrDefault();
            Syncfusion.XForms.Themes.LightTheme currentLightTheme = mergedDictionaries.OfType<Syncfusion.XForms.Themes.LightTheme>().FirstOrDefault();
            // Only an explicit Light request picks the light theme. Dark and Unspecified both take
            // the dark branch.
            if (RequestedTheme == OSAppTheme.Light)
            {
                // The opposite theme's dictionary is removed before the matching one is added.
                mergedDictionaries.Remove(currentDarkTheme);
                mergedDictionaries.Add(new Syncfusion.XForms.Themes.LightTheme());
            }
            else
            {
                mergedDictionaries.Remove(currentLightTheme);
                mergedDictionaries.Add(new Syncfusion.XForms.Themes.DarkTheme());
            }
        }
    }
}
