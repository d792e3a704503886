/*
 * Shows the bulky-waste web view by handing the XAML-built MyWebControl to a TemplateViewModel
 * that becomes the binding context, then forwarding each page appearance to that view model.
 */
using Abfallkalender.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Abfallkalender.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BulkyWasteWebPage : ContentPage
    {
        private readonly TemplateViewModel _viewModel;

        public BulkyWasteWebPage()
        {
            InitializeComponent();
            // Must run after InitializeComponent, which assigns MyWebControl from the XAML; any
            // earlier, the view model would receive null.
            _viewModel = new TemplateViewModel(MyWebControl, "Sperrmüll", "https://bulkywaste.example/", 2000);
            BindingContext = _viewModel;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _viewModel.OnAppearing();
        }
    }
}
