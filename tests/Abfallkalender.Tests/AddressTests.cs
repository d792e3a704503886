/*
 * Drives the whole app through AppRun scripts of taps, typing and picks, then checks the printed
 * screens and the backend log. Each test starts from an empty phone folder made by
 * AppRun.NewPhone. Running a second script on the same folder acts as a restart, which is how the
 * tests check what is kept. The shared scripts are chained, with an address chosen before another
 * is added. AppRun.After is used to look only at the output from a given step onward.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace Abfallkalender.Tests
{
    /// <summary>Start, the Start page, the address page and the push token, as a user runs them.</summary>
    [Collection("app")]
    public class AddressTests
    {
        readonly AppRun app;
        public AddressTests(AppRun app) { this.app = app; }

        /// <summary>
        /// Chooses the first address on an empty phone: a street fragment, then the suggested
        /// street, then the house number, then OK.
        /// </summary>
        internal static readonly string[] ChooseBahnhofstrasse4 =
            { "tap Adresse auswählen", "type StreetEdit bahn", "pick StreetEdit Bahnhofstraße", "pick HouseNumberComboBox 4", "tap OK" };
        /// <summary>
        /// Starts from the Adresse button and ends back on Start; every test here runs it after
        /// ChooseBahnhofstrasse4.
        /// </summary>
        internal static readonly string[] AddAmMainufer4a =
            { "tap Adresse", "tap Weitere Adresse", "type StreetEdit main", "pick StreetEdit Am Mainufer", "pick HouseNumberComboBox 4a", "tap OK", "go Start" };

        [Fact]
        public void ChosenAddressShowsItsNextPickupsAndSurvivesARestart()
        {
            string phone = AppRun.NewPhone();
            string chosen = AppRun.After(app.Run(phone, ChooseBahnhofstrasse4), "tap OK");
            Assert.Contains("(StartPage)", chosen);
            Assert.Contains("Label \"Bahnhofstraße, 4\"", chosen);
            Assert.Contains("Label \"Sack/ Tonne gelb\"", chosen);
            // The pickups carry the waste type's shown name, and the label 'DSD' must not appear.
            Assert.DoesNotContain("Label \"DSD\"", chosen);

            // Only 'show' is run on the same phone folder, and the address and its pickups come
            // back without a prompt to choose an address.
            string restarted = app.Run(phone, "show");
            Assert.Contains("Label \"Bahnhofstraße, 4\"", restarted);
            Assert.Contains("Label \"Restmüll\"", restarted);
            Assert.DoesNotContain("Adresse auswählen\"\n", restarted);
        }

        [Fact]
        public void AddressPageOffersMatchingStreetsItsNumbersAndIgnoresOkWithoutAStreet()
        {
            // One session covers several cases: OK with no street, a fragment with one match, one
            // with no match, picking a street and then clearing it.
            string output = app.Run(AppRun.NewPhone(), "tap Adresse auswählen", "tap OK", "type StreetEdit gasse", "type StreetEdit Nirgendwo",
                "type StreetEdit bahn", "pick StreetEdit Bahnhofstraße", "clear StreetEdit");
            // OK without a street leaves the address page open.
            Assert.Contains("(AddressPage)", AppRun.After(output, "tap OK"));
            Assert.Contains("suggestions: \"Mühlgasse\"\n", AppRun.After(output, "type StreetEdit gasse"));
            Assert.Contains("suggestions: \n", AppRun.After(output, "type StreetEdit Nirgendwo"));
            // House numbers include ranges, printed as 'start - end' together with their extras.
            Assert.Contains("items: \"2\" | \"4\" | \"6\" | \"8\" | \"10b - 14\" | \"16 - 20a\"", AppRun.After(output, "pick StreetEdit"));
            // the street's clear icon hides the house numbers
            Assert.DoesNotContain("HouseNumberComboBox", AppRun.After(output, "clear StreetEdit"));
            Assert.DoesNotContain("unhandled exception", output);
        }

        [Fact]
        public void FurtherAddressOffersAllMergedTheChoiceIsKeptAndDeleteRemovesOne()
        {
            string phone = AppRun.NewPhone();
            // Chooses Bahnhofstraße 4, adds Am Mainufer 4a and then selects '- ALLE -', so the
            // pickups of both addresses are shown together.
            string all = AppRun.After(app.Run(phone, ChooseBahnhofstrasse4.Concat(AddAmMainufer4a).Append("pick MyAddressComboBox - ALLE -").ToArray()), "pick");
            Assert.Contains("items: \"Am Mainufer, 4a\" | \"Bahnhofstraße, 4\" | \"- ALLE -\"", all);
            Assert.Contains("Label \"Am Mainufer, 4a\"", all);
            Assert.Contains("Label \"Bahnhofstraße, 4\"\n    Label \"", all);
            // Every date on the screen, across both addresses, must come in ascending order.
            Assert.Equal(AllDates(all).OrderBy(d => d), AllDates(all));

            string restarted = app.Run(phone, "tap Adresse", "tap deleteB32.png");
            // Looking only at the output before the first 'tap Adresse' shows that '- ALLE -' is
            // still selected right after the restart.
            Assert.Contains("selected \"- ALLE -\"", restarted.Substring(0, restarted.IndexOf("> tap Adresse")));
            Assert.Contains("items: \"Bahnhofstraße, 4\"\n", AppRun.After(restarted, "tap deleteB32.png"));
            // Deleting Am Mainufer 4a also asks the server to drop the token's registration for
            // that address.
            Assert.Contains("DeleteTokenLocationsByTokenAndAddressMultiAddress {\"StreetName\":\"Am Mainufer\",\"HouseNumber\":\"4a\"", app.BackendLog);
        }

        [Fact]
        public void AllAddressesStaySortedWhenAnEarlierReplyComesLate()
        {
            string phone = AppRun.NewPhone();
            app.Run(phone, ChooseBahnhofstrasse4.Concat(AddAmMainufer4a).Append("pick MyAddressComboBox - ALLE -").ToArray());

            // Am Mainufer is asked first, and its reply comes after Bahnhofstraße's
            string slow = app.Line(call => call.Contains("GetNextEmptyingsFromLocation?streetName=Am Mainufer") ? 1500 : 0);
            string all = app.Run(phone, new System.Collections.Generic.Dictionary<string, string> { ["ABFALLKALENDER_SERVER"] = slow }, "show");
            all = AppRun.After(all, "show");
            Assert.Contains("Label \"Am Mainufer, 4a\"", all);
            Assert.Contains("Label \"Bahnhofstraße, 4\"\n    Label \"", all);
            // The merged list stays sorted even though Bahnhofstraße's pickups arrive first.
            Assert.Equal(AllDates(all).OrderBy(d => d), AllDates(all));
        }

        [Fact]
        public void PickupExportedToTheCalendar()
        {
            string output = app.Run(AppRun.NewPhone(), ChooseBahnhofstrasse4.Append("tap Export zu Kalender").ToArray());
            Assert.Contains("calendar Kalender: Restmüll", output);
            Assert.Contains("Abfuhrtermin wurde Ihrem Kalender hinzugefügt.", output);
        }

        [Fact]
        public void RefreshedTokenIsStoredAndSwappedOnTheServer()
        {
            // As ./start.sh does, each start of the app gets a fresh server that keeps the registrations in one file.
            string phone = AppRun.NewPhone(), registrations = Path.Combine(phone, "registrations.json");
            string storage = Path.Combine(phone, "Abfallkalender", "essentials.json"), tokenFile = Path.Combine(phone, "Abfallkalender", "push-token");
            // Both runs use the same phone folder and the same registrations file, so the second
            // run sees the token the first one registered.
            using (var first = new AppRun(null, registrations))
                first.Run(phone, ChooseBahnhofstrasse4.Concat(new[] { "go Erinnerungen", "toggle AcceptSwitch", "toggle Papier" }).ToArray());
            string token = File.ReadAllText(tokenFile).Trim();
            // The phone folder serves as local application data, so this is the JSON file where
            // SecureStorage and Preferences values are kept.
            Assert.Contains("\"Token\": \"" + token + "\"", File.ReadAllText(storage));

            File.Delete(tokenFile); // the push service hands out a new token at the next start
            using var second = new AppRun(null, registrations);
            second.Run(phone, "show");
            string refreshed = File.ReadAllText(tokenFile).Trim();
            // On the next start, the server is told to swap the old token for the new one and
            // answers true. The stored token is then replaced as well.
            Assert.Contains("UpdateDeviceTokenMultiAddress {\"OldDeviceToken\":\"" + token + "\",\"NewDeviceToken\":\"" + refreshed + "\"} -> true", second.BackendLog);
            Assert.Contains("\"Token\": \"" + refreshed + "\"", File.ReadAllText(storage));
        }

        /// <summary>
        /// Takes the first dd.MM.yyyy date of each line, in screen order. Comparing the result with
        /// a sorted copy checks that the dates ascend, with ties allowed.
        /// </summary>
        static System.Collections.Generic.List<System.DateTime> AllDates(string screen) => screen.Split('\n')
            .Select(l => System.Text.RegularExpressions.Regex.Match(l, @"\d\d\.\d\d\.\d{4}"))
            .Where(m => m.Success).Select(m => System.DateTime.ParseExact(m.Value, "dd.MM.yyyy", null)).ToList();
    }
}
