/*
 * Android entry activity that starts Xamarin.Forms and the Firebase push plugin, then hands
 * control to the shared App.
 */
using Android.App;
using Android.OS;
using Plugin.FirebasePushNotification;

namespace Abfallkalender.Droid
{
    [Activity(Label = "Abfallkalender", Theme = "@style/MainTheme", MainLauncher = true)]
    public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Forms must be initialised before App is constructed, because the App's pages depend
            // on it.
            global::Xamarin.Forms.Forms.Init(this, savedInstanceState);
            FirebasePushNotificationManager.Initialize(this, false);
            LoadApplication(new App());
        }
    }
}
