/*
 * Code-behind page that hands its web control, a title and an address to a view model, binds to
 * it, and forwards each appearance to it.
 */
using Abfallkalender.ViewModels;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Abfallkalender.Views
{
    [DesignTimeVisible(false)]
    public partial class InfoPage : ContentPage
    {
        private readonly TemplateViewModel _viewModel;

        public InfoPage()
        {
            InitializeComponent();

            // InitializeComponent must run first so that MyWebControl is set before it is handed
            // over.
            _viewModel = new TemplateViewModel(MyWebControl, "Infos zur Entsorgung", "https://www.brivotec.example/entsorgung", 2000);
            BindingContext = _viewModel;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _viewModel.OnAppearing();
        }
    }
}
