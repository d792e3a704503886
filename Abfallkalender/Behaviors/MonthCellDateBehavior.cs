using Abfallkalender.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Abfallkalender.Behaviors
{
    /// <summary>
    /// Class that changes color of leading and trailing days in month cell.
    /// It represents the attached behavior that updates the month cell leading or trailing day color.
    /// </summary>
    public class MonthCellDateBehavior : Behavior<Label>
    {
        /// <summary>
        /// Colours from the shared static MonthCellItem as it is when the label is attached; the
        /// colour is not updated afterwards.
        /// </summary>
        protected override void OnAttachedTo(Label bindable)
        {
            base.OnAttachedTo(bindable);

            // With no current cell, the label keeps its existing colour.
            if (CustomizationViewModel.MonthCellItem == null)
            {
                return;
            }

            if ((CustomizationViewModel.MonthCellItem.IsLeadingDay) || (CustomizationViewModel.MonthCellItem.IsTrailingDay))
            {
                bindable.TextColor = Color.Gray;
            }
            else
            {
                bindable.TextColor = Color.Black;
            }
        }
    }
}
