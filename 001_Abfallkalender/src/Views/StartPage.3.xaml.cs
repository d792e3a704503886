using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Abfallkalender.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StartPage : ContentPage
    {
    }
}
