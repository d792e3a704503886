/*
 * Runs the app's WebServices singleton against a backend brought up by the shared AppRun fixture,
 * one test per group of routes. Each call gets its own cancellation source, and assertions check
 * the data the backend serves for the sample address "Bahnhofstraße 4". The token test runs its
 * calls in order: insert, read, update, read again, send, then delete twice.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Abfallkalender.Models;
using Abfallkalender.Services;
using Xunit;

namespace Abfallkalender.Tests
{
    /// <summary>The app's WebServices against the server stand-in, one test a route group.</summary>
    [Collection("app")]
    public class WebServicesTests
    {
        /// <summary>
        /// Supplied to the constructor by the test framework for the "app" collection, and read at
        /// the end for its BackendLog.
        /// </summary>
        readonly AppRun app;
        public WebServicesTests(AppRun app) { this.app = app; }

        /// <summary>
        /// Hands each call a new CancellationTokenSource that the tests never cancel.
        /// </summary>
        static CancellationTokenSource Token() => new CancellationTokenSource();

        [Fact]
        public async Task StreetsAndHouseNumbers()
        {
            var streets = await WebServices.Instance.GetStreetsAsync(Token());
            Assert.Contains(streets, s => s.Name == "Bahnhofstraße");

            var numbers = (await WebServices.Instance.GetHouseNumbersByStreetNameAsync("Bahnhofstraße", Token())).ToList();
            // An entry for a single house number leaves HouseNumberEnd null.
            Assert.Contains(numbers, n => n.HouseNumberStart == "4" && n.HouseNumberEnd == null);
            // A range such as 10b to 14 keeps its letter in HouseNumberStartExtra, apart from the
            // start number.
            Assert.Contains(numbers, n => n.HouseNumberStart == "10" && n.HouseNumberStartExtra == "b" && n.HouseNumberEnd == "14");
            // An unknown street gives an empty result, not an exception.
            Assert.Empty(await WebServices.Instance.GetHouseNumbersByStreetNameAsync("Nirgendwo", Token()));
        }

        [Fact]
        public async Task WasteTypesAndEmptyingsOfAnAddress()
        {
            // The three empty strings leave the other address parts blank; Assert.Equal on
            // sequences also checks their order.
            var types = await WebServices.Instance.GetAllWasteTypesFromLocationAsync("Bahnhofstraße", "4", "", "", "", Token());
            Assert.Equal(new[] { "Restmüll", "Papier", "DSD" }, types.Select(t => t.Name));

            var all = await WebServices.Instance.KRGetEmptyingsByStreetNameAndNumberAsync("Bahnhofstraße", "4", "", "", "", Token());
            Assert.All(all.Where(a => a.BmsWasteTypeName == "Restmüll"), a => Assert.Equal(DayOfWeek.Tuesday, a.Deadline.DayOfWeek));
            Assert.All(all, a => Assert.True(a.Deadline >= DateTime.Today));
            // Comparing the deadlines with a sorted copy of themselves proves the list already
            // comes in ascending date order.
            Assert.Equal(all.OrderBy(a => a.Deadline).Select(a => a.Deadline), all.Select(a => a.Deadline));

            var next = (await WebServices.Instance.GetNextEmptyingsFromLocationAsync("Bahnhofstraße", "4", "", "", "", Token())).ToList();
            // One next emptying per waste type, three for this address.
            Assert.Equal(3, next.Count);
            // Since the list is sorted, the first Papier entry is the earliest, which must match
            // Papier's ExecutionDate.
            Assert.Equal(all.First(a => a.BmsWasteTypeName == "Papier").Deadline, next.Single(n => n.Name == "Papier").ExecutionDate);
            Assert.Empty(await WebServices.Instance.GetNextEmptyingsFromLocationAsync("Bahnhofstraße", "99", "", "", "", Token()));
        }

        [Fact]
        public async Task MapPointsAndWasteAbc()
        {
            var types = (await WebServices.Instance.GetAllPointObjectTypesAsync(Token())).ToList();
            var points = (await WebServices.Instance.GetAllPointObjectsAsync(Token())).ToList();
            Assert.NotEmpty(points);
            Assert.All(points, p => Assert.Contains(types, t => t.ID == p.BmsPointObjectTypeId));

            var abc = (await WebServices.Instance.GetAllABCAsync(Token())).ToList();
            // The list gives IDs as strings, so the first one is parsed to an int for the lookup.
            var entry = await WebServices.Instance.GetABCTypeByIdAsync(int.Parse(abc[0].ID), Token());
            Assert.Equal(abc[0].Name, entry.Name);
            Assert.NotEmpty(entry.WasteAbcDisposalViewModelList);
        }

        [Fact]
        public async Task DeviceTokenRegistrations()
        {
            var model = new InsertDeviceTokenAppModel { StreetName = "Bahnhofstraße", HouseNumber = "4", DeviceToken = "old-token", AppId = "OF", Days = 1, NotificationTime = 6, WasteTypeNames = new[] { "Papier" } };
            Guid? id = await WebServices.Instance.InsertDeviceTokenFromAppAsync(model, Token());
            Assert.NotNull(id);
            Assert.Equal("old-token", (await WebServices.Instance.GetGenericDeviceTokenFromUniqueIdAsync(id.ToString(), Token())).DeviceToken);

            Assert.True(await WebServices.Instance.UpdateDeviceTokenMultiAddressAsync(new UpdateDeviceTokenModel { OldDeviceToken = "old-token", NewDeviceToken = "new-token" }, Token()));
            Assert.Equal("new-token", (await WebServices.Instance.GetGenericDeviceTokenFromUniqueIdAsync(id.ToString(), Token())).DeviceToken);
            Assert.True(await WebServices.Instance.TestSendNotificationAsync("new-token", "Test", "OF", Token()));

            Assert.True(await WebServices.Instance.DeleteTokenByUniqueUserIdAsync(id.ToString(), Token()));
            // A second delete of the same id returns false.
            Assert.False(await WebServices.Instance.DeleteTokenByUniqueUserIdAsync(id.ToString(), Token()));
            Assert.Contains("DeleteTokenByUniqueUserId", app.BackendLog);
        }
    }
}
