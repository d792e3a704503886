using System.Linq;
using Xunit;
using static Abfallkalender.Tests.AppointmentsTests;

namespace Abfallkalender.Tests
{
    [Collection("app")]
    public class NotificationsTests
    {
        readonly AppRun app;
        public NotificationsTests(AppRun app) { this.app = app; }

        [Fact]
        public void ErinnerungenRegistersTheChoiceShowsItAfterARestartAndCancels()
        {
            string phone = AppRun.NewPhone();
            string screen = app.Run(phone, Address("bahn", "Bahnhofstraße", "4")
                .Concat(new[] { "go Erinnerungen", "toggle AcceptSwitch", "toggle Sack/ Tonne gelb", "type rangeslider 3", "pick MyTimesOfDay 07:00" }).ToArray());

            Assert.Contains("Label \"Ich stimme zu\"\n  Switch[AcceptSwitch] off", After(screen, "go Erinnerungen"));
            // the shown name goes to the server as "DSD"
            Assert.Contains("\"Days\":3,\"NotificationTime\":7,\"AppId\":\"OF\",\"WasteTypeNames\":[\"DSD\"]", app.BackendLog);

            // the stored "Sack/ Tonne gelb;", "7" and "3" are read back after a restart; switching it off cancels
            screen = app.Run(phone, "go Erinnerungen", "toggle Sack/ Tonne gelb");
            string shown = After(screen, "go Erinnerungen");
            Assert.Contains("Label \"Sack/ Tonne gelb\"\n    SfSwitch[SwichWasteTyp] on", shown);
            Assert.Contains("SfRangeSlider[rangeslider] value 3", shown);
            Assert.Contains("selected \"07:00\"", shown);
            Assert.DoesNotContain("AcceptSwitch", shown);
            Assert.Contains("Die Benachrichtigung wurde erfolgreich deaktiviert.", screen);
            Assert.Contains("SfRangeSlider[rangeslider] value 1", After(screen, "toggle Sack/ Tonne gelb"));
            Assert.Contains("Main/DeleteTokenByUniqueUserId", app.BackendLog);
            Assert.DoesNotContain("unhandled exception", screen);
        }

        [Fact]
        public void WithSeveralAddressesEachKeepsItsOwnChoice()
        {
            string phone = AppRun.NewPhone();
            app.Run(phone, TwoAddresses().Concat(new[] { "go Erinnerungen", "toggle AcceptSwitch", "pick MyAddressComboBox Am Mainufer, 3",
                "toggle Biomüll", "type rangeslider 2", "pick MyAddressComboBox Bahnhofstraße, 4", "toggle Papier" }).ToArray());

            string screen = app.Run(phone, "go Erinnerungen", "pick MyAddressComboBox Am Mainufer, 3");
            string bahnhof = After(screen, "go Erinnerungen"), mainufer = After(screen, "pick MyAddressComboBox Am Mainufer, 3");
            Assert.Contains("selected \"Bahnhofstraße, 4\"", bahnhof);
            Assert.Contains("Label \"Papier\"\n    SfSwitch[SwichWasteTyp] on", bahnhof);
            Assert.Contains("SfRangeSlider[rangeslider] value 1", bahnhof);
            Assert.Contains("Label \"Biomüll\"\n    SfSwitch[SwichWasteTyp] on", mainufer);
            Assert.Contains("Label \"Papier\"\n    SfSwitch[SwichWasteTyp] off", mainufer);
            Assert.Contains("SfRangeSlider[rangeslider] value 2", mainufer);
            Assert.Contains("{\"StreetName\":\"Am Mainufer\",\"HouseNumber\":\"3\",\"Os\":\"Android\"", app.BackendLog);
            Assert.DoesNotContain("unhandled exception", screen);
        }
    }
}
