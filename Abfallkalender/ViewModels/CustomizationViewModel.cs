using Syncfusion.SfSchedule.XForms;

namespace Abfallkalender.ViewModels
{
    /// <summary>
    /// Holds the month cell that MonthCellDateBehavior colours; null while no cell is being drawn.
    /// </summary>
    public class CustomizationViewModel : BaseViewModel
    {
        public static MonthCellItem MonthCellItem { get; set; }
    }
}
