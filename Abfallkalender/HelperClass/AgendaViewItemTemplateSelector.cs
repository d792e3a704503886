using Abfallkalender.Views;
using Abfallkalender.Views.UC;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Abfallkalender.HelperClass
{
    /// <summary>
    /// Provides the custom appointment template to display appointments in AgendaView.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class AgendaViewItemTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AgendaViewItemTemplateSelector"/> class.
        /// </summary>
        public AgendaViewItemTemplateSelector()
        {
            // Created once here, so every selection returns this same template instance.
            this.AgendaViewItemTemplate = new DataTemplate(typeof(AgendaViewItemTemplate));
        }

        /// <summary>
        /// Gets or sets the data template to display appointments when appointment is not an all-day appointment.
        /// </summary>
        public DataTemplate AgendaViewItemTemplate { get; set; }

        /// <summary>
        /// Selects the template to display the scheduled appointments based on container.
        /// </summary>
        /// <param name="item">The appointment data that are bound to container.</param>
        /// <param name="container">Can be <see cref="Syncfusion.SfSchedule.XForms.SfSchedule"/>. </param>
        /// <returns></returns>
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // Returning null outside an SfSchedule leaves the container's default item rendering
            // in place.
            if (!(container is Syncfusion.SfSchedule.XForms.SfSchedule))
            {
                return null;
            }

            // The item must be a ScheduleAppointment, or this cast yields null and throws. All-day
            // entries get null and keep the built-in look.
            if ((item as Syncfusion.SfSchedule.XForms.ScheduleAppointment).IsAllDay)
            {
                return null;
            }

            return this.AgendaViewItemTemplate;
        }
    }
}
