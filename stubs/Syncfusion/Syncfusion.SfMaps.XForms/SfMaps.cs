// Stand-in for Syncfusion.SfMaps.XForms (SfMaps, ImageryLayer, MapMarker and marker/tooltip settings): no tiles; markers built through the layer's templates.
using System.Collections;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.SfMaps.XForms
{
    /// <summary>A point on the map; Latitude and Longitude are kept as the text the app gives.</summary>
    public class MapMarker : BindableObject
    {
        public static readonly BindableProperty LabelProperty = BindableProperty.Create(nameof(Label), typeof(string), typeof(MapMarker), null);
        public static readonly BindableProperty LatitudeProperty = BindableProperty.Create(nameof(Latitude), typeof(string), typeof(MapMarker), null);
        public static readonly BindableProperty LongitudeProperty = BindableProperty.Create(nameof(Longitude), typeof(string), typeof(MapMarker), null);

        public string Label { get => (string)GetValue(LabelProperty); set => SetValue(LabelProperty, value); }
        public string Latitude { get => (string)GetValue(LatitudeProperty); set => SetValue(LatitudeProperty, value); }
        public string Longitude { get => (string)GetValue(LongitudeProperty); set => SetValue(LongitudeProperty, value); }
    }

    public class TooltipSetting : BindableObject
    {
        public static readonly BindableProperty ShowTooltipProperty = BindableProperty.Create(nameof(ShowTooltip), typeof(bool), typeof(TooltipSetting), false);
        public static readonly BindableProperty ValuePathProperty = BindableProperty.Create(nameof(ValuePath), typeof(string), typeof(TooltipSetting), null);
        /// <summary>
        /// Duration and EnableAnimation are stored, but nothing here reads them.
        /// </summary>
        public static readonly BindableProperty DurationProperty = BindableProperty.Create(nameof(Duration), typeof(int), typeof(TooltipSetting), 0);
        public static readonly BindableProperty EnableAnimationProperty = BindableProperty.Create(nameof(EnableAnimation), typeof(bool), typeof(TooltipSetting), false);
        public static readonly BindableProperty BackgroundColorProperty = BindableProperty.Create(nameof(BackgroundColor), typeof(Color), typeof(TooltipSetting), Color.Default);
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(TooltipSetting), Color.Default);
        public static readonly BindableProperty StrokeWidthProperty = BindableProperty.Create(nameof(StrokeWidth), typeof(double), typeof(TooltipSetting), 0d);
        public static readonly BindableProperty TooltipTemplateProperty = BindableProperty.Create(nameof(TooltipTemplate), typeof(DataTemplate), typeof(TooltipSetting), null);

        public bool ShowTooltip { get => (bool)GetValue(ShowTooltipProperty); set => SetValue(ShowTooltipProperty, value); }
        public string ValuePath { get => (string)GetValue(ValuePathProperty); set => SetValue(ValuePathProperty, value); }
        public int Duration { get => (int)GetValue(DurationProperty); set => SetValue(DurationProperty, value); }
        public bool EnableAnimation { get => (bool)GetValue(EnableAnimationProperty); set => SetValue(EnableAnimationProperty, value); }
        public Color BackgroundColor { get => (Color)GetValue(BackgroundColorProperty); set => SetValue(BackgroundColorProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public double StrokeWidth { get => (double)GetValue(StrokeWidthProperty); set => SetValue(StrokeWidthProperty, value); }
        public DataTemplate TooltipTemplate { get => (DataTemplate)GetValue(TooltipTemplateProperty); set => SetValue(TooltipTemplateProperty, value); }
    }

    public class MapMarkerSetting : BindableObject
    {
        public static readonly BindableProperty TooltipSettingsProperty = BindableProperty.Create(nameof(TooltipSettings), typeof(TooltipSetting), typeof(MapMarkerSetting), null,
            defaultValueCreator: b => new TooltipSetting());

        public TooltipSetting TooltipSettings { get => (TooltipSetting)GetValue(TooltipSettingsProperty); set => SetValue(TooltipSettingsProperty, value); }
    }

    public class ImageryLayer : BindableObject
    {
        public static readonly BindableProperty MarkerTemplateProperty = BindableProperty.Create(nameof(MarkerTemplate), typeof(DataTemplate), typeof(ImageryLayer), null);
        public static readonly BindableProperty MarkerSettingsProperty = BindableProperty.Create(nameof(MarkerSettings), typeof(MapMarkerSetting), typeof(ImageryLayer), null,
            defaultValueCreator: b => new MapMarkerSetting());
        /// <summary>
        /// GeoCoordinates is only stored. The Syncfusion layer centres its map on it, but nothing
        /// here reads it.
        /// </summary>
        public static readonly BindableProperty GeoCoordinatesProperty = BindableProperty.Create(nameof(GeoCoordinates), typeof(Point), typeof(ImageryLayer), default(Point));

        public DataTemplate MarkerTemplate { get => (DataTemplate)GetValue(MarkerTemplateProperty); set => SetValue(MarkerTemplateProperty, value); }
        public MapMarkerSetting MarkerSettings { get => (MapMarkerSetting)GetValue(MarkerSettingsProperty); set => SetValue(MarkerSettingsProperty, value); }
        /// <summary>The map's centre as (latitude, longitude).</summary>
        public Point GeoCoordinates { get => (Point)GetValue(GeoCoordinatesProperty); set => SetValue(GeoCoordinatesProperty, value); }
        public ObservableCollection<MapMarker> Markers { get; } = new ObservableCollection<MapMarker>();

        /// <summary>
        /// What the layer shows for one marker (BindingContext = the marker): where it sits ("marker at
        /// Latitude; Longitude"), the MarkerTemplate's view, else a label with Label; then, when ShowTooltip
        /// is on, its tooltip (TooltipTemplate, else the ValuePath value). The whole is hidden while the
        /// marker's own view is hidden.
        /// </summary>
        internal View CreateMarkerView()
        {
            // Without a MarkerTemplate this stub shows the marker's Label as text, where the
            // Syncfusion layer draws its default marker symbol at the coordinates.
            var marker = MarkerTemplate?.CreateContent() as View ?? Text(nameof(MapMarker.Label));
            var at = new Label();
            at.SetBinding(Label.TextProperty, new MultiBinding { StringFormat = "marker at {0}; {1}",
                Bindings = { new Binding(nameof(MapMarker.Latitude)), new Binding(nameof(MapMarker.Longitude)) } });
            var box = new StackLayout { Children = { at, marker } };
            var tip = MarkerSettings?.TooltipSettings;
            // The tooltip is laid out with the marker as soon as ShowTooltip is on, whereas in
            // Syncfusion's map it appears only when the marker is tapped.
            if (tip != null && tip.ShowTooltip)
                box.Children.Add(tip.TooltipTemplate?.CreateContent() as View ?? Text(tip.ValuePath ?? nameof(MapMarker.Label)));
            box.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(VisualElement.IsVisible), source: marker));
            return box;
        }

        static View Text(string path)
        {
            var label = new Label();
            label.SetBinding(Label.TextProperty, path);
            return label;
        }
    }

    /// <summary>
    /// The map. ItemsSource lists the markers of all layers; ItemTemplate builds a marker's view the
    /// way its own layer shows it (see ImageryLayer.CreateMarkerView) once BindingContext is the marker.
    /// </summary>
    public class SfMaps : View
    {
        /// <summary>
        /// ZoomLevel is only stored and nothing here reads it, whereas the Syncfusion map zooms its
        /// tiles by it.
        /// </summary>
        public static readonly BindableProperty ZoomLevelProperty = BindableProperty.Create(nameof(ZoomLevel), typeof(double), typeof(SfMaps), 1d);

        public double ZoomLevel { get => (double)GetValue(ZoomLevelProperty); set => SetValue(ZoomLevelProperty, value); }
        public ObservableCollection<ImageryLayer> Layers { get; } = new ObservableCollection<ImageryLayer>();

        public IEnumerable ItemsSource => Layers.SelectMany(l => l.Markers).ToList();

        public DataTemplate ItemTemplate => new DataTemplate(() => new MarkerHost(this));

        sealed class MarkerHost : ContentView
        {
            readonly SfMaps map;
            public MarkerHost(SfMaps map) { this.map = map; }

            protected override void OnBindingContextChanged()
            {
                base.OnBindingContextChanged();
                Content = map.Layers.FirstOrDefault(l => l.Markers.Contains(BindingContext as MapMarker))?.CreateMarkerView();
            }
        }
    }
}
