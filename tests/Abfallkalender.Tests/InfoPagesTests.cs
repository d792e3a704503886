/*
 * Checks pages that show fixed content or hand a link to the phone. The launcher prints "open: "
 * with each link the app asks the phone to open, prints the url of each web view, and prints the
 * popup label after a typed push. One test runs a view model inside the test process. It reaches
 * the shared server through the environment and settings repository that the fixture's
 * parameterless constructor set up.
 */
using System;
using System.Threading;
using Abfallkalender.Settings.Implementation;
using Abfallkalender.ViewModels;
using Xunit;

namespace Abfallkalender.Tests
{
    [Collection("app")]
    public class InfoPagesTests
    {
        readonly AppRun app;
        public InfoPagesTests(AppRun app) { this.app = app; }

        /// <summary>
        /// The trailing newline lets StartsWith check that this is the very first thing printed
        /// after a command.
        /// </summary>
        const string DefectReporter = "open: https://www.townhall.example/maengelmelder\n";

        [Fact]
        public void MaengelMeldenOpensTheDefectReporterOnOpeningAndFromItsButton()
        {
            string screen = app.Run(AppRun.NewPhone(), "go Mängel melden", "tap zur Brivotecer Mängelmelder-Page");

            // Split(...)[1] is the output after the command's echo. The link must come before the
            // page header, so the link is opened as the page opens, before the page is printed.
            Assert.StartsWith(DefectReporter + "== Mängel melden (DefectReporterPage) ==", screen.Split("> go Mängel melden\n")[1]);
            // Tapping the button must print the same open line again as its first output.
            Assert.StartsWith(DefectReporter, screen.Split("> tap zur Brivotecer Mängelmelder-Page\n")[1]);
        }

        [Fact]
        public void WebPagesShowTheirUrlAfterTheDelayAndTheBusyIndicatorClears()
        {
            string screen = app.Run(AppRun.NewPhone(), "go Schadstoffmobil", "go Sperrmüll", "go Infos zur Entsorgung", "go Kundenservice", "go Wertstoffhof");

            // The newline plus two spaces means the web view is the first element printed under
            // each page header.
            Assert.Contains("== Schadstoffmobil (PollutantCollection) ==\n  WebView[MyWebControl] url https://www.city.example/schadstoffmobil", screen);
            Assert.Contains("== Sperrmüll (BulkyWasteWebPage) ==\n  WebView[MyWebControl] url https://bulkywaste.example/", screen);
            Assert.Contains("== Infos zur Entsorgung (InfoPage) ==\n  WebView[MyWebControl] url https://www.brivotec.example/entsorgung", screen);
            Assert.Contains("== Kundenservice (FAQPage) ==\n  WebView[MyWebControl] url https://www.city.example/stadtservice-kundenservice", screen);
            Assert.Contains("== Wertstoffhof (OpeningHoursPage) ==\n  WebView[MyWebControl] url https://www.city-services.example/wertstoffhof", screen);
            // No screen of the whole run may still show the busy text.
            Assert.DoesNotContain("Loading...", screen);
        }

        [Fact]
        public void UeberUnsShowsTheVersionOpensTheSiteAndAReceivedPushOpensThePopup()
        {
            string screen = app.Run(AppRun.NewPhone(), "go Über uns", "tap zur Homepage", "push Hallo");

            // Cut at the next echoed command, so only the page as first shown is checked, before
            // the push.
            string page = screen.Split("> go Über uns\n")[1].Split("\n> ")[0];
            Assert.Contains("Label \"5.1\"", page);
            Assert.DoesNotContain("Eine Benachrichtigung ist angekommen", page);
            Assert.Contains("open: https://www.city.example/stadtwerke/stadtservice/Entsorgung/index.php", screen);
            // The popup label must appear only in the output after the typed push.
            Assert.Contains("Label \"Eine Benachrichtigung ist angekommen\"", screen.Split("> push Hallo\n")[1]);
        }

        /// <summary>The Test Notification button shows only on a test version (AppVersion longer than 5), so its command runs here in-process.</summary>
        [Fact]
        public void TestNotificationReachesTheServerWithTheTokenAndTheAppId()
        {
            // This sets the token on the data service in this process, which the view model reads.
            App.DataService.MyToken = "about-test-token";

            new AboutViewModel().TestSendNotificationCommand.Execute(null);

            // The command returns before its call reaches the server, so the log is polled for up
            // to about 10 seconds (100 × 100 ms).
            for (int i = 0; i < 100 && !app.BackendLog.Contains("DeviceToken=about-test-token"); i++) Thread.Sleep(100);
            Assert.Contains("/Main/SendOneTESTNotificationsMultiAddresses ?DeviceToken=about-test-token&Message=Test&AppId=OF", app.BackendLog);
        }

        [Fact]
        public void ImpressumOpensWithItsContent()
        {
            string screen = app.Run(AppRun.NewPhone(), "go Impressum");

            // The page header must be followed directly by these two labels.
            Assert.Contains("== Impressum (ImprintPage) ==\n  Label \"Impressum\"\n  Label \"Stadtwerke Brivotec, Geschäftsfeld Stadtservice, Abteilung Entsorgung\"", screen);
        }
    }
}
