/*
 * Checks the start page and flyout through the launcher. Inside the test process it also checks
 * the Android activity's lifecycle: after a pause and after a resume all five page reload flags
 * are set again. The theme in the app's merged resource dictionaries must follow
 * ABFALLKALENDER_THEME, switching from light to dark across those steps.
 */
using System;
using System.Linq;
using Android.OS;
using Syncfusion.XForms.Themes;
using Xamarin.Forms;
using Xunit;

namespace Abfallkalender.Tests
{
    [Collection("app")]
    public class StartTests
    {
        readonly AppRun app;
        public StartTests(AppRun app) { this.app = app; }

        [Fact]
        public void StartShowsTheStartPageAndTheFlyoutItems()
        {
            // "menu" makes the launcher print the flyout items.
            string screen = app.Run(AppRun.NewPhone(), "menu");

            Assert.Contains("== Meine Information (StartPage) ==", screen);
            Assert.Contains("Geben Sie hier Ihre Adresse ein", screen);
            Assert.Contains("Button \"Adresse auswählen\"", screen);
            foreach (var title in new[] { "Start", "Termine", "Kalender", "Erinnerungen", "Standorte", "Mängel melden", "Schadstoffmobil",
                "Sperrmüll", "Abfall ABC", "Infos zur Entsorgung", "Kundenservice", "Wertstoffhof", "Über uns", "Impressum" })
                Assert.Contains(" " + title + "\n", screen);
            Assert.DoesNotContain("unhandled exception", screen);
        }

        [Fact]
        public void SleepAndResumeMarkThePagesForReloadAndTheThemeFollowsThePhone()
        {
            // A fresh phone keeps this in-process app's data apart from earlier tests.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", AppRun.NewPhone());
            var activity = new Droid.MainActivity();
            // The activity is created, started and resumed before its themes are read.
            Looper.Run(() => { activity.PerformCreate(null); activity.PerformStart(); activity.PerformResume(); });
            var themes = Application.Current.Resources.MergedDictionaries;
            // With no theme variable set, only the light theme is merged.
            Assert.NotEmpty(themes.OfType<LightTheme>());
            Assert.Empty(themes.OfType<DarkTheme>());

            Environment.SetEnvironmentVariable("ABFALLKALENDER_THEME", "Dark"); // the phone goes dark while the app sleeps
            foreach (Action step in new Action[] { activity.PerformPause, activity.PerformResume })
            {
                var data = App.DataService;
                // All five flags are cleared before each step, so the assertion shows that this
                // step alone set them again.
                data.NeedReloadStartPage = data.NeedReloadAppointmentsPage = data.NeedReloadCalenderPage = data.NeedReloadNotificationPage = data.NeedReloadAddressPage = false;
                Looper.Run(step);
                Assert.True(data.NeedReloadStartPage && data.NeedReloadAppointmentsPage && data.NeedReloadCalenderPage && data.NeedReloadNotificationPage && data.NeedReloadAddressPage);
            }
            // Environment variables are process-wide, so the variable is cleared to keep it from
            // reaching later tests in this process.
            Environment.SetEnvironmentVariable("ABFALLKALENDER_THEME", null);
            // After the pause and resume steps, the dark theme has replaced the light one.
            Assert.NotEmpty(themes.OfType<DarkTheme>());
            Assert.Empty(themes.OfType<LightTheme>());
        }
    }
}
