using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Abfallkalender.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ImprintPage : ContentPage
    {
        public ImprintPage()
        {
            // Builds the page from its compiled XAML; nothing else is set up in code.
            InitializeComponent();
        }
    }
}
