/*
 * Builds the start page in code: a logo header, an address label or picker, a message line, a
 * bound item list with busy indicator and an address prompt, all bound to a StartViewModel it
 * creates.
 */
using Xamarin.Forms;

using Xamarin.Forms.Xaml;
using Abfallkalender.ViewModels;
using System.Timers;
using DevExpress.XamarinForms.Editors;
using Syncfusion.SfBusyIndicator.XForms;

namespace Abfallkalender.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StartPage : ContentPage
    {
        private ComboBoxEdit MyAddressComboBox;
        private Label textLabel;
        private Label MsgLabel;
        private CollectionView collectionView;
        private SfBusyIndicator busyindicator;

        public StartPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            // BindingContext was set to a new StartViewModel in InitializeComponent, so this cast
            // holds unless something replaces it.
            base.OnAppearing();
            ((StartViewModel)BindingContext).OnAppearing();
        }

        private void InitializeComponent()
        {
            var resources = Application.Current.Resources;

            this.SetBinding(Page.TitleProperty, "Title");

            var addressToolbarItem = new ToolbarItem { Text = "Adresse" };
            addressToolbarItem.SetBinding(MenuItem.CommandProperty, "AddAddressCommand");
            ToolbarItems.Add(addressToolbarItem);

            BindingContext = new StartViewModel();

            var rootGrid = new Grid { Margin = new Thickness(0) };
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(94) });
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(100, GridUnitType.Star) });

            var logoView = new ContentView
            {
                Padding = new Thickness(0, 0, 0, 0),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 0, 0, 0),
                BackgroundColor = (Color)resources["Primary"]
            };
            logoView.Content = new Image
            {
                Source = "OFLogoT.png",
                Aspect = Aspect.AspectFill,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                WidthRequest = 300,
                HeightRequest = 69
            };
            rootGrid.Children.Add(logoView);

            var contentGrid = new Grid { Margin = new Thickness(20) };
            Grid.SetRow(contentGrid, 1);
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0) });
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(100, GridUnitType.Star) });
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            // Address row
            var addressStack = new StackLayout { Orientation = StackOrientation.Horizontal };
            Grid.SetRow(addressStack, 1);

            var homeImage = new Image
            {
                Aspect = Aspect.AspectFill,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                WidthRequest = 50,
                HeightRequest = 50
            };
            homeImage.SetOnAppTheme<ImageSource>(Image.SourceProperty, "homeB.png", "homeW.png");
            addressStack.Children.Add(homeImage);

            var addressLabel = new Label
            {
                Margin = new Thickness(4, 0, 0, 0),
                VerticalOptions = LayoutOptions.Center,
                FontSize = 19
            };
            Grid.SetRow(addressLabel, 1);
            addressLabel.SetBinding(Label.TextProperty, "Address");
            addressLabel.SetAppThemeColor(Label.TextColorProperty, Color.FromHex("#55575c"), Color.Gainsboro);
            addressLabel.SetBinding(VisualElement.IsVisibleProperty, "IsOneAddress");
            addressStack.Children.Add(addressLabel);

            MyAddressComboBox = new ComboBoxEdit
            {
                Margin = new Thickness(4, 0, 8, 0),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                LabelText = "Adresse auswählen",
                PlaceholderText = "Hier tippen um zu suchen...",
                DisplayMember = "Name"
            };
            Grid.SetRow(MyAddressComboBox, 1);
            MyAddressComboBox.SetBinding(VisualElement.IsVisibleProperty, "IsMultiAddress");
            MyAddressComboBox.SetBinding(ComboBoxEdit.SelectionChangedCommandProperty, "SelectedAddressCommand");
            MyAddressComboBox.SetBinding(ComboBoxEdit.SelectedItemProperty, "SelectedAddressItem");
            MyAddressComboBox.SetBinding(ItemsEditBase.ItemsSourceProperty, "MyAddresses");
            MyAddressComboBox.SetOnAppTheme<object>(EditBase.TextColorProperty, resources["TextColorLight"], resources["TextColorDark"]);
            MyAddressComboBox.SetOnAppTheme<object>(VisualElement.BackgroundColorProperty, resources["CardBackgroundColor"], resources["CardBackgroundColorDark"]);
            MyAddressComboBox.SetOnAppTheme<object>(ItemsEditBase.DropDownBackgroundColorProperty, resources["CardBackgroundColor"], resources["CardBackgroundColorDark"]);
            MyAddressComboBox.SetOnAppTheme<object>(ItemsEditBase.DropDownItemTextColorProperty, resources["TextColorLight"], resources["TextColorDark"]);
            addressStack.Children.Add(MyAddressComboBox);

            contentGrid.Children.Add(addressStack);

            // Next collection date row
            var messageStack = new StackLayout { Orientation = StackOrientation.Horizontal };
            Grid.SetRow(messageStack, 2);

            textLabel = new Label
            {
                Margin = new Thickness(2, 0, 0, 0),
                Text = "Ihr nächster Abfuhrtermin",
                FontSize = 15
            };
            textLabel.SetAppThemeColor(Label.TextColorProperty, Color.FromHex("#55575c"), Color.Gainsboro);
            messageStack.Children.Add(textLabel);

            MsgLabel = new Label { FontSize = 15 };
            MsgLabel.SetAppThemeColor(Label.TextColorProperty, Color.FromHex("#55575c"), Color.Gainsboro);
            MsgLabel.SetBinding(Label.TextProperty, "Msg");
            messageStack.Children.Add(MsgLabel);

            contentGrid.Children.Add(messageStack);

            // Collection dates list
            collectionView = new CollectionView { SelectionMode = Xamarin.Forms.SelectionMode.None };
            Grid.SetRow(collectionView, 3);
            collectionView.SetBinding(ItemsView.ItemsSourceProperty, "Items");
            var itemTemplateLoader = new ItemTemplateLoader();
            var itemTemplate = new DataTemplate(itemTemplateLoader.LoadDataTemplate);
            itemTemplateLoader.parentValues = new object[] { itemTemplate, collectionView, contentGrid, rootGrid, this };
            itemTemplateLoader.root = this;
            collectionView.ItemTemplate = itemTemplate;
            // The card template finds the collection view by this name.
            var nameScope = new Xamarin.Forms.Internals.NameScope();
            Xamarin.Forms.Internals.NameScope.SetNameScope(this, nameScope);
            ((Xamarin.Forms.Internals.INameScope)nameScope).RegisterName("collectionView", collectionView);
            contentGrid.Children.Add(collectionView);

            busyindicator = new SfBusyIndicator
            {
                HeightRequest = 80,
                WidthRequest = 100,
                Title = "Loading...",
                AnimationType = AnimationTypes.DoubleCircle,
                BackgroundColor = Color.Transparent,
                TextColor = (Color)resources["Primary"]
            };
            Grid.SetRow(busyindicator, 3);
            busyindicator.SetBinding(SfBusyIndicator.IsBusyProperty, "IsBusy");
            contentGrid.Children.Add(busyindicator);

            // Hint when no address is selected
            var selectAddressStack = new StackLayout { Margin = new Thickness(0, 0, 0, 160) };
            Grid.SetRow(selectAddressStack, 4);
            selectAddressStack.SetBinding(VisualElement.IsVisibleProperty, "MustSelectAddress");

            var selectAddressFrame = new Frame
            {
                CornerRadius = 8,
                Margin = new Thickness(0, 0, 1, 0),
                HasShadow = Device.RuntimePlatform == Device.Android
            };
            selectAddressFrame.SetOnAppTheme<object>(Frame.BorderColorProperty, resources["CardBorderColor"], resources["CardBorderColorDark"]);
            selectAddressFrame.SetOnAppTheme<object>(VisualElement.BackgroundColorProperty, resources["CardBackgroundColor"], resources["CardBackgroundColorDark"]);

            var frameGrid = new Grid();
            frameGrid.RowDefinitions.Add(new RowDefinition());
            frameGrid.RowDefinitions.Add(new RowDefinition());

            var hintLabel = new Label
            {
                Text = "Geben Sie hier Ihre Adresse ein, um Ihre Leerungstage anzuzeigen.",
                FontSize = 16,
                Margin = new Thickness(8, 0, 0, 0)
            };
            hintLabel.SetOnAppTheme<object>(Label.TextColorProperty, resources["TextColorLight"], resources["TextColorDark"]);
            frameGrid.Children.Add(hintLabel);

            var selectAddressButton = new Button
            {
                Margin = new Thickness(30, 10, 30, 0),
                Text = "Adresse auswählen",
                CornerRadius = 6
            };
            Grid.SetRow(selectAddressButton, 1);
            selectAddressButton.SetBinding(Button.CommandProperty, "AddAddressCommand");
            frameGrid.Children.Add(selectAddressButton);

            selectAddressFrame.Content = frameGrid;
            selectAddressStack.Children.Add(selectAddressFrame);
            contentGrid.Children.Add(selectAddressStack);

            rootGrid.Children.Add(contentGrid);

            Content = rootGrid;
        }
    }
}
