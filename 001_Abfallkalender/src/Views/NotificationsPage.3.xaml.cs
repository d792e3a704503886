using Newtonsoft.Json;
using System.Collections.Generic;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Abfallkalender.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotificationsPage : ContentPage
    {
        public NotificationsPage()
        {
            InitializeComponent();

            // The list comes from JSON saved under the waste-types preference key; with no saved
            // value an empty list is used, so the page still binds.
            List<Models.WasteType> Items = 
                Preferences.ContainsKey(PreferenceKeys.WASTE_TYPES) ?
                JsonConvert.DeserializeObject<List<Models.WasteType>>(Preferences.Get(PreferenceKeys.WASTE_TYPES, "")) :
                new List<Models.WasteType>();

            bindingContext.Items = Items;

            this.BindingContext = bindingContext;
        }
    }
}
