// Stand-in for Syncfusion.SfRangeSlider.XForms (SfRangeSlider, ValueEventArgs): setting Value raises ValueChanging as a drag would.
using System;
using Xamarin.Forms;

namespace Syncfusion.SfRangeSlider.XForms
{
    /// <summary>The app's handler reads the view model, not the args.</summary>
    public class ValueEventArgs : EventArgs { }

    public class SfRangeSlider : View
    {
        public static readonly BindableProperty ValueProperty = BindableProperty.Create(nameof(Value), typeof(double), typeof(SfRangeSlider), 0d,
            BindingMode.TwoWay);

        public static readonly BindableProperty MinimumProperty = BindableProperty.Create(nameof(Minimum), typeof(double), typeof(SfRangeSlider), 0d);
        public static readonly BindableProperty MaximumProperty = BindableProperty.Create(nameof(Maximum), typeof(double), typeof(SfRangeSlider), 100d);

        /// <summary>Setting it moves the thumb as a drag would: ValueChanging follows. A bound value moves it silently.</summary>
        public double Value
        {
            get => (double)GetValue(ValueProperty);
            set { SetValue(ValueProperty, value); ValueChanging?.Invoke(this, new ValueEventArgs()); }
        }
        public double Minimum { get => (double)GetValue(MinimumProperty); set => SetValue(MinimumProperty, value); }
        public double Maximum { get => (double)GetValue(MaximumProperty); set => SetValue(MaximumProperty, value); }

        public event EventHandler<ValueEventArgs> ValueChanging;
    }
}
