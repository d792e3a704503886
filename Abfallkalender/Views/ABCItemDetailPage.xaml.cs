/*
 * Xamarin.Forms page whose compiled markup is bound to a newly created detail view model.
 */
using Abfallkalender.Models;
using Abfallkalender.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Abfallkalender.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ABCItemDetailPage : ContentPage
    {
        public ABCItemDetailPage()
        {
            InitializeComponent();
            // Each page instance creates its own view model, and bindings in the markup read from
            // it.
            BindingContext = new ABCItemDetailViewModel();
        }
    }
}
