/*
 * Builds one TemplateViewModel around the page's XAML web control, binds it as the page's data
 * source, and passes each appearance of the page on to it.
 */
using Abfallkalender.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Abfallkalender.Views
{
    public partial class OpeningHoursPage : ContentPage
    {
        private readonly TemplateViewModel _viewModel;

        public OpeningHoursPage()
        {
            InitializeComponent();
            // MyWebControl is only set once InitializeComponent has run, so this must come after
            // it.
            _viewModel = new TemplateViewModel(MyWebControl, "Wertstoffhof", "https://www.city-services.example/wertstoffhof", 2000);
            BindingContext = _viewModel;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _viewModel.OnAppearing();
        }
    }
}
