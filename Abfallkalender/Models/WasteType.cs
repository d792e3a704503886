/*
 * A waste type as bound in the app: Name, Icon and IsSelected are set through BaseViewModel's
 * SetProperty, while ID and AppCalendarIconUrl are plain auto-properties with no backing field.
 */
using Abfallkalender.ViewModels;

namespace Abfallkalender.Models
{
    /// <summary>
    /// A waste type served at an address; IsSelected is the user's reminder choice.
    /// </summary>
    public class WasteType : BaseViewModel
    {
        public int ID { get; set; }

        private string name;
        public string Name
        {
            get { return name; }
            set { SetProperty(ref name, value); }
        }

        public string AppCalendarIconUrl { get; set; }

        private string icon;
        public string Icon
        {
            get { return icon; }
            set { SetProperty(ref icon, value); }
        }

        private bool isSelected;
        public bool IsSelected
        {
            get { return isSelected; }
            set { SetProperty(ref isSelected, value); }
        }
    }
}
