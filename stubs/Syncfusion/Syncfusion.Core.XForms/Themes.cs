// Stand-in for Syncfusion.XForms.Themes (Syncfusion.Core.XForms): the theme dictionaries App.xaml merges and App swaps.
using Xamarin.Forms;

namespace Syncfusion.XForms.Themes
{
    /// <summary>The application's root dictionary; the themes are merged into it.</summary>
    public class SyncfusionThemeDictionary : ResourceDictionary { }

    /// <summary>Dark theme; the app only adds, finds (OfType) and removes it.</summary>
    public class DarkTheme : ResourceDictionary { }

    /// <summary>Light theme; the app only adds, finds (OfType) and removes it.</summary>
    public class LightTheme : ResourceDictionary { }
}
