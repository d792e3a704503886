// Stand-in for Syncfusion.XForms.Buttons (Syncfusion.Buttons.XForms): SfButton, SfSwitch and the switch settings the app sets.
using System;
using Xamarin.Forms;

namespace Syncfusion.XForms.Buttons
{
    /// <summary>A Xamarin.Forms Button (Clicked, Command, ImageSource come from it) with an icon switch and per-corner radii.</summary>
    public class SfButton : Button
    {
        public static readonly BindableProperty ShowIconProperty = BindableProperty.Create(nameof(ShowIcon), typeof(bool), typeof(SfButton), false);
        public static new readonly BindableProperty CornerRadiusProperty = BindableProperty.Create(nameof(CornerRadius), typeof(Thickness), typeof(SfButton), default(Thickness));

        public bool ShowIcon { get => (bool)GetValue(ShowIconProperty); set => SetValue(ShowIconProperty, value); }
        public new Thickness CornerRadius { get => (Thickness)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }
    }

    public enum VisualType { Default }

    /// <summary>Marks the settings used in the "On" visual state.</summary>
    public sealed class OnState { }

    /// <summary>Marks the settings used in the "Off" visual state.</summary>
    public sealed class OffState { }

    public class SwitchSettings : BindableObject
    {
        public static readonly BindableProperty ThumbColorProperty = BindableProperty.Create(nameof(ThumbColor), typeof(Color), typeof(SwitchSettings), Color.Default);
        public static readonly BindableProperty TrackColorProperty = BindableProperty.Create(nameof(TrackColor), typeof(Color), typeof(SwitchSettings), Color.Default);

        public Color ThumbColor { get => (Color)GetValue(ThumbColorProperty); set => SetValue(ThumbColorProperty, value); }
        public Color TrackColor { get => (Color)GetValue(TrackColorProperty); set => SetValue(TrackColorProperty, value); }
    }

    /// <summary>Colors of the default switch look in the state T (OnState or OffState).</summary>
    public class DefaultSwitchSettings<T> : SwitchSettings { }

    /// <summary>The app's handlers read the switch's BindingContext, not the args.</summary>
    public class SwitchStateChangedEventArgs : EventArgs { }

    /// <summary>
    /// On/off switch. Setting IsOn (by code, a binding or a touch) raises StateChanged and moves the switch to its "On" or "Off" visual state, whose setters apply SwitchSettings.
    /// </summary>
    public class SfSwitch : View
    {
        public static readonly BindableProperty IsOnProperty = BindableProperty.Create(nameof(IsOn), typeof(bool), typeof(SfSwitch), false,
            BindingMode.TwoWay, propertyChanged: (b, o, n) => ((SfSwitch)b).OnStateChanged((bool)n));
        public static readonly BindableProperty VisualTypeProperty = BindableProperty.Create(nameof(VisualType), typeof(VisualType), typeof(SfSwitch), VisualType.Default);
        public static readonly BindableProperty SwitchSettingsProperty = BindableProperty.Create(nameof(SwitchSettings), typeof(SwitchSettings), typeof(SfSwitch), null);

        public bool IsOn { get => (bool)GetValue(IsOnProperty); set => SetValue(IsOnProperty, value); }
        public VisualType VisualType { get => (VisualType)GetValue(VisualTypeProperty); set => SetValue(VisualTypeProperty, value); }
        public SwitchSettings SwitchSettings { get => (SwitchSettings)GetValue(SwitchSettingsProperty); set => SetValue(SwitchSettingsProperty, value); }

        public event EventHandler<SwitchStateChangedEventArgs> StateChanged;

        void OnStateChanged(bool isOn)
        {
            ChangeVisualState();
            StateChanged?.Invoke(this, new SwitchStateChangedEventArgs());
        }

        protected override void ChangeVisualState()
        {
            base.ChangeVisualState();
            VisualStateManager.GoToState(this, IsOn ? "On" : "Off");
        }
    }
}
