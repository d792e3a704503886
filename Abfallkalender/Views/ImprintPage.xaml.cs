/*
 * Code-behind for a Xamarin.Forms page whose entire content comes from its XAML, compiled at build
 * time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Abfallkalender.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ImprintPage : ContentPage
    {
        public ImprintPage()
        {
            // Builds the elements declared in XAML; named elements stay null until this has run.
            InitializeComponent();
        }
    }
}
