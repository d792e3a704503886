/*
 * Binds an appointments view model flagged as the calendar page and refreshes it each time the
 * page appears. For one URL root, the displayed date is also moved back. When a day's inline view
 * loads, days without appointments get a fixed text label, and other days get the schedule's own
 * inline view.
 */
using Abfallkalender.ViewModels;
using Plugin.FirebasePushNotification;
using Syncfusion.DataSource.Extensions;
using Syncfusion.SfSchedule.XForms;
using System;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Abfallkalender.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CalenderPage : ContentPage
    {
        private AppointmentsViewModel _viewModel;

        public CalenderPage()
        {
            InitializeComponent();

            BindingContext = _viewModel = new AppointmentsViewModel();
            _viewModel.IsCalenderPage = true;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Runs on every appearance, not only the first.
            _viewModel.OnAppearing();

            if (App.DataService.SettingsRepository.UrlRoot == "AbfallkalenderKR")
            {
                // Moves the shown date 42 months before now, each time the page appears.
                schedule.MoveToDate = DateTime.Now.AddMonths(-42);
            }
        }

        private void schedule_OnMonthInlineLoadedEvent(object sender, MonthInlineLoadedEventArgs e)
        {
            try
            {
                // Missing event data leaves the current inline view unchanged.
                if (e?.appointments == null) return;

                if (e.appointments.AsQueryable().Count() > 0)
                {
                    // Null restores the schedule's default inline appointment list.
                    schedule.InlineView = null;
                }
                else
                {
                    Label myView = new Label();
                    myView.Text = "Heute keine Leerung";
                    myView.WidthRequest = 300;
                    myView.HeightRequest = 100;
                    schedule.InlineView = myView;
                }
            }
            catch (Exception ex)
            {
            }
        }
    }
}
