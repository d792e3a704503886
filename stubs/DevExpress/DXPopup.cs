// Stand-in for DevExpress.XamarinForms.Popup.DXPopup: its content is shown (IsVisible) while IsOpen is true.
using Xamarin.Forms;

namespace DevExpress.XamarinForms.Popup
{
    public class DXPopup : ContentView
    {
        public static readonly BindableProperty IsOpenProperty =
            BindableProperty.Create(nameof(IsOpen), typeof(bool), typeof(DXPopup), false, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((DXPopup)b).IsVisible = (bool)n);

        public DXPopup() { IsVisible = false; }

        /// <summary>Opens or closes the popup; closing it (as a tap outside would) goes back through the two-way binding.</summary>
        public bool IsOpen { get => (bool)GetValue(IsOpenProperty); set => SetValue(IsOpenProperty, value); }
    }
}
