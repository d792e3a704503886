// Stand-in for Syncfusion.XForms.TextInputLayout: the app only imports the namespace (StartViewModel), so the one type has no members of its own.
using Xamarin.Forms;

namespace Syncfusion.XForms.TextInputLayout
{
    public class SfTextInputLayout : ContentView { }
}
