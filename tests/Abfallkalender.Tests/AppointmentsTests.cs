using System;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Abfallkalender.Tests
{
    /// <summary>
    /// Every class marked with the "app" collection shares one AppRun fixture, and xUnit does not
    /// run tests of one collection in parallel, so the shared backend log only grows by the calls
    /// of the running test.
    /// </summary>
    [Collection("app")]
    public class AppointmentsTests
    {
        /// <summary>
        /// The fixture is built once for the collection and handed in by xUnit, so all tests here
        /// use the same server process and log.
        /// </summary>
        readonly AppRun app;
        public AppointmentsTests(AppRun app) { this.app = app; }

        /// <summary>The launcher commands that choose an address on the address page; a further one is added in multi-address mode.</summary>
        internal static string[] Address(string typed, string street, string number, bool further = false) =>
            (further ? new[] { "go AddressPage", "tap Weitere Adresse" } : new[] { "tap Adresse auswählen" })
            .Concat(new[] { "type StreetEdit " + typed, "pick StreetEdit " + street, "pick HouseNumberComboBox " + number, "tap OK" }).ToArray();

        /// <summary>
        /// The first address is chosen through the start page button and the second through
        /// "Weitere Adresse" on the address page, which puts the phone into multi-address mode with
        /// two entries.
        /// </summary>
        internal static string[] TwoAddresses() => Address("bahn", "Bahnhofstraße", "4").Concat(Address("main", "Am Mainufer", "3", true)).ToArray();

        /// <summary>
        /// Unlike AppRun.After this does not stop at the next command: it runs to the end of the
        /// output. The "\n" makes the command match a whole echoed line. If the command was never
        /// echoed, LastIndexOf gives -1 and Substring throws.
        /// </summary>
        internal static string After(string screen, string command) => screen.Substring(screen.LastIndexOf("> " + command + "\n"));

        /// <summary>
        /// Regex.Escape makes characters such as "/" or "." count literally, and Matches counts
        /// non-overlapping occurrences.
        /// </summary>
        static int Count(string text, string part) => Regex.Matches(text, Regex.Escape(part)).Count;

        [Fact]
        public void TermineListsThePickupsOfTheSavedAddress()
        {
            // Run appends "quit" itself, so the script ends on the page to be read.
            string screen = app.Run(AppRun.NewPhone(), Address("bahn", "Bahnhofstraße", "4").Append("go Termine").ToArray());

            string termine = After(screen, "go Termine");
            Assert.Contains("== Termine (AppointmentsPage) ==", termine);
            // One pickup block must print its labels in this order: subject, weekday with date,
            // container size, rhythm; " *" allows for the indentation of the nested labels.
            Assert.Matches("Label \"Restmüll\"\n *Label \"Dienstag, \\d\\d\\.\\d\\d\\.\\d{4}\"\n *Label \"1100 l\"\n *Label \"wöchentlich\"", termine);
            Assert.Contains("Label \"Sack/ Tonne gelb\"", termine);
            // The trailing "&" shows that further query parameters follow the street and the start
            // number.
            Assert.Contains("GetEmptyingsByStreetNameAndNumber ?streetName=Bahnhofstraße&houseNumberStart=4&", app.BackendLog);
            Assert.DoesNotContain("unhandled exception", screen);
        }

        [Fact]
        public void KalenderShowsThePickupsByTheirMappingAndTheChosenDay()
        {
            // The range starts at 1, so today never counts even if it is a Tuesday; on a Tuesday
            // the Tuesday of the following week is chosen. Sunday is five days later.
            DateTime tuesday = Enumerable.Range(1, 7).Select(i => DateTime.Today.AddDays(i)).First(d => d.DayOfWeek == DayOfWeek.Tuesday);
            DateTime sunday = tuesday.AddDays(5);
            string screen = app.Run(AppRun.NewPhone(), Address("bahn", "Bahnhofstraße", "4")
                .Concat(new[] { "go Kalender", $"type schedule {tuesday:yyyy-MM-dd}", $"type schedule {sunday:yyyy-MM-dd}" }).ToArray());

            string month = After(screen, "go Kalender"), onTuesday = After(screen, $"type schedule {tuesday:yyyy-MM-dd}"), onSunday = After(screen, $"type schedule {sunday:yyyy-MM-dd}");
            // Each slice runs to the end of the output, so the later slices are cut off by length.
            // For example, a 900-character month slice and a 500-character Tuesday slice leave the
            // first 400 characters: the Kalender screen alone.
            month = month.Substring(0, month.Length - onTuesday.Length);
            onTuesday = onTuesday.Substring(0, onTuesday.Length - onSunday.Length);
            Assert.Matches("Label \"Di \\d\\d\\.\\d\\d\\.\\d{4}: Restmüll\"", month);   // the subject read through SubjectMapping
            // The Tuesday screen repeats the month list and adds the chosen day's own pickup, so
            // it must hold exactly one more "Restmüll" label.
            Assert.Equal(Count(month, "Label \"Restmüll\"") + 1, Count(onTuesday, "Label \"Restmüll\""));
            Assert.DoesNotContain("Heute keine Leerung", onTuesday);
            Assert.Contains("Label \"Heute keine Leerung\"", onSunday);
            Assert.DoesNotContain("unhandled exception", screen);
        }

        [Fact]
        public void EachPageKeepsItsAddressChoiceAndReloadsOnlyWhenMarked()
        {
            string phone = AppRun.NewPhone();
            // This first run only stores choices: Termine is set to all addresses, Kalender to one
            // address.
            app.Run(phone, TwoAddresses().Concat(new[] { "go Termine", "pick MyAddressComboBox - ALLE -", "go Kalender", "pick MyAddressComboBox Bahnhofstraße, 4" }).ToArray());

            // Only the log written after this point is counted below, so the first run's fetches
            // are not included.
            int logged = app.BackendLog.Length;
            // The second run is a new launcher process on the same phone, so the choices must come
            // back from the phone's storage. Only "resume" marks the pages for reload; the plain
            // return after "go Start" must not fetch again.
            string screen = app.Run(phone, "go Termine", "go Start", "go Termine", "sleep", "resume", "go Start", "go Termine", "go Kalender");

            // The last "go Start" is followed by the second Termine visit and by Kalender, and
            // this slice holds both.
            string termine = After(screen, "go Start");
            Assert.Contains("selected \"- ALLE -\" items: \"Am Mainufer, 3\" | \"Bahnhofstraße, 4\" | \"- ALLE -\"", termine);
            Assert.Contains("Label \"Am Mainufer, 3\"", termine);
            Assert.Contains("Label \"Bahnhofstraße, 4\"", termine);
            Assert.Contains("selected \"Bahnhofstraße, 4\"", After(screen, "go Kalender"));
            // "all" is fetched on the first visit and again after the app was resumed, not on a plain return
            Assert.Equal(2, Count(app.BackendLog.Substring(logged), "GetEmptyingsByStreetNameAndNumber ?streetName=Am Mainufer&"));
            Assert.DoesNotContain("unhandled exception", screen);
        }
    }
}
