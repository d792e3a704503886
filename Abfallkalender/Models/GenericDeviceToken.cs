/*
 * Carries one device's notification settings: an app id and OS, a token, a day count, an enable
 * flag, a location id, a registration flag, a Guid user id and a sequence of waste-type strings.
 */
using System;
using System.Collections.Generic;

namespace Abfallkalender.Models
{
    public class GenericDeviceToken
    {
		public string AppId { get; set; }
		public string Os { get; set; }
		public int Days { get; set; }
		public string DeviceToken { get; set; }
		public bool EnableNotification { get; set; }
		public int BmsLocationId { get; set; }
		public bool IsRegistered { get; set; }
		public Guid UniqueUserId { get; set; }
		public IEnumerable<string> DeviceTokenWasteTypes { get; set; }
	}
}
