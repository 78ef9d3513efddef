/*
 * Keeps a concurrent observable dictionary of database-backed items in step with storage. Each add
 * or update first writes the in-memory entry through the base class and then awaits the item's
 * SaveToDatabase. Each successful removal awaits RemoveFromDatabase on the item that was taken
 * out. The short overloads raise no ItemAdded, ItemUpdated or ItemRemoved events, while the flag
 * overloads let the caller choose. ClearAsync removes one key at a time, so the database removals
 * run in sequence.
 */
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Threading.Tasks;
using Newtonsoft.Json.Converters;
using PRIRADEX.bellatia.MobileClient.PersistentStorage.Interfaces;

namespace PRIRADEX.bellatia.MobileClient.Models
{
    public class DatabaseObjectConcurrentObservableDictionary<TKey, TValue> : ConcurrentObservableDictionary<TKey, TValue>
        where TValue : IDatabaseObject, INotifyPropertyChanged
    {
        public async Task AddOrUpdateAsync(TKey key, TValue value)
        {
            await AddOrUpdateAsync(key, value, false);
        }

        public async Task AddOrUpdateAsync(TKey key, TValue value, bool raiseEvent)
        {
            // Any event fires before the save is awaited. updatedExisting is false for a new key,
            // so SaveToDatabase receives true.
            AddOrUpdate(key, value, raiseEvent, out bool updatedExisting);

            // Save the value -- Called after assignment to try to maintain thread safety.
            await value.SaveToDatabase(!updatedExisting);
        }

        /// <summary>
        /// Removes without raising ItemRemoved.
        /// </summary>
        public async Task<bool> TryRemoveAsync(TKey key)
        {
            return await TryRemoveAsync(key, false);
        }

        public async Task<bool> TryRemoveAsync(TKey key, bool raiseRemovedEvent)
        {
            bool isRemoved = TryRemove(key, raiseRemovedEvent, out TValue item);

            if (isRemoved && item != null)
            {
                await item.RemoveFromDatabase();
            }

            return isRemoved;
        }

        public async Task ClearAsync(bool raiseRemovedEvent)
        {
            // Keys returns a snapshot copy, so removing entries inside the loop does not disturb
            // it. Keys added meanwhile are not cleared.
            foreach (TKey key in Keys)
            {
                await TryRemoveAsync(key, raiseRemovedEvent);
            }
        }
    }
}
