/*
 * Backs the about page. It shows the app version from the settings repository and flags a test
 * build when that version string is longer than five characters. It offers commands to open a
 * fixed web page and to send a test push notification to the stored token. The constructor
 * subscribes to incoming Firebase notifications, which set IsOpen. It fetches a push token only
 * when none is stored yet.
 */
using System;
using System.Windows.Input;
using Abfallkalender.Services;
using Plugin.FirebasePushNotification;
using Plugin.FirebasePushNotification.Abstractions;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Abfallkalender.ViewModels
{
    public class AboutViewModel : BaseViewModel
    {
        private bool isOpen;
        private bool isTestVersion;

        public bool IsOpen
        {
            get => isOpen;
            set => SetProperty(ref isOpen, value);
        }

        public bool IsTestVersion
        {
            get => isTestVersion;
            set => SetProperty(ref isTestVersion, value);
        }

        /// <summary>
        /// Null is stored as an empty string, so the AppVersion.Length check in the constructor
        /// cannot throw.
        /// </summary>
        public string AppVersion { get => appVersion; set { if (value == null) { value = ""; } appVersion = value; OnPropertyChanged("AppVersion"); } }
        string appVersion = "";

        public AboutViewModel()
        {
            AppVersion = App.DataService.SettingsRepository.AppVersion;
            Title = "Über uns";
            OpenWebCommand = new Command(async () => await Browser.OpenAsync("https://www.city.example/stadtwerke/stadtservice/Entsorgung/index.php"));
            
            TestSendNotificationCommand = new Xamarin.Forms.Command(OnTestSendNotificationCommand);

            CrossFirebasePushNotification.Current.OnNotificationReceived += Current_OnNotificationReceived;

            if (AppVersion.Length > 5)
            {
                IsTestVersion = true;
            }
            else
            {
                IsTestVersion = false;
            }
            if (App.DataService.MyToken.Length == 0)
            {
                OnTokenRefresh();
            }
        }

        public ICommand OpenWebCommand { get; }

        private void Current_OnNotificationReceived(object source, FirebasePushNotificationDataEventArgs e)
        {
            try
            {
                IsOpen = true;
            }
            catch (Exception ex)
            {
                var str = ex.Message;
            }

        }

        public Command TestSendNotificationCommand { get; }
        private async void OnTestSendNotificationCommand(object obj)
        {
            // Sends the current token and app ID, along with the cancellation token source held by
            // ConnectionTester.Instance.
            await WebServices.Instance.TestSendNotificationAsync(App.DataService.MyToken, "Test", App.DataService.SettingsRepository.AppId, ConnectionTester.Instance.tokenSource);
        }
       
        /// <summary>
        /// Prefers the asynchronously fetched token and saves it to SecureStorage under "Token". If
        /// that token is empty, or the fetch throws, it falls back to the plugin's Token property,
        /// which is only kept in memory. In the exception path, an empty fallback leaves MyToken
        /// unchanged.
        /// </summary>
        private async void OnTokenRefresh()
        {
            try
            {
                var token = await CrossFirebasePushNotification.Current.GetTokenAsync();
                if (token == null) token = "";
                if (token.Length > 0)
                {
                    App.DataService.MyToken = token;
                    await SecureStorage.SetAsync("Token", App.DataService.MyToken);
                }
                else
                {
                    token = CrossFirebasePushNotification.Current.Token;
                    if (token == null)
                    { 
                        token = "";
                    }
                    App.DataService.MyToken = token;
                }
            }
            catch (Exception)
            {
                var token = CrossFirebasePushNotification.Current.Token;
                if (token == null) token = "";
                if (token.Length > 0)
                {
                    App.DataService.MyToken = token;
                }
            }
        }
    }
}
