/*
 * Represents a resolve message for a remark together with its per-culture localizations and its
 * start and end times, and persists them as a group. SaveToDatabase writes the children first, in
 * this order: each localization, the end time, then the start time. It writes the message record
 * last, using the same isNew flag for every write. RemoveFromDatabase deletes the message record
 * first and the children after it. Localizations added, updated or removed later are persisted
 * through dictionary handlers, which run only after AddEventHandler has been called.
 * ResolveMessageBase supplies the id and viewed time and turns DateTime.MinValue into null.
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
    public class ResolveMessage : ResolveMessageBase, IDatabaseObject
    {
        private Guid _remarkId;
        /// <summary>
        /// Keyed by Guid and created empty in the constructor, so it is null only if the setter is
        /// given null.
        /// </summary>
        private DatabaseObjectConcurrentObservableDictionary<Guid, ResolveMessageLocalization> _localizations;

        private RemarkDateTime _startTime;
        private RemarkDateTime _endTime;

        public Guid RemarkId
        {
            get => _remarkId;
            set => NotifyIf(_remarkId != value, () => _remarkId = value);
        }

        public DatabaseObjectConcurrentObservableDictionary<Guid, ResolveMessageLocalization> Localizations
        {
            get => _localizations;
            // Handlers from AddEventHandler stay on the dictionary that was current when it ran. A
            // newly assigned dictionary gets none until AddEventHandler is called again.
            set => NotifyIf(_localizations != value, () => _localizations = value);
        }

        public RemarkDateTime StartTime
        {
            get => _startTime;
            set => NotifyIf(_startTime != value, () => _startTime = value);
        }

        public RemarkDateTime EndTime
        {
            get => _endTime;
            set => NotifyIf(_endTime != value, () => _endTime = value);
        }

        public ResolveMessage(Guid id, Guid remarkId, DateTime? viewedAt, RemarkDateTime endTime, RemarkDateTime startTime) : base(id, viewedAt)
        {
            _remarkId = remarkId;
            _endTime = endTime;
            _startTime = startTime;
            _localizations = new DatabaseObjectConcurrentObservableDictionary<Guid, ResolveMessageLocalization>();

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
        /// Each child save is awaited before the next one starts. A failing localization save
        /// therefore stops the method before the times and the message record are written.
        /// </summary>
        public async Task SaveToDatabase(bool isNew)
        {
            foreach (var subRemark in _localizations)
                await subRemark.Value.SaveToDatabase(isNew);

            await _endTime.SaveToDatabase(isNew);
            await _startTime.SaveToDatabase(isNew);

            await DatabaseFactory.CurrentDatabase().SaveAsync(GenerateDatabaseModel(), isNew);
        }

        /// <summary>
        /// This is the reverse order of saving: the message record goes first, then the
        /// localizations, the end time and the start time. A failure part way leaves the later
        /// children stored.
        /// </summary>
        public async Task RemoveFromDatabase()
        {
            await DatabaseFactory.CurrentDatabase().RemoveAsync(GenerateDatabaseModel());

            foreach (var subRemark in _localizations)
                await subRemark.Value.RemoveFromDatabase();

            await _endTime.RemoveFromDatabase();
            await _startTime.RemoveFromDatabase();
        }

        /// <summary>
        /// Only the id, remark id and viewed time go into this record, because localizations and
        /// times are stored through their own models. A null ViewedAt is written as
        /// DateTime.MinValue.
        /// </summary>
        private ResolveMessageDatabaseModel GenerateDatabaseModel()
        {
            return new ResolveMessageDatabaseModel()
            {
                Id = Id,
                RemarkId = _remarkId,
                ViewedAt = ViewedAt.GetValueOrDefault()
            };
        }

        private async void Localizations_ItemAdded(object sender, ResolveMessageLocalization localization)
        {
            await localization.SaveToDatabase(true);
        }

        private async void Localizations_ItemUpdated(object sender, ResolveMessageLocalization localization)
        {
            await localization.SaveToDatabase(false);
        }

        private async void Localizations_ItemRemoved(object sender, ResolveMessageLocalization localization)
        {
            await localization.RemoveFromDatabase();
        }
    }

    public abstract class ResolveMessageBase : NotifyProperty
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

        protected ResolveMessageBase(Guid id, DateTime? viewedAt)
        {
            _id = id;
            // DateTime.MinValue means "not viewed". An instance constructed with ViewedAt =
            // MinValue gets null, matching what GenerateDatabaseModel writes for null. Only the
            // constructor does this mapping; the ViewedAt setter stores MinValue as given.
            _viewedAt = viewedAt == DateTime.MinValue ? null : viewedAt;
        }
    }
}
