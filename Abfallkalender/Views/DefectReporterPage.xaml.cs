using Abfallkalender.ViewModels;

using Xamarin.Forms;


using System.Net.NetworkInformation;

using Device = Xamarin.Forms.Device;




using Xamarin.Forms.Xaml;



using System.Net.Http;




using Xamarin.Essentials;



namespace Abfallkalender.Views

{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class DefectReporterPage : ContentPage

    {

        /// <summary>
        /// Never assigned here; the XAML sets a DefectReporterViewModel as BindingContext, so
        /// bindings such as OpenWebCommand use that instance, not this field.
        /// </summary>
        private readonly TemplateViewModel _viewModel;



        public DefectReporterPage()

        {

            InitializeComponent();

            laodLink();
        }

        /// <summary>
        /// Opens the defect reporter in the browser; construction does not wait for it, and a failure
        /// to open it is shown in an alert.
        /// </summary>
        public async void laodLink()
        {
            try
            {
                await Launcher.OpenAsync("https://www.townhall.example/maengelmelder");
            }
            catch (System.Exception ex)
            {
                await DisplayAlert("Alert", ex.Message, "Ok");
            }
        }



        // Lifecycle Event Overrides



        protected override void OnAppearing()

        {

            base.OnAppearing();

        }

    }



}
