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
            string screen = app.Run(AppRun.NewPhone(), "menu");

            Assert.Contains("== Meine Information (StartPage) ==", screen);
            Assert.Contains("Geben Sie hier Ihre Adresse ein", screen);
            Assert.Contains("Button \"Adresse auswählen\"", screen);
            foreach (var title in new[] { "Start", "Termine", "Kalender", "Erinnerungen", "Standorte", "Mängel melden", "Schadstoffmobil",
                "Sperrmüll", "Abfall ABC", "Infos zur Entsorgung", "Kundenservice", "Wertstoffhof", "Über uns", "Impressum" })
                Assert.Contains(" " + title + "\n", screen);
            Assert.DoesNotContain("unhandled exception", screen);
        }
    }
}
