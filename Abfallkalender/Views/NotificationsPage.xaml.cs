/*
 * Loads the saved waste types from preferences as JSON, puts them into the page's view model and
 * forwards page lifecycle and control events to that view model. On appearing the view model
 * receives the MyTimesOfDay control. Switch toggles and slider changes both call trySave, but
 * first set IsSelectingOneControl_DisableSaveCancelEffect: false for a switch, true for the
 * slider.
 */
using DevExpress.XamarinForms.Core;
using DevExpress.XamarinForms.Navigation;
using Syncfusion.SfRangeSlider.XForms;
using Abfallkalender.ViewModels;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Syncfusion.XForms.Buttons;
using DevExpress.XamarinForms.Editors;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Abfallkalender.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotificationsPage : ContentPage
    {
        NotificationsViewModel _viewModel;
        public NotificationsPage()
        {
            InitializeComponent();

            // With no stored key the list starts empty, so the page still opens before any waste
            // types are saved.
            List<Models.WasteType> Items = 
                Preferences.ContainsKey(PreferenceKeys.WASTE_TYPES) ?
                JsonConvert.DeserializeObject<List<Models.WasteType>>(Preferences.Get(PreferenceKeys.WASTE_TYPES, "")) :
                new List<Models.WasteType>();

            bindingContext.Items = new ObservableCollection<Models.WasteType>(Items);

            this.BindingContext = bindingContext;
            WasteTypeList.ItemTemplate = CreateWasteTypeTemplate();
            // The view model is taken from BindingContext, which is set above to the XAML's
            // view model, so this cast must come after it.
            _viewModel = (NotificationsViewModel)BindingContext;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();             
            _viewModel.OnAppearing(MyTimesOfDay);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            _viewModel.OnDisappearing();
        }
        private void SwichWasteTyp_StateChanged(object sender, SwitchStateChangedEventArgs e)
        {
            _viewModel.IsSelectingOneControl_DisableSaveCancelEffect = false;
            _viewModel.trySave();
        }

        /// <summary>
        /// This fires while the slider is still moving, so one drag can call trySave many times.
        /// </summary>
        private void rangeslider_ValueChanging(object sender, ValueEventArgs e)
        {
            _viewModel.IsSelectingOneControl_DisableSaveCancelEffect = true;
            _viewModel.trySave();
        }
    }
}
