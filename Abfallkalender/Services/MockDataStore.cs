using Abfallkalender.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Abfallkalender.Services
{
    /// <summary>
    /// The waste-ABC store: the entries come from the Webservice and are kept in memory.
    /// </summary>
    public class MockDataStore : IDataStore<Item>
    {
        readonly List<Item> items = new List<Item>();

        public async Task<bool> AddItemAsync(Item item)
        {
            items.Add(item);
            return await Task.FromResult(true);
        }

        public async Task<bool> UpdateItemAsync(Item item)
        {
            var oldItem = items.FirstOrDefault(arg => arg.ID == item.ID);
            items.Remove(oldItem);
            items.Add(item);
            return await Task.FromResult(true);
        }

        public async Task<bool> DeleteItemAsync(string id)
        {
            var oldItem = items.FirstOrDefault(arg => arg.ID == id);
            items.Remove(oldItem);
            return await Task.FromResult(true);
        }

        public async Task<CurrentWasteAbcTypeViewModel> GetItemAsync(int id)
        {
            return await WebServices.Instance.GetABCTypeByIdAsync(id, ConnectionTester.Instance.tokenSource);
        }

        /// <summary>
        /// Loads from the server when forced or when nothing is held yet; null when the server fails.
        /// </summary>
        public async Task<IEnumerable<Item>> GetItemsAsync(bool forceRefresh = false)
        {
            if (forceRefresh || items.Count == 0)
            {
                var loaded = await WebServices.Instance.GetAllABCAsync(ConnectionTester.Instance.tokenSource);
                if (loaded == null)
                {
                    return null;
                }
                items.Clear();
                items.AddRange(loaded);
            }
            return items;
        }
    }
}
