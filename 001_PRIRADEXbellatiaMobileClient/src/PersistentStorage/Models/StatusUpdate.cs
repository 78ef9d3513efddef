/*
 * Represents a status update for a remark with its per-culture localizations, and persists them as
 * a group. SaveToDatabase awaits each localization save in turn and then writes the status update
 * record with the same isNew flag. RemoveFromDatabase deletes the record first and then each
 * localization. After AddEventHandler, localizations added, updated or removed in the dictionary
 * are saved or deleted one at a time. StatusUpdateBase provides the id and viewed time, treating
 * DateTime.MinValue as not viewed.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PRIRADEX.bellatia.MobileClient.Extensions;
using PRIRADEX.bellatia.MobileClient.Models;
using PRIRADEX.bellatia.MobileClient.PersistentStorage.DatabaseModels;
using PRIRADEX.bellatia.MobileClient.PersistentStorage.Interfaces;

namespace PRIRADEX.bellatia.MobileClient.PersistentStorage.Models
{
    public class StatusUpdate : StatusUpdateBase, IDatabaseObject
    {
        private Guid _remarkId;
        private DatabaseObjectConcurrentObservableDictionary<Guid, StatusUpdateLocalization> _localizations;
        public Guid RemarkId
        {
            get => _remarkId;
            set => NotifyIf(_remarkId != value, () => _remarkId = value);
        }
        public DatabaseObjectConcurrentObservableDictionary<Guid, StatusUpdateLocalization> Localizations
        {
            get => _localizations;
            // Handlers attached by AddEventHandler stay on the previous dictionary. A new one
            // receives none until AddEventHandler runs again.
            set => NotifyIf(_localizations != value, () => _localizations = value);
        }

        public StatusUpdate(Guid id, Guid remarkId, DateTime? viewedAt) : base(id, viewedAt)
        {
            _remarkId = remarkId;
            _localizations = new DatabaseObjectConcurrentObservableDictionary<Guid, StatusUpdateLocalization>();
            // Fields are set before this subscription and without the setters, so construction
            // starts no save.
            PropertyChanged += async (sender, args) => await SaveToDatabase(false);
        }

        public void AddEventHandler()
        {
            Localizations.ItemAdded += Localizations_ItemAdded;
            Localizations.ItemUpdated += Localizations_ItemUpdated;
            Localizations.ItemRemoved += Localizations_ItemRemoved;
        }

        public void RemoveEventHandler()
        {
            Localizations.ItemAdded -= Localizations_ItemAdded;
            Localizations.ItemUpdated -= Localizations_ItemUpdated;
            Localizations.ItemRemoved -= Localizations_ItemRemoved;
        }

        /// <summary>
        /// The awaits run one after another, so a failed localization save stops the method before
        /// the status update record is written.
        /// </summary>
        public async Task SaveToDatabase(bool isNew)
        {
            foreach (var subRemark in _localizations)
                await subRemark.Value.SaveToDatabase(isNew);

            await DatabaseFactory.CurrentDatabase().SaveAsync(GenerateDatabaseModel(), isNew);
        }

        /// <summary>
        /// The record is deleted before its localizations, so a failure in the loop leaves the
        /// remaining localizations stored.
        /// </summary>
        public async Task RemoveFromDatabase()
        {
            await DatabaseFactory.CurrentDatabase().RemoveAsync(GenerateDatabaseModel());

            foreach (var subRemark in _localizations)
                await subRemark.Value.RemoveFromDatabase();
        }

        /// <summary>
        /// The record carries only the id, remark id and viewed time. A null ViewedAt is stored as
        /// DateTime.MinValue, which the base constructor maps back to null.
        /// </summary>
        private StatusUpdateDatabaseModel GenerateDatabaseModel()
        {
            return new StatusUpdateDatabaseModel()
            {
                Id = Id,
                RemarkId = _remarkId,
                ViewedAt = ViewedAt.GetValueOrDefault()
            };
        }

        private async void Localizations_ItemAdded(object sender, StatusUpdateLocalization localization)
        {
            await localization.SaveToDatabase(true);
        }

        private async void Localizations_ItemUpdated(object sender, StatusUpdateLocalization localization)
        {
            await localization.SaveToDatabase(false);
        }

        private async void Localizations_ItemRemoved(object sender, StatusUpdateLocalization localization)
        {
            await localization.RemoveFromDatabase();
        }
    }

    public abstract class StatusUpdateBase : NotifyProperty
    {
        private Guid _id;
        private DateTime? _viewedAt;
        public Guid Id
        {
            get => _id;
            set => NotifyIf(_id != value, () => _id = value);
        }

        public DateTime? ViewedAt
        {
            get => _viewedAt;
            set => NotifyIf(_viewedAt != value, () => _viewedAt = value);
        }

        protected StatusUpdateBase(Guid id, DateTime? viewedAt)
        {
            _id = id;
            // Only the constructor maps MinValue to null; assigning MinValue through the ViewedAt
            // setter keeps it as given.
            _viewedAt = viewedAt == DateTime.MinValue ? null : viewedAt;
        }
    }
}
