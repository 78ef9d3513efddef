/*
 * Keeps the status update of an archived remark and its per-culture localizations in the local
 * database, together with an OriginStatusUpdateId. A raised property change re-saves the whole
 * update with isNew false through the constructor's subscription. Localization additions, updates
 * and removals are written one by one only between AddEventHandler and RemoveEventHandler. Saving
 * writes every localization before the update's row, and removal deletes the row first and then
 * the localizations.
 */
using System;
using System.Threading.Tasks;
using PRIRADEX.bellatia.MobileClient.Models;
using PRIRADEX.bellatia.MobileClient.PersistentStorage.DatabaseModels;
using PRIRADEX.bellatia.MobileClient.PersistentStorage.Interfaces;

namespace PRIRADEX.bellatia.MobileClient.PersistentStorage.Models {
    public class HistoryStatusUpdate : StatusUpdateBase, IDatabaseObject {
        private Guid _historyRemarkId;
        /// <summary>
        /// Written to the database row as OriginStatusUpdateId; nothing else in this class reads
        /// it.
        /// </summary>
        private Guid _originStatusUpdateId;
        private DatabaseObjectConcurrentObservableDictionary<Guid, HistoryStatusUpdateLocalization> _localizations;

        #region Public-Properties

        public Guid HistoryRemarkId {
            get => _historyRemarkId;
            set => NotifyIf(_historyRemarkId != value, () => _historyRemarkId = value);
        }

        public Guid OriginStatusUpdateId {
            get => _originStatusUpdateId;
            set => NotifyIf(_originStatusUpdateId != value, () => _originStatusUpdateId = value);
        }

        /// <summary>
        /// Replacing the dictionary leaves the handlers on the old one unless RemoveEventHandler
        /// runs before the swap and AddEventHandler after it.
        /// </summary>
        public DatabaseObjectConcurrentObservableDictionary<Guid, HistoryStatusUpdateLocalization> Localizations {
            get => _localizations;
            set => NotifyIf(_localizations != value, () => _localizations = value);
        }

        #endregion

        #region Constructor

        public HistoryStatusUpdate(
            Guid id, 
            Guid historyRemarkId,
            Guid originStatusUpdateId,
            DateTime? viewedAt
        ) : base (
            id, 
            viewedAt
        ) {
            // Set before the save subscription is attached, so the constructor performs no write.
            _historyRemarkId = historyRemarkId;
            _originStatusUpdateId = originStatusUpdateId;

            _localizations = new DatabaseObjectConcurrentObservableDictionary<Guid, HistoryStatusUpdateLocalization>();

            PropertyChanged += async (sender, args) => await SaveToDatabase (false);
        }

        #endregion

        #region Eventhandler

        public void AddEventHandler() {
            Localizations.ItemAdded += Localizations_ItemAdded;
            Localizations.ItemUpdated += Localizations_ItemUpdated;
            Localizations.ItemRemoved += Localizations_ItemRemoved;
        }

        public void RemoveEventHandler() {
            Localizations.ItemAdded -= Localizations_ItemAdded;
            Localizations.ItemUpdated -= Localizations_ItemUpdated;
            Localizations.ItemRemoved -= Localizations_ItemRemoved;
        }

        #endregion

        #region Public-Methods

        /// <summary>
        /// isNew is forwarded unchanged to every localization and to the row, so a
        /// property-triggered re-save also updates all localizations.
        /// </summary>
        public async Task SaveToDatabase(Boolean isNew) {
            foreach (var localization in _localizations) {
                await localization.Value.SaveToDatabase (isNew);
            }

            await DatabaseFactory.CurrentDatabase().SaveAsync(GenerateDatabaseModel(), isNew);
        }

        public async Task RemoveFromDatabase() {
            await DatabaseFactory.CurrentDatabase().RemoveAsync(GenerateDatabaseModel());

            foreach (var localization in _localizations) {
                await localization.Value.RemoveFromDatabase();
            }
        }

        #endregion

        #region Private-Methods

        /// <summary>
        /// Localizations are not part of this row; a missing ViewedAt is stored as
        /// DateTime.MinValue.
        /// </summary>
        private StatusUpdateHistoryDatabaseModel GenerateDatabaseModel() {
            return new StatusUpdateHistoryDatabaseModel {
                Id = Id,
                HistoryRemarkId = _historyRemarkId,
                OriginStatusUpdateId = _originStatusUpdateId,
                ViewedAt = ViewedAt ?? DateTime.MinValue,
            };
        }

        /// <summary>
        /// Added localizations are saved with isNew true, updated ones with false, and removed ones
        /// are deleted, without the event raiser waiting on the write.
        /// </summary>
        private async void Localizations_ItemAdded(Object sender, HistoryStatusUpdateLocalization localization) {
            await localization.SaveToDatabase (true);
        }

        private async void Localizations_ItemUpdated(Object sender, HistoryStatusUpdateLocalization localization) {
            await localization.SaveToDatabase (false);
        }

        private async void Localizations_ItemRemoved(Object sender, HistoryStatusUpdateLocalization localization) {
            await localization.RemoveFromDatabase ();
        }

        #endregion
    }
}
