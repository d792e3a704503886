/*
 * Holds a name and a link as bindable properties; each setter raises a change notification with
 * its property name, even when the value is unchanged.
 */
using Abfallkalender.ViewModels;
using System.Runtime.CompilerServices;

namespace Abfallkalender.Models
{
    public class WasteAbcDisposalViewModel : BaseViewModel
    {
        private string name;
        private string link;

        public string Name
        {
            get => name;
            set
            {
                name = value;
                OnPropertyChanged("Name");
            }
        }
        public string Link
        {
            get => link;
            set
            {
                link = value;
                OnPropertyChanged("Link");
            }
        }
    }
}
