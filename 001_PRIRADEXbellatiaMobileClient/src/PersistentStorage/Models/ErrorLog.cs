/*
 * Keeps a set of error log entries, keyed by Guid, in step with the database. Once AddEventHandler
 * has run, it reacts to the dictionary's add, update and remove events, and each handler writes or
 * deletes only the affected entry.
 */
using System;
using PRIRADEX.bellatia.MobileClient.ErrorLogging.Models;
using PRIRADEX.bellatia.MobileClient.Models;
using PRIRADEX.bellatia.MobileClient.PersistentStorage.DatabaseModels;

namespace PRIRADEX.bellatia.MobileClient.PersistentStorage.Models
{
    //Container style class to store error log items individually
    //and their events, etc.
    public class ErrorLog
    {
        /// <summary>
        /// Has a public setter, and handlers attached by AddEventHandler stay on the dictionary
        /// that was current at the time. Detach before replacing it and attach again afterwards.
        /// </summary>
        public DatabaseObjectConcurrentObservableDictionary<Guid, ErrorLogEntry> Items { get; set; }

        public ErrorLog()
        {
            Items = new DatabaseObjectConcurrentObservableDictionary<Guid, ErrorLogEntry>();
        }

        //adds event handler for child collections
        public void AddEventHandler()
        {
            // Calling this twice subscribes each handler twice, and every event then writes twice.
            Items.ItemAdded += ErrorLog_ItemAdded;
            Items.ItemUpdated += ErrorLog_ItemUpdated;
            Items.ItemRemoved += ErrorLog_ItemRemoved;
        }

        //removes event handler for child collections
        public void RemoveEventHandler()
        {
            Items.ItemAdded -= ErrorLog_ItemAdded;
            Items.ItemUpdated -= ErrorLog_ItemUpdated;
            Items.ItemRemoved -= ErrorLog_ItemRemoved;
        }

        public void Clear()
        {
            Items.Clear();
        }

        /**
         * Event handler
         */
        private async void ErrorLog_ItemAdded(object sender, ErrorLogEntry errorLogEntry)
        {
            // These are async void, so the dictionary raising the event does not wait for the
            // insert, update or delete to finish.
            await errorLogEntry.SaveToDatabase(true);
        }

        private async void ErrorLog_ItemUpdated(object sender, ErrorLogEntry errorLogEntry)
        {
            await errorLogEntry.SaveToDatabase(false);
        }

        private async void ErrorLog_ItemRemoved(object sender, ErrorLogEntry errorLogEntry)
        {
            await errorLogEntry.RemoveFromDatabase();
        }
    }
}
