/*
 * Code-behind of the waste-ABC page: it binds a new ABCViewModel, lets it load each time the page
 * appears, and passes search-box text changes to its filter.
 */
using Abfallkalender.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Abfallkalender.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ABCPage : ContentPage
    {
        /// <summary>
        /// Kept so the handlers reach the same instance that serves as BindingContext.
        /// </summary>
        ABCViewModel _viewModel;

        public ABCPage()
        {
            InitializeComponent();
            BindingContext = _viewModel = new ABCViewModel();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _viewModel.OnAppearing();
        }

        private void SearchText_TextChanged(object sender, TextChangedEventArgs e)
        {
            _viewModel.FilterItems(sender, e);
        }
    }
}
