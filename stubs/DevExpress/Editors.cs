// Stand-in for DevExpress.XamarinForms.Editors: EditBase, ItemsEditBase, ComboBoxEdit, AutoCompleteEdit (no drawing).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Input;
using Xamarin.Forms;

namespace DevExpress.XamarinForms.Editors
{
    public class EditBase : View
    {
        public static readonly BindableProperty TextColorProperty =
            BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(EditBase), Color.Default);
        public static readonly BindableProperty LabelTextProperty =
            BindableProperty.Create(nameof(LabelText), typeof(string), typeof(EditBase), null);
        public static readonly BindableProperty PlaceholderTextProperty =
            BindableProperty.Create(nameof(PlaceholderText), typeof(string), typeof(EditBase), null);
        public static readonly BindableProperty ClearIconCommandProperty =
            BindableProperty.Create(nameof(ClearIconCommand), typeof(ICommand), typeof(EditBase), null);

        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public string LabelText { get => (string)GetValue(LabelTextProperty); set => SetValue(LabelTextProperty, value); }
        public string PlaceholderText { get => (string)GetValue(PlaceholderTextProperty); set => SetValue(PlaceholderTextProperty, value); }
        /// <summary>Runs when the user taps the clear icon, after the text is emptied.</summary>
        public ICommand ClearIconCommand { get => (ICommand)GetValue(ClearIconCommandProperty); set => SetValue(ClearIconCommandProperty, value); }
    }

    /// <summary>An editor that offers the items of ItemsSource, each shown by its DisplayMember.</summary>
    public class ItemsEditBase : EditBase
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(ItemsEditBase), null);
        public static readonly BindableProperty DisplayMemberProperty =
            BindableProperty.Create(nameof(DisplayMember), typeof(string), typeof(ItemsEditBase), null);
        public static readonly BindableProperty DropDownBackgroundColorProperty =
            BindableProperty.Create(nameof(DropDownBackgroundColor), typeof(Color), typeof(ItemsEditBase), Color.Default);
        public static readonly BindableProperty DropDownItemTextColorProperty =
            BindableProperty.Create(nameof(DropDownItemTextColor), typeof(Color), typeof(ItemsEditBase), Color.Default);

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public string DisplayMember { get => (string)GetValue(DisplayMemberProperty); set => SetValue(DisplayMemberProperty, value); }
        public Color DropDownBackgroundColor { get => (Color)GetValue(DropDownBackgroundColorProperty); set => SetValue(DropDownBackgroundColorProperty, value); }
        public Color DropDownItemTextColor { get => (Color)GetValue(DropDownItemTextColorProperty); set => SetValue(DropDownItemTextColorProperty, value); }

        /// <summary>The text an item is shown with: its DisplayMember property (a dotted path is followed), else ToString().</summary>
        public string GetDisplayText(object item)
        {
            object value = item;
            if (!string.IsNullOrEmpty(DisplayMember))
            {
                foreach (string name in DisplayMember.Split('.'))
                {
                    if (value == null) break;
                    PropertyInfo property = value.GetType().GetRuntimeProperty(name);
                    value = property?.GetValue(value);
                }
            }
            return value?.ToString() ?? "";
        }

        internal int IndexOf(object item)
        {
            int i = 0;
            if (ItemsSource != null)
                foreach (object candidate in ItemsSource)
                {
                    if (Equals(candidate, item)) return i;
                    i++;
                }
            return -1;
        }

        internal object ItemAt(int index)
        {
            int i = 0;
            if (ItemsSource != null && index >= 0)
                foreach (object candidate in ItemsSource)
                    if (i++ == index) return candidate;
            return null;
        }
    }

    /// <summary>A drop-down choice. Setting SelectedItem (or SelectedIndex) acts as the user's pick:
    /// the two-way binding gets the item, then SelectionChangedCommand follows.</summary>
    public class ComboBoxEdit : ItemsEditBase
    {
        public static readonly BindableProperty SelectedItemProperty =
            BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(ComboBoxEdit), null, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((ComboBoxEdit)b).OnSelectionChanged(n));
        public static readonly BindableProperty SelectionChangedCommandProperty =
            BindableProperty.Create(nameof(SelectionChangedCommand), typeof(ICommand), typeof(ComboBoxEdit), null);

        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public ICommand SelectionChangedCommand { get => (ICommand)GetValue(SelectionChangedCommandProperty); set => SetValue(SelectionChangedCommandProperty, value); }

        /// <summary>Position of SelectedItem in ItemsSource, -1 for none; setting it selects that item.</summary>
        public int SelectedIndex { get => IndexOf(SelectedItem); set => SelectedItem = ItemAt(value); }

        void OnSelectionChanged(object item)
        {
            ICommand command = SelectionChangedCommand;
            if (command != null && command.CanExecute(item))
                command.Execute(item);
        }
    }

    /// <summary>A text box with suggestions from ItemsSource. Setting Text counts as typing (a chosen suggestion
    /// that no longer matches is dropped); setting ChosenSuggestion counts as tapping a suggestion (Text becomes
    /// its display text, then SuggestionChosenCommand runs with the item).</summary>
    public class AutoCompleteEdit : ItemsEditBase
    {
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(AutoCompleteEdit), null, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((AutoCompleteEdit)b).OnTextChanged((string)n));
        public static readonly BindableProperty ChosenSuggestionProperty =
            BindableProperty.Create(nameof(ChosenSuggestion), typeof(object), typeof(AutoCompleteEdit), null, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((AutoCompleteEdit)b).OnSuggestionChosen(n));
        public static readonly BindableProperty SuggestionChosenCommandProperty =
            BindableProperty.Create(nameof(SuggestionChosenCommand), typeof(ICommand), typeof(AutoCompleteEdit), null);

        bool choosing;

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public object ChosenSuggestion { get => GetValue(ChosenSuggestionProperty); set => SetValue(ChosenSuggestionProperty, value); }
        public ICommand SuggestionChosenCommand { get => (ICommand)GetValue(SuggestionChosenCommandProperty); set => SetValue(SuggestionChosenCommandProperty, value); }

        /// <summary>The items offered for the typed text: those whose display text contains it, ignoring case.</summary>
        public IEnumerable<object> Suggestions =>
            string.IsNullOrEmpty(Text) || ItemsSource == null ? Enumerable.Empty<object>()
            : ItemsSource.Cast<object>().Where(item => GetDisplayText(item).IndexOf(Text, StringComparison.OrdinalIgnoreCase) >= 0);

        void OnTextChanged(string text)
        {
            if (!choosing && ChosenSuggestion != null && text != GetDisplayText(ChosenSuggestion))
            {
                choosing = true; // drop the stale choice without announcing it as chosen
                ChosenSuggestion = null;
                choosing = false;
            }
        }

        void OnSuggestionChosen(object item)
        {
            if (choosing || item == null) return;
            choosing = true;
            Text = GetDisplayText(item);
            choosing = false;
            ICommand command = SuggestionChosenCommand;
            if (command != null && command.CanExecute(item))
                command.Execute(item);
        }
    }
}
