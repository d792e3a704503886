/*
 * Data for device token updates: one model bundles a token with user ID and notification settings,
 * the other pairs an old token with a new one.
 */
using System;

namespace Abfallkalender.Models
{
    public class UpdateDeviceTokenGenericModel
    {
        public string DeviceToken { get; set; }
        public Guid UniqueUserId { get; set; }
        public int Days { get; set; }
        public int NotificationTime { get; set; }
        public bool EnableNotification { get; set; }
        public string[] WasteTypeNames { get; set; }
    }
    public class UpdateDeviceTokenModel
    {
        public string OldDeviceToken { get; set; }
        public string NewDeviceToken { get; set; }
    }
}
