/*
 * Groups four concurrent observable dictionaries of registrations keyed by Guid and links their
 * add, update and remove events to database writes. After AddEventHandler runs, an added item is
 * saved with isNew true, an updated one with isNew false, and a removed one is deleted. Each write
 * goes through the item's own SaveToDatabase or RemoveFromDatabase. RemoveEventHandler undoes
 * exactly that wiring, and Clear empties all four dictionaries.
 */
using PRIRADEX.bellatia.MobileClient.Models;
using System;
using System.Collections.Concurrent;
using Xamarin.Forms.Internals;

namespace PRIRADEX.bellatia.MobileClient.PersistentStorage.Models
{
    [Preserve(AllMembers = true)]
    public class RemarkGroupRegistrations
    {
        /// <summary>
        /// The setters are public. Replacing a dictionary after AddEventHandler leaves the handlers
        /// on the old instance, so the new one is not persisted and RemoveEventHandler cannot
        /// detach from the old one.
        /// </summary>
        public DatabaseObjectConcurrentObservableDictionary<Guid, RemarkGroupRegistration> Items { get; set; }
        public DatabaseObjectConcurrentObservableDictionary<Guid, CodeRegistration> CodeRegistrations { get; set; }
        public DatabaseObjectConcurrentObservableDictionary<Guid, EmailRegistration> EmailRegistrations { get; set; }
        public DatabaseObjectConcurrentObservableDictionary<Guid, IntuneRegistration> IntuneRegistrations { get; set; }

        public RemarkGroupRegistrations()
        {
            Items = new DatabaseObjectConcurrentObservableDictionary<Guid, RemarkGroupRegistration>();
            CodeRegistrations = new DatabaseObjectConcurrentObservableDictionary<Guid, CodeRegistration>();
            EmailRegistrations = new DatabaseObjectConcurrentObservableDictionary<Guid, EmailRegistration>();
            IntuneRegistrations = new DatabaseObjectConcurrentObservableDictionary<Guid, IntuneRegistration>();
        }

        /// <summary>
        /// Items placed in the dictionaries before this call reach none of these handlers and so
        /// are not written. Calling it twice subscribes each handler twice and doubles every write,
        /// because C# events keep duplicate delegates.
        /// </summary>
        public void AddEventHandler()
        {
            Items.ItemAdded += RemarkGroupRegistration_ItemAdded;
            Items.ItemUpdated += RemarkGroupRegistration_ItemUpdated;
            Items.ItemRemoved += RemarkGroupRegistration_ItemRemoved;

            CodeRegistrations.ItemAdded += CodeRegistration_ItemAdded;
            CodeRegistrations.ItemUpdated += CodeRegistration_ItemUpdated;
            CodeRegistrations.ItemRemoved += CodeRegistration_ItemRemoved;

            EmailRegistrations.ItemAdded += EmailRegistration_ItemAdded;
            EmailRegistrations.ItemUpdated += EmailRegistration_ItemUpdated;
            EmailRegistrations.ItemRemoved += EmailRegistration_ItemRemoved;

            IntuneRegistrations.ItemAdded += IntuneRegistration_ItemAdded;
            IntuneRegistrations.ItemUpdated += IntuneRegistration_ItemUpdated;
            IntuneRegistrations.ItemRemoved += IntuneRegistration_ItemRemoved;
        }

        /// <summary>
        /// Each -= removes one matching subscription, so this balances one AddEventHandler call.
        /// With nothing subscribed it has no effect.
        /// </summary>
        public void RemoveEventHandler()
        {
            Items.ItemAdded -= RemarkGroupRegistration_ItemAdded;
            Items.ItemUpdated -= RemarkGroupRegistration_ItemUpdated;
            Items.ItemRemoved -= RemarkGroupRegistration_ItemRemoved;

            CodeRegistrations.ItemAdded -= CodeRegistration_ItemAdded;
            CodeRegistrations.ItemUpdated -= CodeRegistration_ItemUpdated;
            CodeRegistrations.ItemRemoved -= CodeRegistration_ItemRemoved;

            EmailRegistrations.ItemAdded -= EmailRegistration_ItemAdded;
            EmailRegistrations.ItemUpdated -= EmailRegistration_ItemUpdated;
            EmailRegistrations.ItemRemoved -= EmailRegistration_ItemRemoved;
            
            IntuneRegistrations.ItemAdded -= IntuneRegistration_ItemAdded;
            IntuneRegistrations.ItemUpdated -= IntuneRegistration_ItemUpdated;
            IntuneRegistrations.ItemRemoved -= IntuneRegistration_ItemRemoved;
        }

        /// <summary>
        /// Clearing leaves the handler wiring in place, so the dictionaries keep persisting items
        /// added afterwards.
        /// </summary>
        public void Clear()
        {
            Items.Clear();
            CodeRegistrations.Clear();
            EmailRegistrations.Clear();
            IntuneRegistrations.Clear();
        }

        /// <summary>
        /// The handler is async void so it fits the event delegate. The dictionary raising the
        /// event carries on without waiting, and the database write finishes later.
        /// </summary>
        private async void RemarkGroupRegistration_ItemAdded(object sender, RemarkGroupRegistration registration)
        {
            await registration.SaveToDatabase(true);
        }

        private async void RemarkGroupRegistration_ItemUpdated(object sender, RemarkGroupRegistration registration)
        {
            await registration.SaveToDatabase(false);
        }

        private async void RemarkGroupRegistration_ItemRemoved(object sender, RemarkGroupRegistration registration)
        {
            await registration.RemoveFromDatabase();
        }

        /// <summary>
        /// The code, email and Intune handlers repeat the same three-way mapping: an added item is
        /// saved as new, an updated one is saved as existing, and a removed one is deleted.
        /// </summary>
        private async void CodeRegistration_ItemAdded(object sender, CodeRegistration registration)
        {
            await registration.SaveToDatabase(true);
        }

        private async void CodeRegistration_ItemUpdated(object sender, CodeRegistration registration)
        {
            await registration.SaveToDatabase(false);
        }

        private async void CodeRegistration_ItemRemoved(object sender, CodeRegistration registration)
        {
            await registration.RemoveFromDatabase();
        }

        private async void EmailRegistration_ItemAdded(object sender, EmailRegistration registration)
        {
            await registration.SaveToDatabase(true);
        }

        private async void EmailRegistration_ItemUpdated(object sender, EmailRegistration registration)
        {
            await registration.SaveToDatabase(false);
        }

        private async void EmailRegistration_ItemRemoved(object sender, EmailRegistration registration)
        {
            await registration.RemoveFromDatabase();
        }
        private async void IntuneRegistration_ItemAdded(object sender, IntuneRegistration registration)
        {
            await registration.SaveToDatabase(true);
        }

        private async void IntuneRegistration_ItemUpdated(object sender, IntuneRegistration registration)
        {
            await registration.SaveToDatabase(false);
        }

        private async void IntuneRegistration_ItemRemoved(object sender, IntuneRegistration registration)
        {
            await registration.RemoveFromDatabase();
        }
    }
}
