/*
 * Shows point objects from a web service as markers on a Syncfusion imagery map, with a navigation
 * drawer listing the point object types. The constructor binds the first map layer, then starts
 * two fire-and-forget loads: the type list, and the point list, which is fetched once into
 * PointObjects and turned into markers in batches. IsBusy stays true until batching ends and, with
 * PointObjectsLoaded, keeps the type checkbox handler from changing marker visibility mid-load. A
 * marker's button hands its coordinates to the platform maps app.
 */
using Plugin.Calendars;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Syncfusion.SfMaps.XForms;
using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Timers;
using Abfallkalender;
using System.Data.SqlTypes;
using Syncfusion.SfNavigationDrawer.XForms;
using Xamarin.Essentials;
using Abfallkalender.Models;
using System.Security;
using System.Security.Cryptography;
using System.Runtime.CompilerServices;
using System.Collections.ObjectModel;
using Syncfusion.XForms.Buttons;
using Syncfusion.SfBusyIndicator.XForms;
using Abfallkalender.Services;

namespace Abfallkalender.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LocationsPage : ContentPage
    {
        /// <summary>
        /// Offset of the next batch in PointObjects; LoadAllPointobject sets it to the first batch
        /// size, then advances it by pageServer after each later batch.
        /// </summary>
        int Start = 0;
        /// <summary>
        /// Size of every batch after the first, and the threshold for stopping: a batch that adds
        /// fewer markers than this means the list is exhausted.
        /// </summary>
        int pageServer = 80;
        /// <summary>
        /// Size of the first batch, kept small so a few markers appear before the remaining batches
        /// run.
        /// </summary>
        int LoadInitialRecords = 4;
        /// <summary>
        /// Batching stops once Start passes this value, so with the defaults at most 724 markers
        /// are placed (see LoadAllPointobject).
        /// </summary>
        int MaxRecordsToLoad = 700;
        /// <summary>
        /// Set before the fetch is awaited, so later recursive calls reuse PointObjects instead of
        /// fetching again. The type handlers ignore changes until it is set.
        /// </summary>
        bool PointObjectsLoaded = false;
        int CounterLoopsLoaded = 0;
        int CounterRecordsLoaded = 0;
        ImageryLayer layer;
        ImageryLayer layerTest;
        private ObservableCollection<ObjectType> ObjectTypes;
        private ObservableCollection<PointObject> PointObjects;
        string ServerEndpoint;
        string UrlRoot;
        private ObservableCollection<MapMarker> TestMarkers;

        public LocationsPage()
        {
            InitializeComponent();
            // The page is its own binding context, so XAML bindings such as the OnOpen command
            // resolve against this class.
            BindingContext = this;

            ServerEndpoint = App.DataService.SettingsRepository.ServerEndPoint;
            UrlRoot = App.DataService.SettingsRepository.UrlRoot;
            ObjectTypes = new ObservableCollection<ObjectType>();
            PointObjects = new ObservableCollection<PointObject>();
            Title = "Standorte";
            listView.ItemsSource = ObjectTypes;
            IsBusy = true;
            TestMarkers = new ObservableCollection<MapMarker>();
            // Must run after InitializeComponent and before the marker load, because it reads
            // Maps.Layers[0] into layer, which LoadAllPointobject adds markers to.
            StartMap();
            LoadPointobjectTypes();
            // Starts the batched load with offset 0 and the small first batch; the call is not
            // awaited, so the constructor returns while loading continues.
            LoadAllPointobject(0, LoadInitialRecords);
        }
       
        protected override void OnAppearing()
        {
            base.OnAppearing();
            findMe();
        }
        /// <summary>
        /// Centers the map on the device's last known location, or on the configured default
        /// coordinates when none is cached. Any exception is swallowed, so the map keeps its
        /// current center.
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
            catch (Exception)
            {
                // Unable to get location
            }
        }
        void hamburgerButton_Clicked(object sender, System.EventArgs e)
        {
            navigationDrawer.ToggleDrawer();
        }

        /// <summary>
        /// Each read builds a new Command that toggles the drawer, so XAML can bind to it without a
        /// stored instance.
        /// </summary>
        public System.Windows.Input.ICommand OnOpen
        {
            get
            {
                return new Command((o) =>
                {
                    navigationDrawer.ToggleDrawer();
                });
            }
        }

        private void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            navigationDrawer.ToggleDrawer();
        }
        /// <summary>
        /// With internet access it calls AddContent; otherwise it replaces the whole page content
        /// with a centered message label.
        /// </summary>
        private void IsConnectedToNetwork()
        {
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                AddContent();
            }
            else
            {
                Label help = new Label();
                help.Margin = new Thickness(10, 0, 5, 0);
                help.Text = "Since this application requires network connection, please check your network connection.";
                help.FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
                help.TextColor = Color.Black;
                help.HorizontalOptions = LayoutOptions.Center;
                help.VerticalOptions = LayoutOptions.Center;
                Content = help;
            }

        }
        private async void AddContent() { }

        public async void LoadPointobjectTypes()
        {
            try
            {
                // Clearing first keeps a second call from duplicating types in the drawer list.
                ObjectTypes.Clear();
                var TempList = await WebServices.Instance.GetAllPointObjectTypesAsync(ConnectionTester.Instance.tokenSource);
                foreach (var obj in TempList)
                {
                    // Types without a display name get a fallback such as "Type 7" built from the
                    // ID.
                    if (obj.AppDisplayName == null) { obj.AppDisplayName = "Type " + obj.ID.ToString(); }
                    // Icon URL is ServerEndpoint followed by UrlRoot and the icon service path
                    // with the type ID as query value; markers build the same URL from their type
                    // ID, so list and map icons match.
                    obj.ImageName = string.Format("{0}{1}/Webservice/GetPointObjectTypeIcon?pointObjectTypeIcon={2}", ServerEndpoint, UrlRoot, obj.ID);
                    ObjectTypes.Add(obj);
                }
            }
            catch (Exception e) { }
            if (Device.RuntimePlatform == Device.iOS)
            {
            }
            else if (Device.RuntimePlatform == Device.Android)
            {
                // On Android the drawer is sized to the list: 2 plus 46 per type, e.g. 5 types
                // give 232. It runs even if the fetch threw, using whatever types were added.
                navigationDrawer.DrawerHeight = 2 + ObjectTypes.Count * 46;
            }
        }

        /// <summary>
        /// Places markers for PointObjects[Skiping .. Skiping+PageLong) and then calls itself for
        /// the next batch. With defaults, the chain is offset 0 (4 items), then 4, 84, 164, ... 644
        /// (80 items each); after the batch at 644 Start becomes 724, which exceeds 700, so IsBusy
        /// is cleared and it stops.
        /// </summary>
        public async void LoadAllPointobject(int Skiping, int PageLong)
        {
            int PointObjectsAdded = 0;
            try
            {
                if (!PointObjectsLoaded)
                {
                    PointObjectsLoaded = true;
                    var TempList = await WebServices.Instance.GetAllPointObjectsAsync(ConnectionTester.Instance.tokenSource);
                    foreach (var r in TempList)
                    {
                        PointObjects.Add(r);
                    }
                }
                foreach (var eachpoint in PointObjects.Skip(Skiping).Take(PageLong))
                {
                    var marker = new CustomMarker();
                    marker.ImageName = string.Format("{0}{1}/Webservice/GetPointObjectTypeIcon?pointObjectTypeIcon={2}", ServerEndpoint, UrlRoot, eachpoint.BmsPointObjectTypeId);
                    // Null or empty remarks both end up as "...", so tooltips never show blank
                    // text.
                    if (eachpoint.Remark == null) { eachpoint.Remark = ""; }
                    if (eachpoint.Remark == "") { eachpoint.Remark = "..."; }
                    marker.Latitude = eachpoint.Lat.ToString();
                    marker.Longitude = eachpoint.Lon.ToString();
                    marker.Location = eachpoint.Remark;
                    marker.TypeId = eachpoint.BmsPointObjectTypeId;
                    marker.Label = eachpoint.BmsPointObjectTypeName;
                    // Tooltip height grows with remark length: over 80 characters gives 80, 42 to
                    // 80 gives 60, otherwise 40 (e.g. "..." gives 40).
                    if (eachpoint.Remark.Length > 80) { marker.HeightToolTip = 80; }
                    else
                    {
                        if (eachpoint.Remark.Length > 41) { marker.HeightToolTip = 60; }
                        else { marker.HeightToolTip = 40; }
                    }
                    marker.IsVisible = true;
                    if (Skiping == 0)
                    {
                        layer.Markers.Add(marker); //this is the first put of the records
                    }
                    else layer.Markers.Add(marker);
                    PointObjectsAdded++;
                    CounterRecordsLoaded++;
                }
                CounterLoopsLoaded++;
                // After the first small batch, Start is set to its size and the next batch starts
                // at that offset with pageServer items; the early return skips the stop check
                // below, so IsBusy stays true.
                if (Skiping == 0)
                {
                    Start = PageLong;
                    LoadAllPointobject(LoadInitialRecords, pageServer); //after show a few to the user
                    return;
                }
            }
            catch (Exception e)
            {
                IsBusy = false;
            }
            // Advances the offset past the batch just placed, e.g. 4 becomes 84.
            Start = Start + pageServer;
            // Stops when the cap is passed or the batch came up short, since a short batch means
            // the end of PointObjects was reached.
            if (Start > MaxRecordsToLoad || PointObjectsAdded < pageServer)
            {
                IsBusy = false;
                return;
            }
            // A short pause between batches before the next recursive call.
            await Task.Delay(100);
            LoadAllPointobject(Start, pageServer);
        }
        /// <summary>
        /// Fetches the full list again and places markers for up to 10000 points in one pass,
        /// labelling each with its ID; IsBusy is cleared in finally whatever happens.
        /// </summary>
        public async void LoadAllPointobject_old()
        {
            try
            {
                PointObjects.Clear();
                var TempList = await WebServices.Instance.GetAllPointObjectsAsync(ConnectionTester.Instance.tokenSource);
                foreach (var r in TempList)
                {
                    PointObjects.Add(r);
                }

                foreach (var eachpoint in PointObjects.Take(10000))
                {
                    var marker = new CustomMarker();
                    marker.IsVisible = true;
                    marker.ImageName = string.Format("{0}{1}/Webservice/GetPointObjectTypeIcon?pointObjectTypeIcon={2}", ServerEndpoint, UrlRoot, eachpoint.BmsPointObjectTypeId);
                    if (eachpoint.Remark == null) { eachpoint.Remark = ""; }
                    marker.Latitude = eachpoint.Lat.ToString();
                    marker.Longitude = eachpoint.Lon.ToString();
                    marker.Location = eachpoint.Remark;
                    marker.TypeId = eachpoint.BmsPointObjectTypeId;
                    marker.Label = eachpoint.ID.ToString();
                    if (eachpoint.Remark.Length > 80) { marker.HeightToolTip = 80; }
                    else
                    {
                        if (eachpoint.Remark.Length > 41) { marker.HeightToolTip = 60; }
                        else { marker.HeightToolTip = 30; }
                    }
                    layer.Markers.Add(marker);
                }
            }
            catch (Exception e) { }
            finally { IsBusy = false; }
        }
        /// <summary>
        /// Adds 100 generated markers: i 75 and up get type 11 and are visible, 50 to 74 type 12
        /// hidden, 5 to 49 type 13 hidden, below 5 type 16 visible. Two fixed markers follow.
        /// </summary>
        private void AdddSample()
        {
            for (int i = 0; i < 100; i++)
            {
                var marker = new CustomMarker();
                marker.ImageName = "http://203.0.113.10/Abfallkalender/Webservice/GetPointObjectTypeIcon?pointObjectTypeIcon=17";
                switch (i)
                {
                    case (int n) when (n >= 75):
                        marker.TypeId = 11;
                        marker.IsVisible = true;
                        break;
                    case (int n) when (n < 75 && n >= 50):
                        marker.TypeId = 12;
                        marker.IsVisible = false;
                        break;
                    case (int n) when (n < 50 && n >= 5):
                        marker.TypeId = 13;
                        marker.IsVisible = false;
                        break;
                    case (int n) when (n < 5):
                        marker.TypeId = 16;
                        marker.IsVisible = true;
                        break;
                    default:
                        marker.TypeId = 17;
                        marker.IsVisible = false;
                        break;
                }
                marker.ImageName = string.Format("http://203.0.113.10/Abfallkalender/Webservice/GetPointObjectTypeIcon?pointObjectTypeIcon={0}", marker.TypeId);
                string Lat = "51.31784";
                string Log = "6.586783";
                // Coordinates come from text replacement, not arithmetic: for i = 2, "51.31784"
                // becomes "51.201784" and "6.586783" becomes "6.1086783".
                marker.Latitude = Lat.Replace("3", (i * 10).ToString());
                marker.Longitude = Log.Replace("5", (i * 5).ToString());
                marker.Location = "Musterstadt " + i.ToString();
                marker.Label = "Sample " + i.ToString();
                layer.Markers.Add(marker);
            }
            var marker1 = new CustomMarker();
            marker1.ImageName = "http://203.0.113.10/Abfallkalender/Webservice/GetPointObjectTypeIcon?pointObjectTypeIcon=17";
            marker1.Latitude = "-0.16854";
            marker1.Longitude = "-78.47652";
            marker1.Location = "Quiot";
            marker1.Label = "Test";
            marker1.IsVisible = true;
            layer.Markers.Add(marker1);
            var marker2 = new CustomMarker();
            marker2.ImageName = "http://203.0.113.10/Abfallkalender/Webservice/GetPointObjectTypeIcon?pointObjectTypeIcon=17";
            marker2.Latitude = "49.31784";
            marker2.Longitude = "8.586783";
            marker2.Location = "test YYYY";
            marker2.IsVisible = true;
            marker2.Label = "Test YYYY";
            layer.Markers.Add(marker2);
        }
        /// <summary>
        /// Sets visibility by position in layer.Markers, counting from 1: markers 1 to 4 and 75
        /// onward are hidden, 5 to 74 are shown.
        /// </summary>
        private void NoVisible()
        {
            var i = 0;
            foreach (CustomMarker marker in this.layer.Markers)
            {
                i++;
                switch (i)
                {
                    case (int n) when (n >= 75):
                        marker.IsVisible = false;
                        break;
                    case (int n) when (n < 75 && n >= 50):
                        marker.IsVisible = true;
                        break;
                    case (int n) when (n < 50 && n >= 5):
                        marker.IsVisible = true;
                        break;
                    case (int n) when (n < 5):
                        marker.IsVisible = false;
                        break;
                    default:
                        marker.IsVisible = true;
                        break;
                }
            }
        }
        void SwithchType_StateChanged(object sender, SwitchStateChangedEventArgs e)
        {
            // Ignored until the point list was fetched and while batches are still loading, so
            // IsBusy gates all visibility changes during the load.
            if (!PointObjectsLoaded) { return; }
            if (this.IsBusy) { return; }
            var type = (sender as SfSwitch).BindingContext as ObjectType;
            if (type != null)
            {
                foreach (CustomMarker marker in this.layerTest.Markers)
                {
                    if (marker.TypeId == type.ID) { marker.IsVisible = type.IsCurrentDisplayed; }
                }
            }
        }
        /// <summary>
        /// Shows or hides every marker whose TypeId matches the checked type, using the type's
        /// IsCurrentDisplayed value, which the checkbox binding is expected to have updated.
        /// </summary>
        void Ch_Type_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            if (!PointObjectsLoaded) { return; }
            if (this.IsBusy) { return; }
            var type = (sender as CheckBox).BindingContext as ObjectType;
            if (type != null)
            {
                foreach (CustomMarker marker in this.layer.Markers)
                {
                    if (marker.TypeId == type.ID) { marker.IsVisible = type.IsCurrentDisplayed; }
                }
            }
        }
        /// <summary>
        /// Assigns the tooltip template from the grid's resources to the first map layer, keeps
        /// that layer in the layer field, sets zoom 13 and centers on the configured default
        /// coordinates.
        /// </summary>
        private void StartMap()
        {
            (Maps.Layers[0] as ImageryLayer).MarkerSettings.TooltipSettings.TooltipTemplate = grid.Resources["toolTipTemplate"] as DataTemplate;
            layer = (ImageryLayer)Maps.Layers[0];
            Maps.ZoomLevel = 13;
            try
            {
                layer.GeoCoordinates = new Point(App.DataService.SettingsRepository.DefaultLatitude, App.DataService.SettingsRepository.DefaultLongitude);
            }
            catch (Exception e)
            {
                layer.GeoCoordinates = new Point(App.DataService.SettingsRepository.DefaultLatitude, App.DataService.SettingsRepository.DefaultLongitude);
            }
        }
        private void StartMapDefaultPosition()
        {
            (Maps.Layers[0] as ImageryLayer).MarkerSettings.TooltipSettings.TooltipTemplate = grid.Resources["toolTipTemplate"] as DataTemplate;
            layer = (ImageryLayer)Maps.Layers[0];
            Maps.ZoomLevel = 13;
            try
            {
                layer.GeoCoordinates = new Point(App.DataService.SettingsRepository.DefaultLatitude, App.DataService.SettingsRepository.DefaultLongitude);
            }
            catch (Exception e)
            {
                layer.GeoCoordinates = new Point(App.DataService.SettingsRepository.DefaultLatitude, App.DataService.SettingsRepository.DefaultLongitude);
            }
        }
        /// <summary>
        /// Recenters only when the layer exists and location-when-in-use permission is already
        /// granted; it checks the permission without requesting it, and failures are swallowed.
        /// </summary>
        private async void MoveMapToUserCenter()
        {
            if (this.layer == null) { return; }
            try
            {
                var status = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();
                if (status != PermissionStatus.Granted) { return; }
                Location location = await Geolocation.GetLocationAsync();
                if (location != null)
                {
                    this.layer.GeoCoordinates = new Point(location.Latitude, location.Longitude);
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// The button's binding context is the tapped marker; its string coordinates are parsed and
        /// passed to the platform maps app with a fixed place name and the default navigation mode.
        /// </summary>
        private async void ButtonNavigation_Clicked(object sender, EventArgs e)
        {
            CustomMarker marker = (sender as Button).BindingContext as CustomMarker;
            var latitude_conver = Convert.ToDouble(marker.Latitude);
            var longitude_conver = Convert.ToDouble(marker.Longitude);
            await Map.OpenAsync(latitude_conver, longitude_conver, new MapLaunchOptions
            {
                Name = "Gesetzte Markierung",
                NavigationMode = NavigationMode.Default
            });
        }
  }
}
