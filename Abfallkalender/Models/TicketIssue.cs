/*
 * Describes one selectable ticket issue: an id, a name and the IsNoPictureRequiered flag. Each of
 * these raises a change notification named after its property when set.
 */
using Abfallkalender.ViewModels;

namespace Abfallkalender.Models
{
    public class TicketIssue : BaseViewModel
    {
        private int id;
        private string name;
        private bool isNoPictureRequiered;

        public int ID
        {
            get
            {
                return id;
            }
            set
            {
                id = value;
                OnPropertyChanged("ID");
            }
        }
        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
                OnPropertyChanged("Name");
            }
        }
        public bool IsNoPictureRequiered
        {
            get
            {
                return isNoPictureRequiered;
            }
            set
            {
                isNoPictureRequiered = value;
                OnPropertyChanged("IsNoPictureRequiered");
            }
        }
    }
}
