/*
 * Holds remarks files in a concurrent observable dictionary keyed by Guid. Once AddEventHandler
 * has been called, it turns the dictionary's events into database calls: an add saves with isNew
 * true, an update saves with false, and a removal deletes the record.
 */
using System;
using PRIRADEX.bellatia.MobileClient.Models;
using Xamarin.Forms;

namespace PRIRADEX.bellatia.MobileClient.PersistentStorage.Models
{
    public class RemarksFiles
    {
        public DatabaseObjectConcurrentObservableDictionary<Guid, RemarksFile> Items { get; set; }

        public RemarksFiles()
        {
            Items = new DatabaseObjectConcurrentObservableDictionary<Guid, RemarksFile>();
        }

        /// <summary>
        /// The handlers attach to the current Items instance. Each call adds another subscription,
        /// so two calls save every change twice. Replacing Items afterwards leaves the handlers on
        /// the old dictionary.
        /// </summary>
        public void AddEventHandler()
        {
            Items.ItemAdded += RemarksFiles_ItemAdded;
            Items.ItemUpdated += RemarksFiles_ItemUpdated;
            Items.ItemRemoved += RemarksFiles_ItemRemoved;
        }

        public void RemoveEventHandler()
        {
            Items.ItemAdded -= RemarksFiles_ItemAdded;
            Items.ItemUpdated -= RemarksFiles_ItemUpdated;
            Items.ItemRemoved -= RemarksFiles_ItemRemoved;
        }

        public void Clear()
        {
            Items.Clear();
        }

        private async void RemarksFiles_ItemAdded(object sender, RemarksFile remarkGroup)
        {
            await remarkGroup.SaveToDatabase(true);
        }

        private async void RemarksFiles_ItemUpdated(object sender, RemarksFile remarkGroup)
        {
            await remarkGroup.SaveToDatabase(false);
        }

        private async void RemarksFiles_ItemRemoved(object sender, RemarksFile remarkGroup)
        {
            await remarkGroup.RemoveFromDatabase();
        }
    }
}
