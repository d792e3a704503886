// Stands in for Xamarin.Forms.Platform.Android's Forms.Init and the platform services it installs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.OS;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static void Init(Android.App.Activity activity, Bundle bundle)
        {
            // Always Phone here, whereas Xamarin.Forms on Android picks Tablet when the smallest
            // screen width is 600 dp or more.
            Device.SetIdiom(TargetIdiom.Phone);
            Device.PlatformServices = new AndroidPlatformServices();
            DependencyService.Register<ISystemResourcesProvider, SystemResources>();
            DependencyService.Register<IDeserializer, PropertiesStore>();
        }

        sealed class AndroidPlatformServices : IPlatformServices
        {
            public string RuntimePlatform => Device.Android;
            /// <summary>The phone's light or dark mode: Dark when ABFALLKALENDER_THEME=Dark, read each time the app asks; else Light.</summary>
            public OSAppTheme RequestedTheme =>
                string.Equals(Environment.GetEnvironmentVariable("ABFALLKALENDER_THEME"), "Dark", StringComparison.OrdinalIgnoreCase) ? OSAppTheme.Dark : OSAppTheme.Light;
            public bool IsInvokeRequired => !Looper.IsMainThread;
            public void BeginInvokeOnMainThread(Action action) => Looper.Post(action);

            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                Timer timer = null;
                timer = new Timer(_ => Looper.Post(() =>
                {
                    if (callback()) timer.Change(interval, Timeout.InfiniteTimeSpan);
                    else timer.Dispose();
                }), null, interval, Timeout.InfiniteTimeSpan);
            }

            public Ticker CreateTicker() => new LooperTicker();
            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
            public string GetHash(string input) => GetMD5Hash(input);
            public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input)));
            public Color GetNamedColor(string name) => Color.Default;
            /// <summary>
            /// Only logs the URI, whereas Xamarin.Forms starts an Android activity to view it.
            /// </summary>
            public void OpenUriAction(Uri uri) => Console.WriteLine("open: " + uri);
            /// <summary>
            /// Always a zero size, whereas Xamarin.Forms measures the native view.
            /// </summary>
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(Size.Zero);
            public void QuitApplication() => throw new NotSupportedException("an Android app does not quit itself");
            /// <summary>
            /// Throws, whereas Xamarin.Forms downloads the stream.
            /// </summary>
            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException("no images are drawn");
            public IIsolatedStorageFile GetUserStoreForApplication() => new ImageCache();

            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
            {
                NamedSize.Micro => 10, NamedSize.Small => 14, NamedSize.Medium => 17, NamedSize.Large => 22,
                NamedSize.Body => 16, NamedSize.Caption => 12, NamedSize.Header => 14, NamedSize.Title => 24,
                NamedSize.Subtitle => 16, _ => 14,
            };
        }

        /// <summary>UriImageSource's image cache (made when a view gets an image URL): no image is fetched, so it stays empty.</summary>
        sealed class ImageCache : IIsolatedStorageFile
        {
            public Task CreateDirectoryAsync(string path) => Task.CompletedTask;
            public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(true);
            public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(false);
            public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => throw new NotSupportedException("no images are cached");
            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => throw new NotSupportedException("no images are cached");
            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => throw new NotSupportedException("no images are cached");
        }

        /// <summary>Animation frames, one every 16 ms on the UI thread while an animation runs.</summary>
        sealed class LooperTicker : Ticker
        {
            Timer _timer;
            protected override void EnableTimer() => _timer = new Timer(_ => Looper.Post(() => SendSignals(16)), null, 16, 16);
            protected override void DisableTimer() { _timer?.Dispose(); _timer = null; }
        }

        /// <summary>The device styles (Device.Styles) that Application merges into its resources.</summary>
        sealed class SystemResources : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources()
            {
                var resources = new ResourceDictionary();
                foreach (var key in new[] { Device.Styles.TitleStyleKey, Device.Styles.SubtitleStyleKey, Device.Styles.BodyStyleKey,
                    Device.Styles.CaptionStyleKey, Device.Styles.ListItemTextStyleKey, Device.Styles.ListItemDetailTextStyleKey })
                    resources[key] = new Style(typeof(Label));
                return resources;
            }
        }

        /// <summary>Application.Properties, kept in memory for the run.</summary>
        sealed class PropertiesStore : IDeserializer
        {
            /// <summary>
            /// Kept only in memory, so the values are lost when the process ends; Xamarin.Forms
            /// writes them to a file in the app's isolated storage.
            /// </summary>
            static IDictionary<string, object> _saved = new Dictionary<string, object>();
            public Task<IDictionary<string, object>> DeserializePropertiesAsync() => Task.FromResult<IDictionary<string, object>>(new Dictionary<string, object>(_saved));
            public Task SerializePropertiesAsync(IDictionary<string, object> properties)
            {
                _saved = new Dictionary<string, object>(properties);
                return Task.CompletedTask;
            }
        }
    }
}
