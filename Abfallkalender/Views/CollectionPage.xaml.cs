/*
 * Shows point objects from a web service as markers on a map layer, loading them in slices so the
 * first markers appear before the rest. The constructor reads the server settings, centres the map
 * through StartMap, fetches the object types for the per-type switches and starts
 * LoadAllPointobject. That method downloads the full list once into PointObjects, then calls
 * itself with growing offsets until a slice comes back short or the offset passes
 * MaxRecordsToLoad, and clears IsBusy at the end. The type switches then show or hide the markers
 * whose TypeId matches, and a tooltip button hands a marker's position to the device's map app.
 */
using Abfallkalender.Models;
using Abfallkalender.Services;
using Plugin.FirebasePushNotification;
using Syncfusion.SfMaps.XForms;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace Abfallkalender.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CollectionPage : ContentPage
    {
        #region fields

        /// <summary>
        /// Page size for every slice after the first one; it is also the amount Start moves forward
        /// after each paged call.
        /// </summary>
        int pageServer = 20;

        /// <summary>
        /// Size of the first slice. On leaving the page it is overwritten with the number of
        /// markers added so far, and later calls skip that many records.
        /// </summary>
        int LoadInitialRecords = 6;

        /// <summary>
        /// Offset of the next slice. It is set to the first slice's size, then moved forward by
        /// pageServer after each paged call.
        /// </summary>
        int Start;

        /// <summary>
        /// Upper limit for Start. With the default sizes the chain stops once Start reaches 3006,
        /// so at most 6 + 150 × 20 = 3006 markers are added.
        /// </summary>
        int MaxRecordsToLoad = 3000;

        /// <summary>
        /// Set before the download starts so a later call uses the cached PointObjects instead of
        /// fetching the list again.
        /// </summary>
        bool PointObjectsLoaded;
        /// <summary>
        /// Counts completed calls with a non-zero offset; AddContent only starts loading while it
        /// is still zero.
        /// </summary>
        int CounterLoopsLoaded = 0;
        /// <summary>
        /// Running total of markers added across all calls, copied into LoadInitialRecords when the
        /// page disappears.
        /// </summary>
        int CounterRecordsLoaded = 0;

        /// <summary>
        /// Holds the same markers that LoadAllPointobject adds to the map layer.
        /// </summary>
        ObservableCollection<MapMarker> TestMarkers;
       
        Label label;
        Grid childGrid;
        StackLayout stack;
        ImageryLayer layer;
        ImageryLayer layer2;
        SfMaps maps;

        ObservableCollection<ObjectType> ObjectTypes;

        ObservableCollection<PointObject> PointObjects;

        string ServerEndpoint;
        string UrlRoot;

        /// <summary>
        /// Filled by GetCacheImage and replaced on each call.
        /// </summary>
        MemoryStream stream;
        Stream imagestream;
        #endregion

        #region construktor
        public CollectionPage()
        {
            // This must run first, because Maps and grid, which StartMap uses, are created from
            // the XAML.
            this.InitializeComponent();
            ServerEndpoint = App.DataService.SettingsRepository.ServerEndPoint;
            UrlRoot = App.DataService.SettingsRepository.UrlRoot;
            ObjectTypes = new ObservableCollection<ObjectType>();
            PointObjects = new ObservableCollection<PointObject>();
            this.Title = "Test";
            // Lets the XAML bind directly to this page's properties, for example IsBusy.
            this.BindingContext = this;
            CrossFirebasePushNotification.Current.OnTokenRefresh += Current_OnTokenRefresh;

            // Stays true until the paging chain in LoadAllPointobject ends.
            IsBusy = true;

            TestMarkers = new ObservableCollection<MapMarker>();

            // StartMap assigns layer before its first await, so layer is already set when
            // LoadAllPointobject adds markers below.
            StartMap();


            LoadPointobjectTypes();
            // Starts the chain at offset 0 and adds the first LoadInitialRecords markers.
            LoadAllPointobject(0, LoadInitialRecords);
            this.Disappearing += CollectionPage_Disappearing;

        }

        private void CollectionPage_Disappearing(object sender, EventArgs e)
        {
            // A later call that skips LoadInitialRecords records then continues after the markers
            // already added.
            LoadInitialRecords = CounterRecordsLoaded;
        }

        private void Current_OnTokenRefresh(object source, FirebasePushNotificationTokenEventArgs e)
        {
            // Keeps the latest push token in the shared data service whenever the plugin reports a
            // new one.
            App.DataService.MyToken = e.Token;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        /// <summary>
        /// Centres the layer on the last cached device position, or on the configured default
        /// position when none is cached.
        /// </summary>
        private async void findMe()
        {
            try
            {
                var location = await Geolocation.GetLastKnownLocationAsync();
                if (location != null)
                {
                    layer.GeoCoordinates = new Point(location.Latitude, location.Longitude);
                }
                else
                {
                    layer.GeoCoordinates = new Point(App.DataService.SettingsRepository.DefaultLatitude, App.DataService.SettingsRepository.DefaultLongitude);
                }

            }
            catch (Exception ex)
            {
                // Unable to get location
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Alert", ex.Message, "Ok");
            }
        }
        /// <summary>
        /// Starts the delayed load when internet access is reported; otherwise the whole page
        /// content is replaced by a centred message label.
        /// </summary>
        private void IsConnectedToNetwork()
        {
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                AddContent();
            }
            else {
                label = new Label();
                label.Margin = new Thickness(10, 0, 5, 0);
                label.Text = "Since this application requires network connection, please check your network connection.";
                label.FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
                label.TextColor = Color.Black;
                label.HorizontalOptions = LayoutOptions.Center;
                label.VerticalOptions = LayoutOptions.Center;
                this.Content = label;
            }
        }
        /// <summary>
        /// Sets up the first imagery layer and picks its centre. iOS always uses the default
        /// position. Android asks for a fresh fix with a 10-second timeout. A fix more than 20 km
        /// from the default position, no fix at all, or any exception also falls back to the
        /// default.
        /// </summary>
        private async void StartMap()
        {
            (Maps.Layers[0] as ImageryLayer).MarkerSettings.TooltipSettings.TooltipTemplate =
               grid.Resources["toolTipTemplate"] as DataTemplate;

            layer = Maps.Layers[0] as ImageryLayer;

            Maps.ZoomLevel = 13;

            try
            {
                Location location = null;

                if (Device.RuntimePlatform == Device.iOS)
                {
                    location = null;
                }
                else if (Device.RuntimePlatform == Device.Android)
                {
                    location = await Geolocation.GetLocationAsync(new GeolocationRequest(GeolocationAccuracy.Default, TimeSpan.FromSeconds(10.0)));
                }

                if (location != null)
                {
                    layer.GeoCoordinates = new Point(location.Latitude, location.Longitude);
                    Xamarin.Essentials.Location defaultLocation = new Xamarin.Essentials.Location(App.DataService.SettingsRepository.DefaultLatitude, App.DataService.SettingsRepository.DefaultLongitude);
                    // Example: a fix 25 km from the configured default is above 20, so the map is
                    // centred on the default instead.
                    if (Location.CalculateDistance(location, defaultLocation, DistanceUnits.Kilometers) > 20)
                    {
                        layer.GeoCoordinates = new Point(App.DataService.SettingsRepository.DefaultLatitude, App.DataService.SettingsRepository.DefaultLongitude);
                    }
                }
                else
                {
                    layer.GeoCoordinates = new Point(App.DataService.SettingsRepository.DefaultLatitude, App.DataService.SettingsRepository.DefaultLongitude);
                }
            }
            catch (Exception ex)
            {
                layer.GeoCoordinates = new Point(App.DataService.SettingsRepository.DefaultLatitude, App.DataService.SettingsRepository.DefaultLongitude);
            }
        }


        /// <summary>
        /// Only runs while no paged call has finished yet. After 1.5 s it loads a page of
        /// pageServer records that starts after the first slice.
        /// </summary>
        private async void AddContent()
        {


            if (CounterLoopsLoaded == 0)
            {
                await Task.Delay(1500);
                LoadAllPointobject(LoadInitialRecords, pageServer);
            }

        }

        /// <summary>
        /// Rebuilds ObjectTypes from the service. A type without a display name gets "Type" and its
        /// ID, so ID 5 becomes "Type 5". Its icon URL is built from the endpoint, the root and the
        /// ID. Any exception ends the loop and leaves the types added up to that point.
        /// </summary>
        public async void LoadPointobjectTypes()

        {
            try
            {
                ObjectTypes.Clear();
                var fetchedTypes = await WebServices.Instance.GetAllPointObjectTypesAsync(ConnectionTester.Instance.tokenSource);
                foreach (var type in fetchedTypes)
                {
                    if (type.AppDisplayName == null)
                    {
                        type.AppDisplayName = "Type " + type.ID.ToString();
                    }
                    type.ImageName =  $"{ServerEndpoint}{UrlRoot}/Webservice/GetPointObjectTypeIcon?pointObjectTypeIcon={type.ID}";

                    ObjectTypes.Add(type);
                }
            }
            catch (Exception e)
            {
            }

        }
        /// <summary>
        /// Downloads the icon for one type ID twice: once as a stream through HttpClient, and once
        /// as bytes through WebClient. The bytes are wrapped in a MemoryStream rewound to the
        /// start.
        /// </summary>
        private async void GetCacheImage(string itemId)
        {
            imagestream = await new HttpClient().GetStreamAsync(ServerEndpoint + UrlRoot + "/Webservice/GetPointObjectTypeIcon?pointObjectTypeIcon=" + itemId);

            WebClient client = new WebClient();

            var bytes = client.DownloadData(ServerEndpoint + UrlRoot + "/Webservice/GetPointObjectTypeIcon?pointObjectTypeIcon=" + itemId);

            stream = new MemoryStream(bytes);
            stream.Position = 0;
        }

        /// <summary>
        /// Adds markers for the cached records Skiping to Skiping + PageLong − 1. A first call
        /// (Skiping 0) sets Start to PageLong, waits 1.5 s, chains one paged call and returns
        /// before the Start step. Each paged call adds pageServer to Start and chains the next one
        /// after 100 ms. The chain ends when Start passes MaxRecordsToLoad or fewer than pageServer
        /// markers were added.
        /// </summary>
        public async void LoadAllPointobject(int Skiping, int PageLong)
        {


            int PointObjectsAdded = 0;
           
            try

            {
                if (!PointObjectsLoaded)
                {
                    PointObjectsLoaded = true;
                    var fetchedPoints = await WebServices.Instance.GetAllPointObjectsAsync(ConnectionTester.Instance.tokenSource);

                    foreach (var point in fetchedPoints)
                    {
                        PointObjects.Add(point);

                    }
                }



                foreach (var point in PointObjects.Skip(Skiping).Take(PageLong))
                {

                    CustomMarker marker = new CustomMarker();
                    // The icon is loaded from the web service by the point's type ID, the same URL
                    // form that LoadPointobjectTypes gives each type.
                    marker.ImageName = $"{ServerEndpoint}{UrlRoot}/Webservice/GetPointObjectTypeIcon?pointObjectTypeIcon={point.BmsPointObjectTypeId}";
                    if (point.Remark == null)
                    {
                        // A null remark becomes empty so that the length checks below work and the
                        // tooltip shows no text.
                        point.Remark = "";
                    }
                    // Coordinates are stored as text in the current culture; Button_Clicked parses
                    // them back with the same culture.
                    marker.Latitude = point.Lat.ToString();
                    marker.Longitude = point.Lon.ToString();
                    marker.Location = point.Remark;
                    marker.TypeId = point.BmsPointObjectTypeId;
                    marker.Label = point.ID.ToString();
                    // Tooltip height follows the length of the remark: over 80 characters gives
                    // 80, 42 to 80 gives 60, and anything shorter gives 40. For example, a
                    // 50-character remark gets 60.
                    if (point.Remark.Length > 80)
                    {
                        marker.HeightToolTip = 80;
                    }
                    else if (point.Remark.Length > 41)
                    {
                        marker.HeightToolTip = 60;
                    }
                    else
                    {
                        marker.HeightToolTip = 40;
                    }


                    marker.IsVisible = true;

                    layer.Markers.Add(marker);
                    TestMarkers.Add(marker);

                    PointObjectsAdded += 1;
                    CounterRecordsLoaded++;

                }

                if (Skiping == 0)
                {
                    Start = PageLong;
                    await Task.Delay(1500);
                    LoadAllPointobject(LoadInitialRecords, pageServer);
                    return;
                }
                else
                {
                    CounterLoopsLoaded++;
                }

            }
            catch (Exception ex)
            {
                // A download that failed left nothing cached, so the next call fetches again.
                PointObjectsLoaded = PointObjects.Count > 0;
            }


           



            Start += pageServer;
            // A slice shorter than pageServer means the cached list has run out. If the first call
            // failed, Start becomes 20 and PointObjectsAdded is 0, so the page also stops being
            // busy.
            if (Start > MaxRecordsToLoad || PointObjectsAdded < pageServer)
            {
                IsBusy = false;
            }
            else
            {
                await Task.Delay(100);
                LoadAllPointobject(Start, pageServer);
            }
        }



        /// <summary>
        /// Adds 100 generated markers plus two fixed ones. Indices 0–4 get type 16 and are shown,
        /// 5–49 get type 13, 50–74 get type 12, and those two groups are hidden. Indices 75–99 get
        /// type 11 and are shown.
        /// </summary>
        private void AdddSample()
        {
       

            for (int i = 0; i < 100; i++)
            {
                CustomMarker marker = new CustomMarker();
                marker.ImageName = "http://waste-server.example/Calendar/Webservice/GetPointObjectTypeIcon?pointObjectTypeIcon=17";
                switch (i)
                {
                    case int n when n >= 75:
                        marker.TypeId = 11;
                        marker.IsVisible = true;

                        break;
                    case int n when n < 75 && n >= 50:
                        marker.TypeId = 12;
                        marker.IsVisible = false;
                        break;
                    case int n when n < 50 && n >= 5:
                        marker.TypeId = 13;
                        marker.IsVisible = false;
                        break;
                    case int n when n < 5:
                        marker.TypeId = 16;
                        marker.IsVisible = true;
                        break;
                    default:
                        marker.TypeId = 17;
                        marker.IsVisible = false;
                        break;
                }

                marker.ImageName = $"http://waste-server.example/Calendar/Webservice/GetPointObjectTypeIcon?pointObjectTypeIcon={marker.TypeId}";
                var Lattest = "51.31784";
                var Lontest = "6.586783";
                // The digit is replaced by a number built from the index. For i = 2, the latitude
                // becomes "51.201784" and the longitude "6.1086783".
                marker.Latitude = Lattest.Replace("3", (i * 10).ToString());
                marker.Longitude = Lontest.Replace("5", (i * 5).ToString());
                marker.Location = "Sampletown " + i.ToString();
                marker.Label = "Sample " + i.ToString();

                layer.Markers.Add(marker);
            }

            CustomMarker marker3 = new CustomMarker();
            marker3.ImageName = "http://waste-server.example/Calendar/Webservice/GetPointObjectTypeIcon?pointObjectTypeIcon=17";

            marker3.Latitude = "-0.16854";
            marker3.Longitude = "-78.47652";
            marker3.Location = "Quiot";
            marker3.Label = "Test";

            marker3.IsVisible = true;

            layer.Markers.Add(marker3);

            CustomMarker marker1 = new CustomMarker();
            marker1.ImageName = "http://waste-server.example/Calendar/Webservice/GetPointObjectTypeIcon?pointObjectTypeIcon=17";
            marker1.Latitude = "49.31784";
            marker1.Longitude = "8.586783";
            marker1.Location = "test YYYY";

            marker1.IsVisible = true;
            marker1.Label = "Test YYYY";

            layer.Markers.Add(marker1);

        }

        /// <summary>
        /// Sets visibility by position in the layer, counting from 1: markers 1–4 and 75 onward are
        /// hidden, and markers 5–74 are shown.
        /// </summary>
        private void NoVisible()
        {
            int i = 0;
            foreach (CustomMarker marker in layer.Markers)
            {
                i++;

                switch (i)
                {
                    case int n when n >= 75:
                        marker.IsVisible = false;

                        break;
                    case int n when n < 75 && n >= 50:
                        marker.IsVisible = true;

                        break;
                    case int n when n < 50 && n >= 5:

                        marker.IsVisible = true;
                        break;
                    case int n when n < 5:
                        marker.IsVisible = false;

                        break;
                    default:

                        marker.IsVisible = true;
                        break;
                }
            }
        }

        /// <summary>
        /// The tapped button's binding context is its marker. Its text coordinates are parsed back
        /// to doubles and opened in the platform map app with a fixed label.
        /// </summary>
        async void Button_Clicked(System.Object sender, System.EventArgs e)
        {
            var marker = (CustomMarker)((Button)sender).BindingContext;

            double latitude = Convert.ToDouble( marker.Latitude);
            double longitude = Convert.ToDouble(marker.Longitude);

            await Map.OpenAsync(latitude, longitude, new MapLaunchOptions
            {
                Name = "Gesetzte Markierung",
                NavigationMode = NavigationMode.Default
            });
        }

        /// <summary>
        /// Shows or hides every marker whose TypeId equals the switch's type ID, using that type's
        /// IsCurrentDisplayed value. If the switch has no type bound, nothing happens.
        /// </summary>
        private void SwithchType_StateChanged(object sender, Syncfusion.XForms.Buttons.SwitchStateChangedEventArgs e)
        {
            var type = (ObjectType)((Syncfusion.XForms.Buttons.SfSwitch)sender).BindingContext;

            if (type != null)
            {
                foreach (CustomMarker marker in layer.Markers)
                {
         
                    if (marker.TypeId == type.ID)
                    {
                        marker.IsVisible = type.IsCurrentDisplayed;
                    }


                }
            }
        }
    }
    #endregion
}
