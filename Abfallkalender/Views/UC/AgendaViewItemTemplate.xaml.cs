/*
 * A Button subclass whose constructor loads its XAML-declared content; Preserve keeps all members
 * from being removed by the linker.
 */
using Abfallkalender.HelperClass;
using Syncfusion.SfSchedule.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace Abfallkalender.Views.UC
{
    [Preserve(AllMembers = true)]
    public partial class AgendaViewItemTemplate : Button
    {
        public AgendaViewItemTemplate()
        {
            InitializeComponent();
        }
    }


}
