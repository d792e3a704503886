/*
 * Shows the saved locations as a list of address cards built in code, with the page bound to an
 * AddressViewModel. The constructor sets the list's source to App.DataService.MyLocations and
 * gives it a template whose loader builds one grid per item, holding a name label and a delete
 * button. Each time the page appears, the street editor, house number combo box and OK button are
 * passed to the view model. Delete presses go through one page handler to the view model's
 * DeleteCommand. Colours and styles are looked up in the page resources first, then in the
 * application resources.
 */
using Abfallkalender.Models;
using Abfallkalender.ViewModels;
using DevExpress.XamarinForms.Editors;
using Syncfusion.XForms.Buttons;
using System;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Abfallkalender.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddressPage : ContentPage
    {
        public AddressPage()
        {
            this.InitializeComponent();

            // Initialise allDatas.
            EditAddressListView.ItemsSource = App.DataService.MyLocations;
            // The loader gets the page as root so it can search the page's resources and attach
            // the page's delete handler; the DataTemplate calls LoadDataTemplate once for each
            // card it creates.
            EditAddressListView.ItemTemplate = new DataTemplate(new ItemTemplateLoader { root = this }.LoadDataTemplate);

            var viewModel = new AddressViewModel();
            BindingContext = viewModel;

            // Runs after InitializeComponent so the XAML-generated selecteAddressList field
            // exists; the view model loads the saved addresses into this list once.
            selecteAddressList.ItemsSource = viewModel.MyAddresses;
        }

        protected override void OnAppearing()
        {
            // Runs on every appearance, so the view model receives the current editor, combo box
            // and OK button each time.
            base.OnAppearing();
            ((AddressViewModel)BindingContext).OnAppearing(StreetEdit, HouseNumberComboBox, Bt_ok);
        }

        /// <summary>
        /// The view model deletes the address bound to the card of the pressed delete button: from
        /// the lists, the database and the server.
        /// </summary>
        protected void Bt_DeleteAdddress_Clicked(Object sender, EventArgs e)
        {
            ((AddressViewModel)BindingContext).DeleteCommand.Execute(sender);
        }

        private sealed partial class ItemTemplateLoader
        {
            /// <summary>
            /// Must be set before LoadDataTemplate runs, because attaching the Clicked handler
            /// dereferences it. FindResource, by contrast, checks it for null.
            /// </summary>
            internal AddressPage root;

            // Builds one address card of the address list.
            internal object LoadDataTemplate()
            {
                Grid grid = new Grid();
                grid.Padding = new Thickness(8d);
                // Each of the two keys must resolve; otherwise FindResource throws while the card
                // is being built.
                grid.SetAppThemeColor(VisualElement.BackgroundColorProperty,
                    (Color)FindResource("CardBackgroundColor"),
                    (Color)FindResource("CardBackgroundColorDark"));
                grid.ColumnDefinitions.Add(new ColumnDefinition());
                // The first column has the default star width and takes the remaining space, while
                // the button column stays fixed at 60 units.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60) });

                Label nameLabel = new Label();
                // Binds to the Name of the card's binding context, which is the list item.
                nameLabel.SetBinding(Label.TextProperty, nameof(LocalAddressMvvm.Name));
                Grid.SetColumn(nameLabel, 0);
                nameLabel.HorizontalOptions = LayoutOptions.Start;
                nameLabel.VerticalOptions = LayoutOptions.Center;
                nameLabel.LineBreakMode = LineBreakMode.NoWrap;
                nameLabel.SetDynamicResource(VisualElement.StyleProperty, "ListItemTextStyle");
                nameLabel.SetAppThemeColor(Label.TextColorProperty,
                    (Color)FindResource("TextColorLight"),
                    (Color)FindResource("TextColorDark"));
                grid.Children.Add(nameLabel);

                SfButton deleteButton = new SfButton();
                Grid.SetColumn(deleteButton, 1);
                deleteButton.ShowIcon = true;
                deleteButton.ImageSource = ImageSource.FromFile("deleteB32.png");
                // Every card's delete button shares one handler on the page, which hands the
                // pressed button on to the view model's DeleteCommand.
                deleteButton.Clicked += root.Bt_DeleteAdddress_Clicked;
                deleteButton.BackgroundColor = Color.White;
                deleteButton.CornerRadius = new Thickness(6d);
                deleteButton.VerticalOptions = LayoutOptions.Center;
                grid.Children.Add(deleteButton);

                return grid;
            }

            private object FindResource(string key)
            {
                object value;
                // A page-level resource overrides an application resource with the same key.
                if (root != null && root.Resources != null && root.Resources.TryGetValue(key, out value))
                {
                    return value;
                }
                if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
                {
                    return value;
                }
                // Reached only when neither the page nor the application defines the key.
                throw new Xamarin.Forms.Xaml.XamlParseException("StaticResource not found for key " + key);
            }
        }
    }
}
