// Stand-in for Syncfusion.ListView.XForms (Syncfusion.SfListView.XForms): the app only imports the namespace (StartViewModel), so the one type has no members of its own.
using Xamarin.Forms;

namespace Syncfusion.ListView.XForms
{
    public class SfListView : View { }
}
