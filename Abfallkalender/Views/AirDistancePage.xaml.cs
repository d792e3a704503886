/*
 * Xamarin.Forms page whose layout comes from its XAML, compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Abfallkalender.Views
{
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class AirDistancePage : ContentPage
  {
    public AirDistancePage()
    {
       // Builds the XAML-declared controls, so it must run before anything uses them.
       InitializeComponent();
    }
  }
}
