using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Abfallkalender.Models;
using Abfallkalender.Services;
using Abfallkalender.ViewModels;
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
            // The same phone is used by the second run, which must read the stored choice back.
            string phone = AppRun.NewPhone();
            // The script accepts the terms, switches on one type, sets the slider to 3 days and
            // picks the hour 07:00.
            string screen = app.Run(phone, Address("bahn", "Bahnhofstraße", "4")
                .Concat(new[] { "go Erinnerungen", "toggle AcceptSwitch", "toggle Sack/ Tonne gelb", "type rangeslider 3", "pick MyTimesOfDay 07:00" }).ToArray());

            // Before acceptance the page shows the consent switch in its off state.
            Assert.Contains("Label \"Ich stimme zu\"\n  Switch[AcceptSwitch] off", After(screen, "go Erinnerungen"));
            // the shown name goes to the server as "DSD"
            Assert.Contains("\"Days\":3,\"NotificationTime\":7,\"AppId\":\"OF\",\"WasteTypeNames\":[\"DSD\"]", app.BackendLog);

            // the stored "Sack/ Tonne gelb;", "7" and "3" are read back after a restart; switching it off cancels
            screen = app.Run(phone, "go Erinnerungen", "toggle Sack/ Tonne gelb");
            // After the restart the consent switch is gone, so the acceptance was stored along
            // with the choice.
            string shown = After(screen, "go Erinnerungen");
            Assert.Contains("Label \"Sack/ Tonne gelb\"\n    SfSwitch[SwichWasteTyp] on", shown);
            Assert.Contains("SfRangeSlider[rangeslider] value 3", shown);
            Assert.Contains("selected \"07:00\"", shown);
            Assert.DoesNotContain("AcceptSwitch", shown);
            Assert.Contains("Die Benachrichtigung wurde erfolgreich deaktiviert.", screen);
            // Once the only type is switched off, the slider is back at 1.
            Assert.Contains("SfRangeSlider[rangeslider] value 1", After(screen, "toggle Sack/ Tonne gelb"));
            Assert.Contains("Main/DeleteTokenByUniqueUserId", app.BackendLog);
            Assert.DoesNotContain("unhandled exception", screen);
        }

        [Fact]
        public void AWasteTypeLoadThatFailedIsAskedAgainOnTheNextVisit()
        {
            // The line handles each call on its own task, so the counter is raised with
            // Interlocked.
            int calls = 0;
            // && binds before ?:, so only waste-type calls raise the counter. The first of them
            // gets -1, a 500 answer; every other call passes through with no delay.
            string failingOnce = app.Line(call => call.Contains("GetAllWasteTypesFromLocation") && Interlocked.Increment(ref calls) == 1 ? -1 : 0);
            // Entries in this dictionary are applied after the fixture's defaults, so the app
            // talks to the failing line instead of the server.
            string screen = app.Run(AppRun.NewPhone(), new System.Collections.Generic.Dictionary<string, string> { ["ABFALLKALENDER_SERVER"] = failingOnce },
                Address("bahn", "Bahnhofstraße", "4").Concat(new[] { "go Erinnerungen", "go Start", "go Erinnerungen" }).ToArray());

            // The slice before the last "go Start" holds the first visit, whose waste-type load
            // failed.
            Assert.DoesNotContain("Label \"Papier\"", After(screen.Substring(0, screen.LastIndexOf("> go Start")), "go Erinnerungen"));
            Assert.Contains("Label \"Papier\"", After(screen, "go Erinnerungen"));
        }

        [Fact]
        public void AfterASecondAddressThePagesPickOneAndErinnerungenRegistersTheShownAddress()
        {
            string phone = AppRun.NewPhone();
            string screen = app.Run(phone, Address("bahn", "Bahnhofstraße", "4")
                .Concat(new[] { "go Termine", "go Erinnerungen", "toggle AcceptSwitch" }).Concat(Address("main", "Am Mainufer", "3", true))
                .Concat(new[] { "go Erinnerungen", "go Termine", "go Erinnerungen", "pick MyAddressComboBox Am Mainufer, 3",
                    "go Start", "pick MyAddressComboBox Bahnhofstraße, 4", "go Erinnerungen", "toggle Papier" }).ToArray());

            // the pages visited with one address pick theirs once there are two
            Assert.Contains("selected \"Bahnhofstraße, 4\"", After(screen, "go Termine"));
            // The output is cut at the first "go Termine" echoed after the first "Adresse wurde
            // erfasst". After then takes the last Erinnerungen screen before that point.
            Assert.Contains("selected \"Bahnhofstraße, 4\"", After(screen.Substring(0, screen.IndexOf("> go Termine\n", screen.IndexOf("Adresse wurde erfasst"))), "go Erinnerungen"));
            // the page shows Am Mainufer while Start chose Bahnhofstraße: Am Mainufer is registered
            Assert.Contains("selected \"Am Mainufer, 3\"", After(screen, "toggle Papier"));
            // The fresh phone folder holds the push token the app stored; the file is trimmed of
            // its line ending.
            string token = File.ReadAllText(Path.Combine(phone, "Abfallkalender", "push-token")).Trim();
            // The registration carries the address shown on the page, with the default of 1 day.
            Assert.Contains("{\"StreetName\":\"Am Mainufer\",\"HouseNumber\":\"3\",\"Os\":\"Android\",\"DeviceToken\":\"" + token + "\",\"Days\":1,", app.BackendLog);
            Assert.DoesNotContain("{\"StreetName\":\"Bahnhofstraße\",\"HouseNumber\":\"4\",\"Os\":\"Android\",\"DeviceToken\":\"" + token, app.BackendLog);
        }

        [Fact]
        public async Task ACancelTheServerRefusesWritesTheSavedChoiceBack()
        {
            // Xamarin.Forms is initialised before the view model is built in this process.
            Xamarin.Forms.Forms.Init(null, null);
            var data = App.DataService;
            (data.Street, data.HouseNumber, data.HouseNumberExtra, data.HouseNumberEnd, data.HouseNumberExtraEnd) = ("Am Mainufer", "5", "", "", "");
            (data.IsMultiAddress, data.AcceptedShareData, data.MyToken) = (true, "x", "refused-cancel-token");
            // The store lives on the phone set by the fixture's parameterless constructor.
            AddressService database = await AddressService.Instance;
            // The saved row holds the choice that should survive: Papier, hour 7, 3 days and its
            // guid.
            await database.SaveAddress(new LocalAddress { Street = "Am Mainufer", HouseNumber = "5", HouseNumberExtra = "", HouseNumberEnd = "", HouseNumberExtraEnd = "",
                Guid = "saved-guid", WasteTypeSelected = "Papier;", WasteHour = "7", WasteDays = "3" });
            var reminders = new NotificationsViewModel { IsMultiAddress = true };
            reminders.LoadWasteType();
            // The types load asynchronously, so the test polls for up to about 10 seconds until
            // the saved type shows as selected.
            for (int i = 0; i < 100 && !reminders.Items.Any(t => t.IsSelected); i++) Thread.Sleep(100);

            // the server holds no reminder for this token, so it refuses the delete
            reminders.Items.Single(t => t.IsSelected).IsSelected = false;
            // The cancellation is sent. The log is polled until the request with the token
            // appears, then one more second lets the app handle the refusal before the row is
            // read.
            reminders.trySave();
            for (int i = 0; i < 100 && !app.BackendLog.Contains("\"DeviceToken\":\"refused-cancel-token\""); i++) Thread.Sleep(100);
            Thread.Sleep(1000);

            var row = await database.GetOneAdressAsync(new LocalAddressMvvm { Street = "Am Mainufer", HouseNumber = "5" });
            // Comparing tuples checks all four stored values at once: after the refusal the row
            // must hold the saved choice again.
            Assert.Equal(("Papier;", "7", "3", "saved-guid"), (row.WasteTypeSelected, row.WasteHour, row.WasteDays, row.Guid));
        }

        [Fact]
        public void WithSeveralAddressesEachKeepsItsOwnChoice()
        {
            string phone = AppRun.NewPhone();
            // In the first run Am Mainufer gets Biomüll and 2 days, and Bahnhofstraße gets Papier
            // with the slider left unchanged.
            app.Run(phone, TwoAddresses().Concat(new[] { "go Erinnerungen", "toggle AcceptSwitch", "pick MyAddressComboBox Am Mainufer, 3",
                "toggle Biomüll", "type rangeslider 2", "pick MyAddressComboBox Bahnhofstraße, 4", "toggle Papier" }).ToArray());

            // The second launch opens on Bahnhofstraße, the last address picked, and then switches
            // to Am Mainufer.
            string screen = app.Run(phone, "go Erinnerungen", "pick MyAddressComboBox Am Mainufer, 3");
            string bahnhof = After(screen, "go Erinnerungen"), mainufer = After(screen, "pick MyAddressComboBox Am Mainufer, 3");
            Assert.Contains("selected \"Bahnhofstraße, 4\"", bahnhof);
            Assert.Contains("Label \"Papier\"\n    SfSwitch[SwichWasteTyp] on", bahnhof);
            // Bahnhofstraße keeps the default of 1 day, because the slider was changed only for Am
            // Mainufer.
            Assert.Contains("SfRangeSlider[rangeslider] value 1", bahnhof);
            Assert.Contains("Label \"Biomüll\"\n    SfSwitch[SwichWasteTyp] on", mainufer);
            Assert.Contains("Label \"Papier\"\n    SfSwitch[SwichWasteTyp] off", mainufer);
            Assert.Contains("SfRangeSlider[rangeslider] value 2", mainufer);
            // The registration for Am Mainufer reached the server during the first run.
            Assert.Contains("{\"StreetName\":\"Am Mainufer\",\"HouseNumber\":\"3\",\"Os\":\"Android\"", app.BackendLog);
            Assert.DoesNotContain("unhandled exception", screen);
        }
    }
}
