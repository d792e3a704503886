/*
 * Stores the user's saved addresses as LocalAddress rows in one SQLite table and offers async
 * reads, writes and deletes on it. Every member uses one static SQLiteAsyncConnection, which the
 * constructor opens with Constants.DatabasePath and Constants.Flags. Callers get the service by
 * awaiting Instance, which builds it and creates the table before any query runs. The lookup,
 * existence and delete calls match rows on five fields: Street, HouseNumber, HouseNumberExtra,
 * HouseNumberEnd and HouseNumberExtraEnd. GetOneAdressAsync uses the delete and insert calls to
 * reduce duplicate matches to one row.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Abfallkalender.Models;
using Plugin.FirebasePushNotification;
using SQLite;


namespace Abfallkalender.Services
{
    public class AddressService
    {
        /// <summary>
        /// Static, so every instance and every method uses whichever connection the constructor
        /// opened last.
        /// </summary>
        static SQLiteAsyncConnection Database;

        public AddressService()
        {
            Database = new SQLiteAsyncConnection(Constants.DatabasePath, Constants.Flags);
        }

        /// <summary>
        /// The factory runs once, on the first await, and later awaits get the same cached task. If
        /// opening or table creation throws, the result is null, and every later await also
        /// receives that null, so callers must check for it.
        /// </summary>
        public static readonly AsyncLazy<AddressService> Instance = new AsyncLazy<AddressService>
        (
             async () =>
             {
                 try
                 {
                     var instance = new AddressService();
                     // create tables
                     await Database.CreateTableAsync<LocalAddress>();
                     return instance;


                 }
                 catch (System.Exception)
                 {
                     return null;
                 }
             }
        );

        public Task<List<LocalAddress>> GetAllAddressAsync()
        {
            // Sorts by Street, then HouseNumber, HouseNumberExtra and HouseNumberEnd;
            // HouseNumberExtraEnd is not a sort key.
            return Database.Table<LocalAddress>().OrderBy(s => s.Street).ThenBy(n => n.HouseNumber).ThenBy(ex=>ex.HouseNumberExtra).ThenBy(end=>end.HouseNumberEnd).ToListAsync();

        }

        public Task<int> GetCounterAddressAsync()
        {
            return Database.Table<LocalAddress>().CountAsync();

        }

        /// <summary>
        /// Returns true when at least one row equals LA on all five fields; an empty list gives
        /// false.
        /// </summary>
        public async Task<bool> ExistItemsAsync(LocalAddress LA)
        {
            var Result = await Database.Table<LocalAddress>().Where(s => s.Street == LA.Street && s.HouseNumber == LA.HouseNumber && s.HouseNumberExtra ==LA.HouseNumberExtra && s.HouseNumberEnd == LA.HouseNumberEnd && s.HouseNumberExtraEnd == LA.HouseNumberExtraEnd).ToListAsync();
            if (Result == null)
            {
                return false;
            }
            else
            {
                if (Result.Count == 0)
                {
                    return false;
                }
            }
            return true;

        }

//get one adress async
        public async Task<LocalAddress> GetOneAdressAsync(LocalAddressMvvm LA)
        {
            // Returns the first row that matches the five address fields, or null if none does. If
            // there are duplicates, the row is written back once after the matching rows are
            // deleted, and the written-back row is returned.
            var result = await Database.Table<LocalAddress>().Where(s => s.Street == LA.Street && s.HouseNumber == LA.HouseNumber && s.HouseNumberExtra ==LA.HouseNumberExtra && s.HouseNumberEnd == LA.HouseNumberEnd && s.HouseNumberExtraEnd == LA.HouseNumberExtraEnd).ToListAsync();
            if (result == null)
            {
                return null;
            }
            else
            {
                if (result.Count == 0)
                {
                    return null;
                }
                else
                {
                    if (result.Count == 1)
                    {
                        return result.FirstOrDefault();
                    }
                    else
                    {
                        if (result.Count > 1)
                        {
                            // The added condition tests LA.Guid, a value of the argument and not
                            // of a row, so result2 holds either all the rows in result or none of
                            // them. When LA.Guid is null, the else branch below is taken.
                            var result2 = await Database.Table<LocalAddress>().Where(s => s.Street == LA.Street && s.HouseNumber == LA.HouseNumber && s.HouseNumberExtra ==LA.HouseNumberExtra && s.HouseNumberEnd == LA.HouseNumberEnd && s.HouseNumberExtraEnd == LA.HouseNumberExtraEnd && LA.Guid != null).ToListAsync();
                            if (result2.Count > 0)
                            {
                                var Addr = result2.FirstOrDefault();
                                // DeleteAddress also removes the row held in Addr, so the insert
                                // leaves exactly one copy; for example, three duplicates become
                                // one row.
                                await DeleteAddress(LA);
                                await Database.InsertAsync(Addr);
                                return Addr;
                            }
                            else
                            {
                                var Addr = result.FirstOrDefault();
                                await DeleteAddress(LA);
                                await Database.InsertAsync(Addr);
                                return Addr;
                            }

                        }
                    }
                }
            }
            // A row that was written back is returned above, with the new Id the insert gave it.
            return result.FirstOrDefault();

        }

        public Task<int> SaveAddress(LocalAddress address)
        {
            return Database.InsertAsync(address);
        }

                public Task<int> UpdateAddress(LocalAddress address)
        {
            return Database.UpdateAsync(address);
        }

        /// <summary>
        /// Deletes every row equal to LA on the five fields; Guid and all other fields are not
        /// compared.
        /// </summary>
        public Task<int> DeleteAddress(LocalAddressMvvm LA)
        {
            return Database.Table<LocalAddress>().DeleteAsync(s => s.Street == LA.Street && s.HouseNumber == LA.HouseNumber && s.HouseNumberExtra ==LA.HouseNumberExtra && s.HouseNumberEnd == LA.HouseNumberEnd && s.HouseNumberExtraEnd == LA.HouseNumberExtraEnd);

        }

        /// <summary>
        /// Removes all rows; the table itself remains.
        /// </summary>
        public Task<int> DeleteALLAddress()
        {
            return Database.DeleteAllAsync<LocalAddress>();
        }
    }
}
