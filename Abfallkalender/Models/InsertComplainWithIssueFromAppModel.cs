/*
 * Carries one complaint sent from the app: contact details, a comment, a latitude and longitude, a
 * picture held as a string, the device token and the chosen ticket issue id.
 */
namespace Abfallkalender.Models
{
    public class InsertComplainWithIssueFromAppModel
    {
		public string Os { get; set; }
		public string AppId { get; set; }
		public string FirstName { get; set; }
		public string LastName { get; set; }
		public string Email { get; set; }
		public string PhoneNumber { get; set; }
		public string Comment { get; set; }
		public double Latitude { get; set; }
		public double Longitude { get; set; }
		public string PictureBinary { get; set; }
		public string DeviceToken { get; set; }
		public int BmsCrmTicketIssueId { get; set; }
    }
}
