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
        /// The returned task is neither awaited nor observed, so a failure to open the browser goes
        /// unreported and construction does not wait for it.
        /// </summary>
        public async void laodLink()
        {
            Launcher.OpenAsync("https://www.townhall.example/maengelmelder");
        }



        // Lifecycle Event Overrides



        protected override void OnAppearing()

        {

            base.OnAppearing();

        }

    }



}
