using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using Newtonsoft.Json.Converters;

namespace PRIRADEX.bellatia.MobileClient.Models
{
    /// <summary>
    /// Coding guidelines are unfortunately not matching the naming conventions used for C#. This class is an exception!
    /// To keep it consistent with the dictionary class itself, the naming follows the same conventions.
    /// </summary>
    public class ConcurrentObservableDictionary<TKey, TValue> : ConcurrentDictionary<TKey, TValue>
        where TValue : INotifyPropertyChanged
    {
        /// <summary>
        /// Called after a new <see cref="TValue"/> is added to the dictionary.
        /// </summary>
        public event EventHandler<TValue> ItemAdded;
        /// <summary>
        /// Called after an existing <see cref="TValue"/> has been updated in the dictionary.
        /// </summary>
        public event EventHandler<TValue> ItemUpdated;
        /// <summary>
        /// Called after a <see cref="TValue"/> has been removed from to the dictionary.
        /// </summary>
        public event EventHandler<TValue> ItemRemoved;

        /// <summary>
        /// Gets the <see cref="TValue"/> with the given <see cref="TKey"/>, or adds or updates it.
        /// </summary>
        /// <param name="key">The key of the <see cref="TValue"/>.</param>
        public new TValue this[TKey key]
        {
            get => base[key];
            // Routes through the event-raising AddOrUpdate, so indexer assignment raises ItemAdded
            // or ItemUpdated, unlike the base indexer.
            set => AddOrUpdate(key, value);
        }

        /// <summary>
        /// Add or update the <see cref="TValue"/> with the given <see cref="TKey"/> in this dictionary.
        /// </summary>
        /// <param name="key">The key of the <see cref="TValue"/> to add or update.</param>
        /// <param name="value">The <see cref="TValue"/> that should replace the current value.</param>
        public void AddOrUpdate(TKey key, TValue value)
        {
            // Public overload that always raises events; the result of the update check is
            // discarded.
            AddOrUpdate(key, value, true, out bool _);
        }

        /// <summary>
        /// Tries to remove the <see cref="TValue"/> with the given <see cref="TKey"/> from this dictionary.
        /// </summary>
        /// <param name="key">The key to remove.</param>
        /// <returns>true if removed</returns>
        public bool TryRemove(TKey key)
        {
            // Public overload that always raises ItemRemoved on success.
            return TryRemove(key, true, out TValue _);
        }

        /// <summary>
        /// Events run on the calling thread after the value is stored, so handlers see the new
        /// value in the dictionary.
        /// </summary>
        protected void AddOrUpdate(TKey key, TValue value, bool raiseEvents, out bool isUpdated)
        {
            // The check and the write are two separate steps, so a concurrent add between them can
            // make an add be reported as an update or the other way round.
            isUpdated = ContainsKey(key);

            // The update factory ignores the current value, so the given value always replaces it.
            AddOrUpdate(key, value, (currentKey, currentValue) => value);

            if (!raiseEvents)
            {
                return;
            }

            if (isUpdated)
            {
                ItemUpdated?.Invoke(this, value);                
            }
            else
            {
                ItemAdded?.Invoke(this, value);
            }
        }

        protected bool TryRemove(TKey key, bool raiseRemovedEvent, out TValue item)
        {
            // A missing key returns false and raises no event.
            bool success = TryRemove(key, out item);

            if (!success)
            {
                return false;
            }

            if (raiseRemovedEvent)
            {
                ItemRemoved?.Invoke(this, item);
            }

            return true;
        }
    }
}
