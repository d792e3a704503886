using Abfallkalender.Models;
using Abfallkalender.Themes;
using Abfallkalender.ViewModels;
using DevExpress.XamarinForms.Editors;
using Syncfusion.XForms.Buttons;
using System;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Abfallkalender.Views
{
    [Xamarin.Forms.Xaml.XamlFilePath("Views\\AddressPage.xaml")]
    public partial class AddressPage : ContentPage
    {
        public AddressPage()
        {
            this.InitializeComponent();

            // Initialise allDatas.
            EditAddressListView.ItemsSource = MainPage.MyAddresses;

            // check ownCalendar
            if (MainPage.IsLocalCalendarImport)
            {
                Sw_OwnCalendar.IsToggled = true;
            }

            // Edit mode is set before the alert settings check and before binding, so the bound
            // view model starts in its final state.
            var viewModel = new EditAddressViewModel();
            viewModel.Mode = ViewModel.EMode.Edit;
            viewModel.CheckWhichAlertSettingsConfigurationIsUsed();
            BindingContext = viewModel;
        }

        protected async void Bt_DeleteAdddress_Clicked(Object sender, EventArgs e)
        {
            SfButton button = (SfButton)sender;
            Grid grid = (Grid)button.Parent;

            // The handler depends on the card layout built in LoadDataTemplate: the sender's
            // parent is the card grid and its first child is the name label, so reordering the
            // card's children breaks this cast.
            Label addressLabel = (Label)grid.Children[0];

            // Delete from database.
            // If nothing selected delete all.
            if (addressLabel.Text == " ")
            {
                SQLite.SQLiteAsyncConnection conn = new SQLite.SQLiteAsyncConnection(Util.SqlDb.DB_PATH);
                await conn.ExecuteAsync("DELETE from LocalAddressMvvm");
                // The page is popped before saving, so the save runs after navigation has already
                // left this page.
                await Navigation.PopAsync();
                // Saving the remaining set only happens when AutoDeleteOrphanAddresses is on;
                // otherwise the deletion is not followed by a save.
                if (AbfallkalenderSettings.AutoDeleteOrphanAddresses)
                {
                    (App.Current as App).OnSave(new System.Threading.CancellationTokenSource().Token);
                }
            }
            else
            {
                // The address is looked up by its displayed name, so the name shown on the card
                // must match the stored name.
                LocalAddressMvvm toDelete = Service.SqlDb.GetLocalSpecificAddress(addressLabel.Text);

                // CancellationTokenSource to cancel if you need executing while.
                System.Threading.CancellationTokenSource cancellationTokenSource = new System.Threading.CancellationTokenSource();
                (App.Current as App).OnRemoveAddress(toDelete);

                if (AbfallkalenderSettings.AutoDeleteOrphanAddresses)
                {
                    (App.Current as App).OnSave(cancellationTokenSource.Token);
                }
            }
        }

        private sealed partial class g
        {
            // Builds one address card of the address list.
            internal object LoadDataTemplate()
            {
                Grid grid = new Grid();
                grid.Padding = new Thickness(8d);
                grid.SetAppThemeColor(VisualElement.BackgroundColorProperty,
                    (Color)FindResource("CardBackgroundColor"),
                    (Color)FindResource("CardBackgroundColorDark"));
                grid.ColumnDefinitions.Add(new ColumnDefinition());
                // The first column takes the remaining width for the name and the second is fixed
                // at 60 for the delete button.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60) });

                Label nameLabel = new Label();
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
                // Every card's delete button shares one handler on the page, which finds the
                // address through the button's parent grid.
                deleteButton.Clicked += root.Bt_DeleteAdddress_Clicked;
                deleteButton.BackgroundColor = Color.White;
                deleteButton.CornerRadius = new Thickness(6d);
                deleteButton.VerticalOptions = LayoutOptions.Center;
                grid.Children.Add(deleteButton);

                return grid;
            }

            /// <summary>
            /// Page resources take precedence over application resources; a key found in neither
            /// throws instead of returning null.
            /// </summary>
            private object FindResource(string key)
            {
                object value;
                if (root != null && root.Resources != null && root.Resources.TryGetValue(key, out value))
                {
                    return value;
                }
                if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
                {
                    return value;
                }
                throw new Xamarin.Forms.Xaml.XamlParseException("StaticResource not found for key " + key);
            }
        }
    }
}
