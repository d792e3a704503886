using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Abfallkalender.ViewModels
{
    public class TemplateViewModel : BaseViewModel
    {
        string url = string.Empty;
        public string URL { get { return url; } set { SetProperty(ref url, value); } }
        private string ServerEndpoint;
        private string UrlRoot;

        private int TimeDelay; 
        private WebView MyWebControl;

        //TempleteViewmodel with no parameter is called when the app does not connect to the server
        public TemplateViewModel()
        {
            Title = "Info"; // => Fehler beim Laden
            ServerEndpoint = App.DataService.SettingsRepository.ServerEndPoint;
            UrlRoot = App.DataService.SettingsRepository.UrlRoot;
        }

        public TemplateViewModel(WebView MyWebView, string myTitel, string myURL, int MyTimeDelay)
        {
            Title = myTitel;
            URL = myURL;
            MyWebControl = MyWebView;
            // A delay of 0 means the default of 1000 ms before the web view is given its URL.
            if (MyTimeDelay == 0)
            {
                MyTimeDelay = 1000;
            }
            TimeDelay = MyTimeDelay;
            IsBusy = true;// Works only here 

            ServerEndpoint = App.DataService.SettingsRepository.ServerEndPoint;
            UrlRoot = App.DataService.SettingsRepository.UrlRoot;
        }
        /// <summary>
        /// Sets the web view source only after the delay; without a web view it only toggles
        /// IsBusy.
        /// </summary>
        public async void OnAppearing()
        {
            IsBusy = true; // Works Not Here !!! No import but maybe the webkit has own wward that conflict with ISBusy defined her.
            await Task.Delay(TimeDelay);
            if (MyWebControl != null)
            {
                MyWebControl.Source = URL;
            }
            IsBusy = false;
        }
    }
}
