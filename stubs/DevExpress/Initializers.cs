// Stand-in for the DevExpress XAML schema mappings and the Initializer.Init() entry points (nothing to register here).
using Xamarin.Forms;

[assembly: XmlnsDefinition("http://schemas.devexpress.com/xamarin/2014/forms/editors", "DevExpress.XamarinForms.Editors")]
[assembly: XmlnsDefinition("http://schemas.devexpress.com/xamarin/2014/forms/collectionview", "DevExpress.XamarinForms.CollectionView")]
[assembly: XmlnsDefinition("http://schemas.devexpress.com/xamarin/2014/forms/popup", "DevExpress.XamarinForms.Popup")]

namespace DevExpress.XamarinForms.Editors
{
    public static class Initializer { public static void Init() { } }
}

namespace DevExpress.XamarinForms.CollectionView
{
    public static class Initializer { public static void Init() { } }
}

namespace DevExpress.XamarinForms.Navigation
{
    public static class Initializer { public static void Init() { } }
}

namespace DevExpress.XamarinForms.Core
{
    // The app only imports this namespace (NotificationsPage); a namespace needs a type to exist.
    public static class Initializer { }
}
