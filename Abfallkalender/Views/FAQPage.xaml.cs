/*
 * Builds a page around a web control and hands that control to a view model, which serves as the
 * binding context and is notified each time the page appears.
 */
using Abfallkalender.ViewModels;
using Abfallkalender.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Abfallkalender.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FAQPage : ContentPage
    {
        private readonly TemplateViewModel _viewModel;

        public FAQPage()
        {
            InitializeComponent();
            // This must follow InitializeComponent, because MyWebControl is only assigned when the
            // XAML is loaded.
            _viewModel = new TemplateViewModel(MyWebControl, "Kundenservice", "https://www.city.example/stadtservice-kundenservice", 2000);
            BindingContext = _viewModel;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _viewModel.OnAppearing();
        }
    }
}
