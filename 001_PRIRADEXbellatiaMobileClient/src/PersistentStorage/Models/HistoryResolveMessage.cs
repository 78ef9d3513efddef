/*
 * Keeps the resolve message of an archived remark, with its start and end times and per-culture
 * localizations, in step with the local database. The constructor's PropertyChanged subscription
 * re-saves the whole message with isNew false on each raised change. AddEventHandler turns
 * localization additions, updates and removals into individual writes until RemoveEventHandler
 * detaches them. Saving writes the localizations, EndTime, StartTime and then the message row,
 * while removal deletes the row first. HistoryRemark uses StartTime as the remark's effective end
 * and EndTime for its expiry check.
 */
using System;
using System.Threading.Tasks;
using PRIRADEX.bellatia.MobileClient.Models;
using PRIRADEX.bellatia.MobileClient.PersistentStorage.DatabaseModels;
using PRIRADEX.bellatia.MobileClient.PersistentStorage.Interfaces;

namespace PRIRADEX.bellatia.MobileClient.PersistentStorage.Models {
    public class HistoryResolveMessage : ResolveMessageBase, IDatabaseObject {
        private Guid _historyRemarkId;
        private DatabaseObjectConcurrentObservableDictionary<Guid, HistoryResolveMessageLocalization> _localizations;
        private RemarkHistoryDateTime _startTime;
        private RemarkHistoryDateTime _endTime;

        #region Public-Properties

        public Guid HistoryRemarkId {
            get => _historyRemarkId;
            set => NotifyIf(_historyRemarkId != value, () => _historyRemarkId = value);
        }

        /// <summary>
        /// Swapping the instance keeps the handlers on the old dictionary, so pair the swap with
        /// RemoveEventHandler before and AddEventHandler after.
        /// </summary>
        public DatabaseObjectConcurrentObservableDictionary<Guid, HistoryResolveMessageLocalization> Localizations {
            get => _localizations;
            set => NotifyIf(_localizations != value, () => _localizations = value);
        }

        public RemarkHistoryDateTime StartTime {
            get => _startTime;
            set => NotifyIf(_startTime != value, () => _startTime = value);
        }

        public RemarkHistoryDateTime EndTime {
            get => _endTime;
            set => NotifyIf(_endTime != value, () => _endTime = value);
        }

        #endregion

        #region Constructor

        public HistoryResolveMessage(
            Guid id, 
            Guid historyRemarkId,
            DateTime? viewedAt,
            RemarkHistoryDateTime endTime,
            RemarkHistoryDateTime startTime
        ) : base (
            id, 
            viewedAt
        ) {
            // Fields are set before the save subscription exists, so construction performs no
            // write.
            _historyRemarkId = historyRemarkId;
            _endTime = endTime;
            _startTime = startTime;

            _localizations = new DatabaseObjectConcurrentObservableDictionary<Guid, HistoryResolveMessageLocalization>();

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
        /// Both times are dereferenced without a null check, so the message needs non-null start
        /// and end times before it is saved or removed; isNew is passed unchanged to each step.
        /// </summary>
        public async Task SaveToDatabase(Boolean isNew) {
            foreach (var localization in _localizations) {
                await localization.Value.SaveToDatabase (isNew);
            }

            await _endTime.SaveToDatabase(isNew);
            await _startTime.SaveToDatabase(isNew);

            await DatabaseFactory.CurrentDatabase().SaveAsync(GenerateDatabaseModel(), isNew);
        }

        /// <summary>
        /// The row goes first, then the localizations and both times in the same order as saving.
        /// </summary>
        public async Task RemoveFromDatabase() {
            await DatabaseFactory.CurrentDatabase().RemoveAsync(GenerateDatabaseModel());

            foreach (var localization in _localizations) {
                await localization.Value.RemoveFromDatabase();
            }

            await _endTime.RemoveFromDatabase();
            await _startTime.RemoveFromDatabase();
        }

        #endregion

        #region Private-Methods

        /// <summary>
        /// Times and localizations are not part of this row; a missing ViewedAt becomes
        /// DateTime.MinValue.
        /// </summary>
        private ResolveMessageHistoryDatabaseModel GenerateDatabaseModel() {
            return new ResolveMessageHistoryDatabaseModel {
                Id = Id,
                HistoryRemarkId = _historyRemarkId,
                ViewedAt = ViewedAt ?? DateTime.MinValue
            };
        }

        /// <summary>
        /// Added localizations are saved with isNew true, updated ones with false, and removed ones
        /// are deleted; the raiser does not wait for these async void writes.
        /// </summary>
        private async void Localizations_ItemAdded(Object sender, HistoryResolveMessageLocalization localization) {
            await localization.SaveToDatabase (true);
        }

        private async void Localizations_ItemUpdated(Object sender, HistoryResolveMessageLocalization localization) {
            await localization.SaveToDatabase (false);
        }

        private async void Localizations_ItemRemoved(Object sender, HistoryResolveMessageLocalization localization) {
            await localization.RemoveFromDatabase ();
        }

        #endregion
    }
}
