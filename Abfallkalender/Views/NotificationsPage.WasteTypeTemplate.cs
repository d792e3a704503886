/*
 * Builds, in code, the row template for a list of waste types on the notifications page, with an
 * icon, a name and an on/off switch per item. Each row binds to the item's Icon, Name and
 * IsSelected properties, and the switch writes its state back through a two-way binding. Colors
 * come from FindResource, which looks in the page's resources before the application's. The On and
 * Off visual states give the switch different thumb and track colors.
 */
using Xamarin.Forms;
using Abfallkalender.ViewModels;
using Xamarin.Forms.Xaml;
using Syncfusion.XForms.Buttons;

namespace Abfallkalender.Views
{
    public partial class NotificationsPage : ContentPage
    {
        /// <summary>
        /// Checks the page dictionary first, so a page-level key hides an application-level key of
        /// the same name. A key found in neither is looked up through the application dictionary's
        /// indexer.
        /// </summary>
        private object FindResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }

        private DataTemplate CreateWasteTypeTemplate()
        {
            // The factory lambda runs once for each row the list creates, so every row gets its
            // own controls, handler subscription and visual state objects.
            return new DataTemplate(() =>
            {
                var grid = new Grid { Padding = new Thickness(10) };
                // The auto column takes the icon's 40 units. The two 50-star columns then share
                // the remaining width equally, for example 150 and 150 out of 300.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50, GridUnitType.Star) });

                var icon = new Image
                {
                    VerticalOptions = LayoutOptions.Center,
                    Aspect = Aspect.Fill,
                    WidthRequest = 40,
                    HeightRequest = 40
                };
                Grid.SetColumn(icon, 0);
                icon.SetBinding(Image.SourceProperty, "Icon");
                grid.Children.Add(icon);

                var name = new Label
                {
                    Margin = new Thickness(10, 0, 0, 0),
                    VerticalOptions = LayoutOptions.Center,
                    LineBreakMode = LineBreakMode.NoWrap,
                    FontSize = 16
                };
                Grid.SetColumn(name, 1);
                name.SetBinding(Label.TextProperty, "Name");
                // The style is a dynamic resource, so a later change to the style is applied. The
                // locally set FontSize of 16 takes precedence over any font size in the style.
                name.SetDynamicResource(VisualElement.StyleProperty, "ListItemTextStyle");
                // Both colors are read when the row is created. The app theme then chooses between
                // them, light or dark.
                name.SetAppThemeColor(Label.TextColorProperty,
                    (Color)FindResource("TextColorLight"),
                    (Color)FindResource("TextColorDark"));
                grid.Children.Add(name);

                var wasteTypeSwitch = new SfSwitch
                {
                    StyleId = "SwichWasteTyp",
                    HorizontalOptions = LayoutOptions.Center,
                    VisualType = VisualType.Default,
                    VerticalOptions = LayoutOptions.Center,
                    Margin = new Thickness(10, 0, 0, 0)
                };
                Grid.SetColumn(wasteTypeSwitch, 2);
                wasteTypeSwitch.StateChanged += SwichWasteTyp_StateChanged;
                // TwoWay lets a switch toggle update the item's IsSelected.
                wasteTypeSwitch.SetBinding(SfSwitch.IsOnProperty, "IsSelected", BindingMode.TwoWay);
                wasteTypeSwitch.SetAppThemeColor(VisualElement.BackgroundColorProperty,
                    (Color)FindResource("WindowBackgroundColor"),
                    (Color)FindResource("WindowBackgroundColorDark"));

                var onState = new VisualState { Name = "On" };
                onState.Setters.Add(new Setter
                {
                    Property = SfSwitch.SwitchSettingsProperty,
                    Value = new DefaultSwitchSettings<OnState>
                    {
                        ThumbColor = (Color)FindResource("Primary"),
                        TrackColor = (Color)FindResource("BackGroundSemiTone")
                    }
                });

                var offState = new VisualState { Name = "Off" };
                offState.Setters.Add(new Setter
                {
                    Property = SfSwitch.SwitchSettingsProperty,
                    Value = new DefaultSwitchSettings<OffState>
                    {
                        ThumbColor = (Color)FindResource("BackGroundSemiTone"),
                        TrackColor = Color.Gainsboro
                    }
                });

                // The switch picks its settings by matching these state names, On and Off, inside
                // the CommonStates group.
                var commonStates = new VisualStateGroup { Name = "CommonStates" };
                commonStates.States.Add(onState);
                commonStates.States.Add(offState);
                VisualStateManager.SetVisualStateGroups(wasteTypeSwitch, new VisualStateGroupList { commonStates });

                grid.Children.Add(wasteTypeSwitch);
                return grid;
            });
        }
    }
}
