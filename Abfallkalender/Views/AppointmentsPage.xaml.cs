/*
 * Code-behind of the appointments list page: it binds an AppointmentsViewModel, marks it as not
 * the calendar view, and lets it load each time the page appears.
 */
using Abfallkalender.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Abfallkalender.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AppointmentsPage : ContentPage
    {
        private AppointmentsViewModel _viewModel;

        public AppointmentsPage()
        {
            InitializeComponent();
            BindingContext = _viewModel = new AppointmentsViewModel();
            _viewModel.IsCalenderPage = false;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _viewModel.OnAppearing();
        }
    }
}
