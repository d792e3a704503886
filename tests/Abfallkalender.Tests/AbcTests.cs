/*
 * Checks the waste A–Z page in two ways. The first test drives the app with a typed script through
 * the shared AppRun and then reads the printed screens and the backend log. The second test feeds
 * search texts straight to ABCViewModel.FilterItems. The script test compares text only, so the
 * order of labels and the '>' that starts the next echoed step are part of what it checks.
 */
using System.Linq;
using Abfallkalender.Models;
using Abfallkalender.ViewModels;
using Xamarin.Forms;
using Xunit;

namespace Abfallkalender.Tests
{
    /// <summary>
    /// xUnit runs tests that share a collection one after another, never in parallel.
    /// </summary>
    [Collection("app")]
    public class AbcTests
    {
        readonly AppRun app;
        public AbcTests(AppRun app) { this.app = app; }

        [Fact]
        public void AbfallAbcListsFiltersAndShowsAnEntryWithItsDisposalLinks()
        {
            string screen = app.Run(AppRun.NewPhone(), "go Abfall ABC", "type SearchText bat", "tap Batterien", "tap Rücknahmebox", "tap Wertstoffhof");

            Assert.Contains("Label \"Altöl\"\n    Label \"Batterien\"\n    Label \"Bauschutt\"", screen);
            // The '>' right after Batterien is where the next echoed step begins, so Batterien is
            // the only row left after typing 'bat'.
            Assert.Contains("SearchBar[SearchText] \"bat\" placeholder \"Suchen...\"\n  CollectionView[ItemsListView]\n    Label \"Batterien\"\n>", screen);
            Assert.Contains("== Abfall ABC (ABCItemDetailPage) ==", screen);
            Assert.Contains("Label \"<p>Batterien gehören nicht in den Hausmüll.</p>\"", screen);
            Assert.Contains("Label \"Rücknahmebox im Handel\"\n    Label \"Wertstoffhof\"", screen);
            // Rücknahmebox has no link and raises this alert, while Wertstoffhof's link is opened
            // and printed as 'open:' with its uri.
            Assert.Contains("alert: Abfallkalender: Es ist kein Link verfügbar", screen);
            Assert.Contains("open: https://www.stadt.example/abfall/wertstoffhof", screen);
            // The whole list is fetched once with 7 items, and the detail is fetched by id, here
            // 2.
            Assert.Contains("Webservice/GetAllWasteAbcTypes  -> 7 items", app.BackendLog);
            Assert.Contains("Webservice/GetWasteAbcTypeById ?wasteAbcTypeId=2 ->", app.BackendLog);
        }

        [Fact]
        public void FilterKeepsShownEntriesInPlaceAppendsReturningOnesAndAnEmptySearchRestoresTheOrder()
        {
            var abc = new ABCViewModel();
            foreach (var name in new[] { "Altöl", "Batterien", "Glas", "Zeitungen" })
            {
                var item = new Item { ID = name, Name = name };
                abc.OriginalSourceItems.Add(item);
                abc.Items.Add(item);
            }
            string Filter(string text)
            {
                abc.FilterItems(null, new TextChangedEventArgs("", text));
                return string.Join(",", abc.Items.Select(i => i.Name));
            }

            Assert.Equal("Batterien", Filter("BAT"));
            // Trace: after 'BAT', only Batterien is shown, so the match ignores case. With 'a',
            // Batterien stays first and Altöl and Glas are appended in their original order.
            // Zeitungen has no 'a' and stays out. Passing null then gives back all four in the
            // order of OriginalSourceItems.
            Assert.Equal("Batterien,Altöl,Glas", Filter("a"));
            Assert.Equal("", Filter("xyz"));
            Assert.Equal("Altöl,Batterien,Glas,Zeitungen", Filter(null));
        }
    }
}
