/*
 * Page code-behind that builds a TemplateViewModel around its web control, binds the page to it
 * and passes each appearance on to it.
 */
using Xamarin.Forms;
using Abfallkalender.HelperClass;
using Abfallkalender.Models;
using Abfallkalender.ViewModels;
using Newtonsoft.Json;

namespace Abfallkalender.Views
{
    public partial class PollutantCollection
    {
        private readonly TemplateViewModel _viewModel;

        public PollutantCollection()
        {
            InitializeComponent();

            // Created after InitializeComponent, which assigns MyWebControl from the XAML; before
            // that call it would still be null.
            _viewModel = new TemplateViewModel(MyWebControl, "Schadstoffmobil",
                "https://www.city.example/schadstoffmobil ", 1500);
            BindingContext = _viewModel;
        }

        #region setup

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _viewModel.OnAppearing();
        }

        #endregion
    }
}
