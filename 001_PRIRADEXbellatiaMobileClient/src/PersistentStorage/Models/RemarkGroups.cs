/*
 * Holds the remark groups in one concurrent observable dictionary keyed by Guid. Once
 * AddEventHandler runs, adds, updates and removals are mirrored to the database through each
 * group's own save and remove methods.
 */
using PRIRADEX.bellatia.MobileClient.Models;
using System;
using System.Collections.Concurrent;
using Xamarin.Forms.Internals;

namespace PRIRADEX.bellatia.MobileClient.PersistentStorage.Models
{
    [Preserve(AllMembers = true)]
    public class RemarkGroups
    {
        public DatabaseObjectConcurrentObservableDictionary<Guid, RemarkGroup> Items { get; set; }

        public RemarkGroups()
        {
            Items = new DatabaseObjectConcurrentObservableDictionary<Guid, RemarkGroup>();
        }

        /// <summary>
        /// These handlers do not write groups already in Items before this call. A second call
        /// subscribes each handler again and duplicates every write.
        /// </summary>
        public void AddEventHandler()
        {
            Items.ItemAdded += RemarkGroups_ItemAdded;
            Items.ItemUpdated += RemarkGroups_ItemUpdated;
            Items.ItemRemoved += RemarkGroups_ItemRemoved;
        }

        public void RemoveEventHandler()
        {
            Items.ItemAdded -= RemarkGroups_ItemAdded;
            Items.ItemUpdated -= RemarkGroups_ItemUpdated;
            Items.ItemRemoved -= RemarkGroups_ItemRemoved;
        }

        public void Clear()
        {
            Items.Clear();
        }

        /// <summary>
        /// Passes true so the database treats the group as a new row; the update handler passes
        /// false.
        /// </summary>
        private async void RemarkGroups_ItemAdded(object sender, RemarkGroup remarkGroup)
        {
            await remarkGroup.SaveToDatabase(true);
        }

        private async void RemarkGroups_ItemUpdated(object sender, RemarkGroup remarkGroup)
        {
            await remarkGroup.SaveToDatabase(false);
        }

        private async void RemarkGroups_ItemRemoved(object sender, RemarkGroup remarkGroup)
        {
            await remarkGroup.RemoveFromDatabase();
        }
    }
}
