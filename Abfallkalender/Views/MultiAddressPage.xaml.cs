/*
 * Code-behind for a Xamarin.Forms page whose XAML layout is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Abfallkalender.ViewModels;

namespace Abfallkalender.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MultiAddressPage : ContentPage
    {
        public MultiAddressPage()
        {
            // Builds the XAML-declared controls, so it must run before any of them are accessed.
            InitializeComponent();
        }
    }
}
