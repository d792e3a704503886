/*
 * Pairs a string Key with an AppointmentA value, whose four properties are plain strings, Deadline
 * included. Neither auto-property raises change notifications, despite the view-model base class.
 */
using Abfallkalender.ViewModels;
using Xamarin.Forms;

namespace Abfallkalender.Models
{
    public class AppointmentNA : BaseViewModel
    {
        public string Key { get; set; }
        public AppointmentA Value
        {
            get; set;
        }

    }

    public class AppointmentA
    {
        public string wastetypename{ get; set; }
        public string Deadline { get; set; }
        public string binsizename { get; set; }
        public string zyktext { get; set; }

    }
}
