// Stand-in for Syncfusion.SfNavigationDrawer.XForms (SfNavigationDrawer, Position): main content always shown, drawer content shown while open.
using Xamarin.Forms;

namespace Syncfusion.SfNavigationDrawer.XForms
{
    /// <summary>
    /// Syncfusion's Position also has Top and Bottom; only the two sides exist here.
    /// </summary>
    public enum Position { Left, Right }

    public class SfNavigationDrawer : Xamarin.Forms.ContentView
    {
        public static readonly BindableProperty ContentViewProperty = BindableProperty.Create(nameof(ContentView), typeof(View), typeof(SfNavigationDrawer), null,
            propertyChanged: (b, o, n) => ((SfNavigationDrawer)b).Arrange());
        public static readonly BindableProperty DrawerContentViewProperty = BindableProperty.Create(nameof(DrawerContentView), typeof(View), typeof(SfNavigationDrawer), null,
            propertyChanged: (b, o, n) => ((SfNavigationDrawer)b).Arrange());
        public static readonly BindableProperty IsOpenProperty = BindableProperty.Create(nameof(IsOpen), typeof(bool), typeof(SfNavigationDrawer), false,
            BindingMode.TwoWay, propertyChanged: (b, o, n) => ((SfNavigationDrawer)b).Arrange());
        public static readonly BindableProperty PositionProperty = BindableProperty.Create(nameof(Position), typeof(Position), typeof(SfNavigationDrawer), Position.Left);
        public static readonly BindableProperty DrawerHeaderHeightProperty = BindableProperty.Create(nameof(DrawerHeaderHeight), typeof(double), typeof(SfNavigationDrawer), 0d);
        public static readonly BindableProperty DrawerHeightProperty = BindableProperty.Create(nameof(DrawerHeight), typeof(double), typeof(SfNavigationDrawer), -1d);

        public View ContentView { get => (View)GetValue(ContentViewProperty); set => SetValue(ContentViewProperty, value); }
        public View DrawerContentView { get => (View)GetValue(DrawerContentViewProperty); set => SetValue(DrawerContentViewProperty, value); }
        public bool IsOpen { get => (bool)GetValue(IsOpenProperty); set => SetValue(IsOpenProperty, value); }
        public Position Position { get => (Position)GetValue(PositionProperty); set => SetValue(PositionProperty, value); }
        public double DrawerHeaderHeight { get => (double)GetValue(DrawerHeaderHeightProperty); set => SetValue(DrawerHeaderHeightProperty, value); }
        public double DrawerHeight { get => (double)GetValue(DrawerHeightProperty); set => SetValue(DrawerHeightProperty, value); }

        /// <summary>Opens a closed drawer and closes an open one.</summary>
        public void ToggleDrawer() => IsOpen = !IsOpen;

        readonly StackLayout panes = new StackLayout();

        public SfNavigationDrawer() { Content = panes; }

        // The drawer pane follows the main pane in the tree and is part of it only while open.
        void Arrange()
        {
            panes.Children.Clear();
            if (ContentView != null) panes.Children.Add(ContentView);
            // Position, DrawerHeaderHeight and DrawerHeight are never read, and the open drawer is
            // stacked below the main view rather than sliding over it from the chosen side as in
            // Syncfusion.
            if (IsOpen && DrawerContentView != null) panes.Children.Add(DrawerContentView);
        }
    }
}
