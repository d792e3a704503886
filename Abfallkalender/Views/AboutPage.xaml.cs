/*
 * Page whose layout comes from XAML compiled at build time; the code adds no behavior.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Abfallkalender.ViewModels;

namespace Abfallkalender.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AboutPage : ContentPage
    {
        public AboutPage()
        {
            // Builds the XAML-declared controls; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
