using Syncfusion.SfSchedule.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Abfallkalender.Views;
using Abfallkalender.Views.UC;

namespace Abfallkalender.HelperClass
{
	/// <summary>
	/// Provides the custom appointment template to display appointments.
	/// </summary>
	[Preserve(AllMembers = true)]
	public class AppointmentDataTemplateSelector : DataTemplateSelector
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="AppointmentDataTemplateSelector"/> class.
		/// </summary>
		public AppointmentDataTemplateSelector()
		{
			this.DayAppointmentTemplate = new DataTemplate(typeof(DayAppointmentTemplate));
			this.AllDayAppointmentTemplate = new DataTemplate(typeof(AllDayAppointmentTemplate));
		}

		/// <summary>
		/// Gets or sets the data template to display appointments when appointment is not an all-day appointment.
		/// </summary>
		public DataTemplate DayAppointmentTemplate { get; set; }

		/// <summary>
		/// Gets or sets the data template to display appointments when appointment is an all-day appointment.
		/// </summary>
		public DataTemplate AllDayAppointmentTemplate { get; set; }

		/// <summary>
		/// Selects the template to display the scheduled appointments based on container.
		/// </summary>
		/// <param name="item">The appointment data that are bound to container.</param>
		/// <param name="container">Can be <see cref="SfSchedule"/>. </param>
		/// <returns></returns>
		protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
		{
			// Null in any branch means the schedule draws the appointment itself.
			var scheduler = container as SfSchedule;

			if (scheduler == null)
			{
				return null;
			}

			// Month view never uses a custom template.
			if (scheduler.ScheduleView == ScheduleView.MonthView)
			{
				return null;
			}

			if (scheduler.ScheduleView == ScheduleView.DayView)
			{
                // On UWP and WPF every day-view appointment gets the timed template, all-day or
                // not, and the item is not cast.
                if (Device.RuntimePlatform == "UWP" || Device.RuntimePlatform == "WPF")
                {
                    return this.DayAppointmentTemplate;
                }
                else
                {
                    // Elsewhere the item must be a ScheduleAppointment, or this cast yields null
                    // and the property access throws.
                    if ((item as ScheduleAppointment).IsAllDay)
                    {
                        return this.AllDayAppointmentTemplate;
                    }

                    return this.DayAppointmentTemplate;
                }
			}

			// Any view other than month or day also falls back to the default rendering.
			return null;
		}
	}
}
