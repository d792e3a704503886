// Stand-in for Xamarin.Essentials Browser, Launcher and Map: the uri is handed to the host, printed as `open: <uri>`.
using System;
using System.Globalization;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum BrowserLaunchMode { SystemPreferred }

    public static class Browser
    {
        public static Task OpenAsync(string uri) => OpenAsync(uri, BrowserLaunchMode.SystemPreferred);

        public static Task OpenAsync(string uri, BrowserLaunchMode launchMode) => Host.Open(uri);
    }

    public static class Launcher
    {
        public static Task OpenAsync(string uri) => Host.Open(uri);
    }

    public enum NavigationMode { Default }

    public class MapLaunchOptions
    {
        public string Name { get; set; }
        public NavigationMode NavigationMode { get; set; }
    }

    public static class Map
    {
        /// <summary>Opens a maps app at the point: geo:lat,lon?q=lat,lon(Name).</summary>
        public static Task OpenAsync(double latitude, double longitude, MapLaunchOptions options)
        {
            string point = latitude.ToString(CultureInfo.InvariantCulture) + "," + longitude.ToString(CultureInfo.InvariantCulture);
            string name = string.IsNullOrEmpty(options?.Name) ? "" : "(" + Uri.EscapeDataString(options.Name) + ")";
            return Host.Open("geo:" + point + "?q=" + point + name);
        }
    }

    static class Host
    {
        /// <summary>A uri that is not absolute cannot be handed on (throws UriFormatException, as a phone would refuse it).</summary>
        public static Task Open(string uri)
        {
            var parsed = new Uri(uri, UriKind.Absolute);
            Console.WriteLine("open: " + parsed.OriginalString);
            return Task.CompletedTask;
        }
    }
}
