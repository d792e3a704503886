// Stand-in for Xamarin.Essentials Location, Geolocation, Permissions and Connectivity on a machine without GPS or a permission dialog.
using System;
using System.Globalization;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum DistanceUnits { Kilometers }

    public class Location
    {
        public Location(double latitude, double longitude) { Latitude = latitude; Longitude = longitude; }

        public double Latitude { get; set; }
        public double Longitude { get; set; }

        /// <summary>Great-circle distance in kilometres (haversine, mean earth radius 6371 km).</summary>
        public static double CalculateDistance(Location locationStart, Location locationEnd, DistanceUnits units)
        {
            if (locationStart == null) throw new ArgumentNullException(nameof(locationStart));
            if (locationEnd == null) throw new ArgumentNullException(nameof(locationEnd));
            double rad = Math.PI / 180;
            double dLat = (locationEnd.Latitude - locationStart.Latitude) * rad;
            double dLon = (locationEnd.Longitude - locationStart.Longitude) * rad;
            double a = Math.Pow(Math.Sin(dLat / 2), 2)
                + Math.Cos(locationStart.Latitude * rad) * Math.Cos(locationEnd.Latitude * rad) * Math.Pow(Math.Sin(dLon / 2), 2);
            return 2 * 6371 * Math.Asin(Math.Min(1, Math.Sqrt(a)));
        }
    }

    public enum GeolocationAccuracy { Default }

    /// <summary>The position comes from the environment at once, so accuracy and timeout are not kept.</summary>
    public class GeolocationRequest
    {
        public GeolocationRequest(GeolocationAccuracy accuracy, TimeSpan timeout) { }
    }

    /// <summary>The position is taken from ABFALLKALENDER_LOCATION=lat,lon (invariant culture); unset means no fix (null).</summary>
    public static class Geolocation
    {
        public static Task<Location> GetLastKnownLocationAsync() => Task.FromResult(FromEnvironment());

        public static Task<Location> GetLocationAsync() => Task.FromResult(FromEnvironment());

        public static Task<Location> GetLocationAsync(GeolocationRequest request) => Task.FromResult(FromEnvironment());

        static Location FromEnvironment()
        {
            string value = Environment.GetEnvironmentVariable("ABFALLKALENDER_LOCATION");
            if (string.IsNullOrWhiteSpace(value)) return null;
            string[] parts = value.Split(',');
            if (parts.Length != 2
                || !double.TryParse(parts[0].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out double lat)
                || !double.TryParse(parts[1].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out double lon))
                throw new FormatException("ABFALLKALENDER_LOCATION must be lat,lon, for example 50.1,8.7");
            return new Location(lat, lon);
        }
    }

    public enum PermissionStatus { Unknown, Granted }

    /// <summary>Every permission counts as given.</summary>
    public static class Permissions
    {
        public abstract class BasePermission { }
        public class CalendarRead : BasePermission { }
        public class CalendarWrite : BasePermission { }
        public class LocationWhenInUse : BasePermission { }

        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new()
            => Task.FromResult(PermissionStatus.Granted);

        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new()
            => Task.FromResult(PermissionStatus.Granted);
    }

    public enum NetworkAccess { Unknown, Internet }

    /// <summary>The machine reaches the (stand-in) servers, so the network counts as Internet.</summary>
    public static class Connectivity
    {
        public static NetworkAccess NetworkAccess => NetworkAccess.Internet;
    }
}
