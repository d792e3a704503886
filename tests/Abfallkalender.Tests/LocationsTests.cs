using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Abfallkalender.Tests
{
    [Collection("app")]
    public class LocationsTests
    {
        readonly AppRun app;
        public LocationsTests(AppRun app) { this.app = app; }

        /// <summary>The map part of the Standorte page (the filter list follows it).</summary>
        static string Map(string page) => page.Split("ListView[listView]")[0];
        /// <summary>
        /// Entries of the filter list are not counted because only the map part is searched.
        /// </summary>
        static int Markers(string page) => Regex.Matches(Map(page), "marker at ").Count;

        [Fact]
        public void StandorteShowsEachPointAsAMarkerFiltersByTypeNavigatesAndCentresOnTheUser()
        {
            // The launcher runs with a German locale, so the position "50.1,8.7" given here is
            // printed with decimal commas as "50,1; 8,7".
            string screen = app.Run(AppRun.NewPhone(), new Dictionary<string, string> { ["ABFALLKALENDER_LOCATION"] = "50.1,8.7" },
                "go Standorte", "tap Filter", "toggle Ch_Type", "tap Navigation");

            string map = AppRun.After(screen, "go Standorte"), filtered = AppRun.After(screen, "toggle Ch_Type");
            Assert.Contains("SfMaps[Maps] centre 50,1; 8,7", map);
            // Six markers match the six points the log reports as served.
            Assert.Equal(6, Markers(map));
            Assert.Contains("marker at 50,1012; 8,7851\"\n    Label \"Glascontainer\"", map);
            Assert.Contains("CheckBox[Ch_Type] off", filtered);
            // Switching the Ch_Type box off halves the markers from 6 to 3 and removes every
            // Glascontainer label from the map.
            Assert.Equal(3, Markers(filtered));
            Assert.DoesNotContain("Glascontainer", Map(filtered));
            // The navigation link uses a point's coordinates rather than the user's position.
            Assert.Contains("open: geo:50.0988,8.7869?q=50.0988,8.7869(Gesetzte%20Markierung)", AppRun.After(screen, "tap Navigation"));
            Assert.Contains("Webservice/GetAllPointObjectTypes  -> 3 items", app.BackendLog);
            Assert.Contains("Webservice/GetAllPointObjects  -> 6 items", app.BackendLog);
        }

        [Fact]
        public void MarkersLoadInBatchesUpTo724AndTheTypeFilterReachesEveryBatchAndFindMeFallsBackToTheDefaultPoint()
        {
            // 800 points, types 1 and 2 alternating: batches of 4, then 80 each, stop once Start passes 700.
            string points = string.Join(",", Enumerable.Range(1, 800).Select(i =>
                $"{{\"id\":{i},\"type\":{i % 2 + 1},\"name\":\"P{i}\",\"lat\":{50 + i / 10000.0:0.0000},\"lon\":8.7,\"remark\":\"\"}}"));
            // The data file lives in its own fresh temp folder, so the shared server's data is not
            // touched.
            string data = Path.Combine(AppRun.NewPhone(), "points.json");
            // Every other list is left empty, so only the two point types and the points
            // themselves are served.
            File.WriteAllText(data, "{\"wasteTypes\":[],\"streets\":[],\"wasteAbc\":[],"
                + "\"pointTypes\":[{\"id\":1,\"name\":\"Glascontainer\"},{\"id\":2,\"name\":\"Altkleidercontainer\"}],\"points\":[" + points + "]}");
            using var big = new AppRun(data);

            // An empty location gives the app no user position, so the map must use the fallback
            // centre checked below.
            string screen = big.Run(AppRun.NewPhone(), new Dictionary<string, string> { ["ABFALLKALENDER_LOCATION"] = "" },
                "go Standorte", "tap Filter", "toggle Ch_Type");

            string map = AppRun.After(screen, "go Standorte");
            Assert.Contains("SfMaps[Maps] centre 50,09927; 8,7892", map);
            // Batches of 4, 84, 164 and onward up to 724 are loaded: 4 + 9 × 80 = 724, and loading
            // stops there.
            Assert.Equal(724, Markers(map));
            // Point i lies at latitude 50 + i/10000, so point 724 is the last one shown and point
            // 725 is never loaded.
            Assert.Contains("marker at 50,0724; 8,7", map);
            Assert.DoesNotContain("marker at 50,0725; 8,7", map);
            // Types alternate by i % 2 + 1, so half of the 724 loaded markers, 362, remain. This
            // shows that the filter applies to every batch, not only the first.
            Assert.Equal(362, Markers(AppRun.After(screen, "toggle Ch_Type")));
        }
    }
}
