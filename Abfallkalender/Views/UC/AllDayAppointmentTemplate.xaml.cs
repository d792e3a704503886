/*
 * A Label subclass that loads its XAML-declared content when built; Preserve keeps all members
 * from linker removal.
 */
using Syncfusion.SfSchedule.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace Abfallkalender.Views.UC
{
    [Preserve(AllMembers = true)]
    public partial class AllDayAppointmentTemplate : Label
    {
        public AllDayAppointmentTemplate()
        {
            InitializeComponent();
        }
    }
}
