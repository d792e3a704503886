/*
 * View model of the defect-report page: it sets the page title and gives a command that hands the
 * town's report form URL to the system launcher.
 */
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Abfallkalender.ViewModels
{
    public class DefectReporterViewModel : BaseViewModel
    {
        public DefectReporterViewModel()
        {
            Title = "Mängel melden";
            OpenWebCommand = new Command(async () => await Launcher.OpenAsync("https://www.townhall.example/maengelmelder"));
        }

        public ICommand OpenWebCommand { get; }
    }
}
