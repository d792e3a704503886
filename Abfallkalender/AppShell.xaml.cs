/*
 * Registers three pages under their class names so Shell navigation can reach them by route, and
 * opens an external web page in the system browser when a menu item is clicked.
 */
using Abfallkalender.Services;
using Abfallkalender.Views;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Abfallkalender
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AppShell : Xamarin.Forms.Shell
    {

        public AppShell()
        {
            InitializeComponent();
            // nameof keeps each route string identical to its page class name, so navigation by
            // that name resolves.
            Routing.RegisterRoute(nameof(ABCItemDetailPage), typeof(ABCItemDetailPage));
            Routing.RegisterRoute(nameof(Views.AddressPage), typeof(Views.AddressPage));
            Routing.RegisterRoute(nameof(MultiAddressPage), typeof(MultiAddressPage));
        }


        async void OnMenuItemClicked(object sender, EventArgs e)
        {
            // Failures are caught here because an exception from an async void handler would not
            // return to any caller.
            try
            {
                await Browser.OpenAsync("https://www.stadtwerke.example/stadtservice/Entsorgung/index.php", BrowserLaunchMode.SystemPreferred);
            }
            catch (Exception)
            {
                // An unexpected error occured. No browser may be installed on the device.
            }
        }
    }
}
