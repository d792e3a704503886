/*
 * Code-behind for a Grid-based month cell template; InitializeComponent loads its XAML layout, and
 * Preserve keeps members from linker trimming.
 */
using Abfallkalender.Behaviors;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Abfallkalender.Views
{
    [Xamarin.Forms.Internals.Preserve(AllMembers = true)]
    public partial class MonthCellDatesTemplate : Grid
    {
        public MonthCellDatesTemplate()
        {
            InitializeComponent();
        }
    }
}
