using Abfallkalender.Controllers;
using Abfallkalender.Models;
using DevExpress.XamarinForms.Editors;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Abfallkalender.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddressPage : ContentPage
    {

        public AddressPage()
        {
            InitializeComponent();
            // Runs after InitializeComponent so the XAML-generated selecteAddressList field
            // exists; the saved addresses are loaded once here.
            var ll_Adress = LocalAddressMvvmController.m_GetAll_As_Observable_Collection();

            selecteAddressList.ItemsSource = ll_Adress;

        }
    }
}
