/*
 * Tests two rules without the UI. The first is how DataService.ConstructListAddress fills the
 * picker list from the default address and the saved ones. The second is how AddressService saves,
 * finds, deletes and updates addresses, matching on street, house number, extra, end number and
 * end extra.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Abfallkalender.Models;
using Abfallkalender.Services;
using Xunit;

namespace Abfallkalender.Tests
{
    /// <summary>The rules the address pages rest on: the address list with "- ALLE -", and matching saved addresses.</summary>
    [Collection("app")]
    public class AddressRulesTests
    {
        /// <summary>
        /// Name and both end parts are left empty, so every name asserted below, such as 'Am
        /// Mainufer, 4a', is built by ConstructListAddress from street, number and extra.
        /// </summary>
        static LocalAddressMvvm Address(string street, string number, string extra = "") =>
            new LocalAddressMvvm { Street = street, HouseNumber = number, HouseNumberExtra = extra, HouseNumberEnd = "", HouseNumberExtraEnd = "", Name = "" };

        /// <summary>
        /// The default address is always Bahnhofstraße 4; multi switches multi-address mode on and
        /// saved fills MyLocations in the given order.
        /// </summary>
        static DataService Data(bool multi, params LocalAddressMvvm[] saved)
        {
            var data = new DataService { Street = "Bahnhofstraße", HouseNumber = "4", HouseNumberExtra = "", HouseNumberEnd = "", HouseNumberExtraEnd = "", IsMultiAddress = multi };
            foreach (var address in saved) data.MyLocations.Add(address);
            return data;
        }

        static string[] List(DataService data)
        {
            // The list starts with a 'stale' entry that appears in no expected result, so
            // ConstructListAddress has to clear the list before filling it.
            var list = new ObservableCollection<LocalAddressMvvm> { Address("stale", "1") };
            data.ConstructListAddress(data.Street, "", "", "", "", list, false, true);
            return list.Select(a => a.Name).ToArray();
        }

        [Fact]
        public void AddressListOffersAllOnlyInMultiAddressModeUpToTheLimit()
        {
            // Saved addresses keep their order and '- ALLE -' comes last; without multi-address
            // mode and with nothing saved, only the default is listed.
            Assert.Equal(new[] { "Bahnhofstraße, 4", "Am Mainufer, 4a", "- ALLE -" }, List(Data(true, Address("Bahnhofstraße", "4"), Address("Am Mainufer", "4", "a"))));
            Assert.Equal(new[] { "Bahnhofstraße, 4" }, List(Data(false)));
            // the default address is added when the saved ones lack it
            Assert.Equal(new[] { "Am Mainufer, 4a", "Bahnhofstraße, 4", "- ALLE -" }, List(Data(true, Address("Am Mainufer", "4", "a"))));

            // 21 saved Goethestraße addresses plus the default make 22 entries, and a list this
            // long gets no '- ALLE -' entry.
            var many = Data(true, Enumerable.Range(1, 21).Select(n => Address("Goethestraße", n.ToString())).ToArray());
            Assert.DoesNotContain("- ALLE -", List(many));
        }

        [Fact]
        public async Task SavedAddressesMatchOnAllFiveParts()
        {
            // The database is shared, so every row is deleted first to keep rows from earlier
            // tests out of the checks below.
            AddressService database = await AddressService.Instance;
            await database.DeleteALLAddress();
            await database.SaveAddress(new LocalAddress { Street = "Mühlgasse", HouseNumber = "2", HouseNumberExtra = "a", HouseNumberEnd = "", HouseNumberExtraEnd = "" });
            await database.SaveAddress(new LocalAddress { Street = "Mühlgasse", HouseNumber = "2", HouseNumberExtra = "b", HouseNumberEnd = "", HouseNumberExtraEnd = "" });

            Assert.True(await database.ExistItemsAsync(new LocalAddress { Street = "Mühlgasse", HouseNumber = "2", HouseNumberExtra = "b", HouseNumberEnd = "", HouseNumberExtraEnd = "" }));
            // The two saved rows differ only in the extra. An empty extra matches neither, so the
            // extra is compared as a whole and does not act as a wildcard.
            Assert.False(await database.ExistItemsAsync(new LocalAddress { Street = "Mühlgasse", HouseNumber = "2", HouseNumberExtra = "", HouseNumberEnd = "", HouseNumberExtraEnd = "" }));
            Assert.Equal("a", (await database.GetOneAdressAsync(Address("Mühlgasse", "2", "a"))).HouseNumberExtra);

            // Deleting by all five parts removes the 'a' row and leaves the 'b' row.
            await database.DeleteAddress(Address("Mühlgasse", "2", "a"));
            Assert.Equal(new[] { "b" }, (await database.GetAllAddressAsync()).Select(a => a.HouseNumberExtra));

            // an address saved twice is kept once, and the row handed back is the one stored
            await database.SaveAddress(new LocalAddress { Street = "Mühlgasse", HouseNumber = "3", HouseNumberExtra = "", HouseNumberEnd = "", HouseNumberExtraEnd = "" });
            await database.SaveAddress(new LocalAddress { Street = "Mühlgasse", HouseNumber = "3", HouseNumberExtra = "", HouseNumberEnd = "", HouseNumberExtraEnd = "" });
            var row = await database.GetOneAdressAsync(Address("Mühlgasse", "3"));
            row.WasteTypeSelected = "Papier;";
            // UpdateAddress reports one changed row, and afterwards only one row with number 3
            // exists, so the second save added nothing.
            Assert.Equal(1, await database.UpdateAddress(row));
            Assert.Equal(new[] { "Papier;" }, (await database.GetAllAddressAsync()).Where(a => a.HouseNumber == "3").Select(a => a.WasteTypeSelected));
        }
    }
}
