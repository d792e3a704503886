/*
 * Carries a street and house number, the OS, a device token, a day count, a notification time and
 * an app id, together with an array of waste-type names.
 */
namespace Abfallkalender.Models
{
    public class InsertDeviceTokenAppModel
    {
		public string StreetName { get; set; }
		public string HouseNumber { get; set; }
		public string Os { get; set; }
		public string DeviceToken { get; set; }
		public int Days { get; set; }
		public int NotificationTime { get; set; }
		public string AppId { get; set; }
		public string[] WasteTypeNames { get; set; }
	}
}
