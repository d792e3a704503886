/*
 * Builds, in code, the view for one item of the start page's list: a card that can be swiped to
 * reveal an export action, with an icon, a name, a date, a cycle and an optional address bound to
 * the item's properties. LoadDataTemplate creates every view and binding itself. It resolves
 * colours through FindResource, which searches parentValues in order and then the application's
 * resources. It finds the command's source through FindByName, which searches the same elements.
 * Both helpers throw KeyNotFoundException when nothing matches, so parentValues must be filled
 * before LoadDataTemplate runs.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using Abfallkalender.Models;

namespace Abfallkalender.Views
{
    public partial class StartPage : ContentPage
    {
        private sealed partial class ItemTemplateLoader
        {
            // The page and the elements the card's resources and names are looked up in, nearest first.
            internal object[] parentValues;
            internal StartPage root;

            /// <summary>
            /// Each call returns a new SwipeView tree, so no view is shared between list items.
            /// Each card binds to whatever binding context it is given. A missing resource key or
            /// element name throws here, before anything is returned.
            /// </summary>
            internal object LoadDataTemplate()
            {
                SwipeView swipeView = new SwipeView();
                SwipeItems swipeItems = new SwipeItems();

                SwipeItemView swipeItemView = new SwipeItemView();
                // The command is read from the binding context of the element named
                // collectionView, not from the item. The item's own context is the row data, and
                // the next line passes that row, through the path ".", as the command parameter.
                swipeItemView.SetBinding(SwipeItemView.CommandProperty, new Binding("BindingContext.ExportCalendarCommand", source: FindByName("collectionView")));
                swipeItemView.SetBinding(SwipeItemView.CommandParameterProperty, new Binding("."));

                StackLayout swipeItemLayout = new StackLayout();
                // The cast to Color throws an InvalidCastException if the resource under this key
                // holds some other type.
                swipeItemLayout.BackgroundColor = (Color)FindResource("Primary");

                StackLayout swipeItemContent = new StackLayout();
                swipeItemContent.HorizontalOptions = LayoutOptions.Start;
                swipeItemContent.BackgroundColor = (Color)FindResource("Primary");

                Image image = new Image();
                image.Source = ImageSource.FromFile("calendar40.png");
                image.HeightRequest = 24.0;
                image.WidthRequest = 24.0;
                image.Margin = new Thickness(0.0, 2.0, 0.0, 0.0);
                swipeItemContent.Children.Add(image);

                Label label = new Label();
                label.Margin = new Thickness(4.0, 0.0, 4.0, 0.0);
                label.Text = "Export zu Kalender";
                label.TextColor = Color.White;
                label.FontSize = 14.0;
                swipeItemContent.Children.Add(label);

                swipeItemLayout.Children.Add(swipeItemContent);
                swipeItemView.Content = swipeItemLayout;
                swipeItems.Add(swipeItemView);
                // The export action goes into LeftItems, so it sits on the card's left edge.
                swipeView.LeftItems = swipeItems;

                StackLayout cardLayout = new StackLayout();
                cardLayout.Margin = new Thickness(3.0);

                Frame frame = new Frame();
                frame.SetAppThemeColor(Frame.BorderColorProperty, (Color)FindResource("CardBorderColor"), (Color)FindResource("CardBorderColorDark"));
                frame.SetAppThemeColor(VisualElement.BackgroundColorProperty, (Color)FindResource("CardBackgroundColor"), (Color)FindResource("CardBackgroundColorDark"));
                frame.CornerRadius = 8.0f;
                frame.Margin = new Thickness(0.0, 0.0, 1.0, 0.0);
                // OnPlatform<bool> converts to a plain bool for the running platform. Platforms
                // other than iOS and Android get the default value, false, because no Default is
                // set.
                frame.HasShadow = new OnPlatform<bool>
                {
                    iOS = false,
                    Android = true
                };

                Grid grid = new Grid();
                grid.Margin = new Thickness(0.0);
                // The first column is a fixed 40 units for the icon. The rest is split 1:2 between
                // the name and the date/cycle column. For example, at 340 units wide (before
                // spacing), 300 remain: 100 go to the name and 200 to the date column.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40.0) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.0, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2.0, GridUnitType.Star) });
                // The first two rows take star heights by default and share the space equally. The
                // third row sizes to its content, the address.
                grid.RowDefinitions.Add(new RowDefinition());
                grid.RowDefinitions.Add(new RowDefinition());
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                Image iconImage = new Image();
                Grid.SetColumn(iconImage, 0);
                // Spanning rows 0 and 1 keeps the icon vertically centred beside both the date
                // line and the cycle line.
                Grid.SetRowSpan(iconImage, 2);
                iconImage.SetBinding(Image.SourceProperty, nameof(NextAppointment.Icon));
                iconImage.VerticalOptions = LayoutOptions.Center;
                iconImage.Aspect = Aspect.AspectFit;
                iconImage.WidthRequest = 40.0;
                // The negative top and bottom margins let the icon reach one unit past its cells.
                iconImage.Margin = new Thickness(0.0, -1.0, 0.0, -1.0);
                grid.Children.Add(iconImage);

                Label nameLabel = new Label();
                Grid.SetColumn(nameLabel, 1);
                Grid.SetRowSpan(nameLabel, 2);
                nameLabel.SetBinding(Label.TextProperty, nameof(NextAppointment.Name));
                nameLabel.Margin = new Thickness(0.0, 0.0, 0.0, 0.0);
                nameLabel.VerticalOptions = LayoutOptions.Center;
                nameLabel.LineBreakMode = LineBreakMode.NoWrap;
                nameLabel.MaxLines = 2;
                nameLabel.SetAppThemeColor(Label.TextColorProperty, (Color)FindResource("TextColorLight"), (Color)FindResource("TextColorDark"));
                // The style comes in as a dynamic resource, so later changes to ListItemTextStyle
                // reach this label. The FontSize set on the next line is a local value and wins
                // over any font size the style sets.
                nameLabel.SetDynamicResource(VisualElement.StyleProperty, "ListItemTextStyle");
                nameLabel.FontSize = 17.0;
                grid.Children.Add(nameLabel);

                Label dateLabel = new Label();
                Grid.SetRow(dateLabel, 0);
                Grid.SetColumn(dateLabel, 2);
                dateLabel.Margin = new Thickness(8.0, 0.0, 0.0, 0.0);
                dateLabel.VerticalOptions = LayoutOptions.Center;
                dateLabel.SetDynamicResource(VisualElement.StyleProperty, "ListItemTextStyle");
                dateLabel.FontSize = 15.0;
                // The date shows as the weekday name followed by day.month.year, with a two-digit
                // day and month and a four-digit year. The weekday name follows the current
                // culture.
                dateLabel.SetBinding(Label.TextProperty, new Binding(nameof(NextAppointment.ExecutionDate), stringFormat: "{0:dddd, dd.MM.yyyy}"));
                // The first colour is used in the light theme and the second in the dark theme.
                dateLabel.SetAppThemeColor(Label.TextColorProperty, Color.FromHex("#55575c"), Color.Gainsboro);
                grid.Children.Add(dateLabel);

                Label cycleLabel = new Label();
                Grid.SetRow(cycleLabel, 1);
                Grid.SetColumn(cycleLabel, 2);
                cycleLabel.Margin = new Thickness(8.0, 0.0, 0.0, 0.0);
                cycleLabel.VerticalOptions = LayoutOptions.Center;
                cycleLabel.SetDynamicResource(VisualElement.StyleProperty, "ListItemTextStyle");
                cycleLabel.FontSize = 15.0;
                cycleLabel.SetBinding(Label.TextProperty, nameof(NextAppointment.Cycle));
                cycleLabel.SetAppThemeColor(Label.TextColorProperty, Color.FromHex("#55575c"), Color.Gainsboro);
                grid.Children.Add(cycleLabel);

                Label addressLabel = new Label();
                addressLabel.SetBinding(Label.TextProperty, nameof(NextAppointment.Address));
                addressLabel.Margin = new Thickness(8.0, 0.0, 0.0, 0.0);
                Grid.SetRow(addressLabel, 2);
                Grid.SetColumn(addressLabel, 1);
                addressLabel.HorizontalOptions = LayoutOptions.End;
                // Spanning columns 1 and 2 with End alignment puts the address at the right, under
                // both the name and the date.
                Grid.SetColumnSpan(addressLabel, 2);
                // Each item decides through IsAddressVisible whether its address line is shown.
                addressLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(NextAppointment.IsAddressVisible));
                addressLabel.VerticalOptions = LayoutOptions.Center;
                addressLabel.SetDynamicResource(VisualElement.StyleProperty, "ListItemTextStyle");
                addressLabel.FontSize = 14.0;
                grid.Children.Add(addressLabel);

                frame.Content = grid;
                cardLayout.Children.Add(frame);
                swipeView.Content = cardLayout;
                return swipeView;
            }

            private object FindResource(string key)
            {
                // Elements are checked nearest first and the first match wins, so a key on a
                // closer element hides the same key further out.
                foreach (object parent in parentValues)
                {
                    if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out object value))
                    {
                        return value;
                    }
                }
                // The application's resources are consulted only after no element in parentValues
                // held the key.
                if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out object applicationValue))
                {
                    return applicationValue;
                }
                throw new KeyNotFoundException("StaticResource not found for key " + key);
            }

            /// <summary>
            /// Works the same way as FindResource but resolves names instead of resource keys. It
            /// has no application-level fallback, and any object that is not an Element is skipped.
            /// </summary>
            private object FindByName(string name)
            {
                foreach (object parent in parentValues)
                {
                    if (parent is Element element)
                    {
                        // Element.FindByName looks the name up in that element's name scope. A
                        // null result moves the search on to the next element.
                        object found = element.FindByName(name);
                        if (found != null)
                        {
                            return found;
                        }
                    }
                }
                throw new KeyNotFoundException("Can not find the object referenced by `" + name + "`");
            }
        }
    }
}
