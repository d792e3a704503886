/*
 * Code-behind for a Button-based appointment template; InitializeComponent loads its XAML layout,
 * and Preserve keeps all members from linker removal.
 */
using Abfallkalender.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Syncfusion.SfSchedule.XForms;
using Abfallkalender.HelperClass;

namespace Abfallkalender.Views
{
	[Xamarin.Forms.Internals.Preserve(AllMembers = true)]
	public partial class DayAppointmentTemplate : Button
	{
		public DayAppointmentTemplate()
		{
			InitializeComponent();
		}
	}
}
