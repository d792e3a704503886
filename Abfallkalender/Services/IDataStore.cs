/*
 * Declares async storage operations over T; lookup by int ID returns CurrentWasteAbcTypeViewModel
 * rather than T, while deletion takes a string ID.
 */
using Abfallkalender.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Abfallkalender.Services
{
    public interface IDataStore<T>
    {
        Task<Boolean> AddItemAsync(T item);
        Task<Boolean> UpdateItemAsync(T item);
        Task<Boolean> DeleteItemAsync(string id);
        Task<CurrentWasteAbcTypeViewModel> GetItemAsync(int id);
        Task<IEnumerable<T>> GetItemsAsync(bool forceRefresh = false);
    }
}
