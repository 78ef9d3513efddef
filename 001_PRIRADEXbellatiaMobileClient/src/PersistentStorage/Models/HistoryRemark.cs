/*
 * Holds one archived remark with its status update, resolve message, time window, localizations
 * and categories, and mirrors it into the local database. Every setter goes through NotifyIf, and
 * the PropertyChanged subscription made in the constructor answers each raised change by re-saving
 * the whole tree with isNew false. SaveToDatabase writes the children before the remark's own row,
 * while RemoveFromDatabase deletes the own row first. Changes to the Localizations and Categories
 * dictionaries are written item by item only between AddEventHandler and RemoveEventHandler.
 */
using System;
using System.Threading.Tasks;
using PRIRADEX.bellatia.MobileClient.Models;
using PRIRADEX.bellatia.MobileClient.PersistentStorage.DatabaseModels;
using PRIRADEX.bellatia.MobileClient.PersistentStorage.Interfaces;
using PRIRADEX.bellatia.MobileClient.Helpers;

namespace PRIRADEX.bellatia.MobileClient.PersistentStorage.Models {
    public class HistoryRemark : RemarkBase, IDatabaseObject {
        private Guid _historyId;
        private Guid _remarkId;
        private RemarkHistoryDateTime _startTime;
        private RemarkHistoryDateTime _endTime;
        private HistoryStatusUpdate _statusUpdate;
        private HistoryResolveMessage _resolveMessage;
        private DatabaseObjectConcurrentObservableDictionary<Guid, HistoryRemarkLocalization> _localizations;
        private DatabaseObjectConcurrentObservableDictionary<String, HistoryRemarkCategory> _categories;
        private Boolean _showStatusFirst;

        #region Public-Properties

        public Guid HistoryId {
            get => _historyId;
            set => NotifyIf(_historyId != value, () => _historyId = value);
        }

        public override Guid RemarkId {
            get => _remarkId;
            set => NotifyIf(_remarkId != value, () => _remarkId = value);
        }

        public RemarkHistoryDateTime StartTime {
            get => _startTime;
            set => NotifyIf(_startTime != value, () => _startTime = value);
        }

        public RemarkHistoryDateTime EndTime {
            get => _endTime;
            set => NotifyIf(_endTime != value, () => _endTime = value);
        }

        public HistoryStatusUpdate StatusUpdate {
            get => _statusUpdate;
            set => NotifyIf(_statusUpdate != value, () => _statusUpdate = value);
        }

        public HistoryResolveMessage ResolveMessage {
            get => _resolveMessage;
            set => NotifyIf(_resolveMessage != value, () => _resolveMessage = value);
        }

        /// <summary>
        /// The item handlers stay on the instance that was present when AddEventHandler ran, so
        /// call RemoveEventHandler before replacing it and AddEventHandler afterwards.
        /// </summary>
        public DatabaseObjectConcurrentObservableDictionary<Guid, HistoryRemarkLocalization> Localizations {
            get => _localizations;
            set => NotifyIf(_localizations != value, () => _localizations = value);
        }

        public DatabaseObjectConcurrentObservableDictionary<String, HistoryRemarkCategory> Categories {
            get => _categories;
            set => NotifyIf(_categories != value, () => _categories = value);
        }

        public Boolean ShowStatusFirst {
            get => _showStatusFirst;
            set => NotifyIf(_showStatusFirst != value, () => _showStatusFirst = value);
        }

        /// <summary>
        /// The resolve message's start takes over as the effective end: EndTime 18:00 with a
        /// resolve message starting 15:00 yields 15:00, and without a resolve message it yields
        /// 18:00.
        /// </summary>
        public RemarkHistoryDateTime CurrentEndTime {
            get {
                if(ResolveMessage == null) {
                    return EndTime;
                }

                return ResolveMessage.StartTime;
            }
        }

        /// <summary>
        /// True only when StartTime lies in the past, the remark has a ViewedAt and a status update
        /// exists, and then only if Helper.AreNullableDateTimeNotEqual reports the status update's
        /// ViewedAt as differing from the remark's.
        /// </summary>
        public Boolean IsStatusUpdate {
            get {
                if(StartTime.UtcValue < DateTime.UtcNow && ViewedAt.HasValue && StatusUpdate != null) {
                    return Helper.AreNullableDateTimeNotEqual (StatusUpdate.ViewedAt, ViewedAt);
                }

                return false;
            }
        }

        public Boolean IsResolveMessage {
            get {
                if(IsActiveResolveMessage && ViewedAt.HasValue) {
                    return Helper.AreNullableDateTimeNotEqual (ResolveMessage.ViewedAt, ViewedAt);
                }

                return false;
            }
        }

        /// <summary>
        /// CurrentEndTime equals ResolveMessage.StartTime whenever a resolve message exists, so
        /// this turns true once that start is reached: a start of 10:00 UTC checked at 10:05 UTC
        /// gives true, checked at 09:55 UTC gives false.
        /// </summary>
        public Boolean IsActiveResolveMessage => ResolveMessage != null && CurrentEndTime.UtcValue <= DateTime.UtcNow;

        #endregion

        #region Constructor

        public HistoryRemark(
            Guid historyId, 
            Guid remarkId,
            Guid registrationId, 
            DateTime? viewedAt,
            DateTime lastUpdate,
            RemarkHistoryDateTime startTime,
            RemarkHistoryDateTime endTime,
            HistoryStatusUpdate statusUpdate,
            HistoryResolveMessage resolveMessage,
            Boolean showStatusFirst
        ) : base (registrationId, viewedAt, lastUpdate) {
            // Fields are assigned directly and the save subscription is added last, so
            // construction itself writes nothing to the database.
            _remarkId = remarkId;
            _historyId = historyId;
            _startTime = startTime;
            _endTime = endTime;
            _showStatusFirst = showStatusFirst;

            if(statusUpdate != null) {
                _statusUpdate = statusUpdate;
            }
            if(resolveMessage != null) {
                _resolveMessage = resolveMessage;
            }

            // Both dictionaries start empty and unobserved; items added before AddEventHandler are
            // not written by the item handlers.
            _localizations = new DatabaseObjectConcurrentObservableDictionary<Guid, HistoryRemarkLocalization>();
            _categories = new DatabaseObjectConcurrentObservableDictionary<String, HistoryRemarkCategory>();

            // Any raised property change re-saves the full tree with isNew false, including every
            // localization, category, time and message.
            PropertyChanged += async (sender, args) => await SaveToDatabase (false);
        }

        #endregion

        #region Eventhandler

        /// <summary>
        /// Subscribes to the current dictionary instances; calling it twice without
        /// RemoveEventHandler in between attaches each handler twice, so each item change is
        /// written twice.
        /// </summary>
        public void AddEventHandler() {
            Localizations.ItemAdded += Localizations_ItemAdded;
            Localizations.ItemUpdated += Localizations_ItemUpdated;
            Localizations.ItemRemoved += Localizations_ItemRemoved;

			Categories.ItemAdded += Categories_ItemAdded;
			Categories.ItemUpdated += Categories_ItemUpdated;
			Categories.ItemRemoved += Categories_ItemRemoved;
        }

        public void RemoveEventHandler() {
            Localizations.ItemAdded -= Localizations_ItemAdded;
            Localizations.ItemUpdated -= Localizations_ItemUpdated;
            Localizations.ItemRemoved -= Localizations_ItemRemoved;

			Categories.ItemAdded -= Categories_ItemAdded;
			Categories.ItemUpdated -= Categories_ItemUpdated;
			Categories.ItemRemoved -= Categories_ItemRemoved;
        }

        #endregion

        #region Public-Methods

        /// <summary>
        /// Fixed order: every localization, every category with its own localizations, StartTime,
        /// EndTime, the status update and resolve message when present, and last the remark row;
        /// isNew is passed unchanged to every step. StartTime and EndTime are dereferenced without
        /// a null check, so both must be set.
        /// </summary>
        public async Task SaveToDatabase(Boolean isNew) {
			foreach (var localization in Localizations) {
				await localization.Value.SaveToDatabase(isNew);
			}

			foreach (var category in _categories) {
				await category.Value.SaveToDatabase(isNew);
			}

			await StartTime.SaveToDatabase(isNew);
            await EndTime.SaveToDatabase(isNew);

            if(StatusUpdate != null) {
				await StatusUpdate.SaveToDatabase(isNew);
            }
            if(ResolveMessage != null) {
				await ResolveMessage.SaveToDatabase(isNew);
			}

			await DatabaseFactory.CurrentDatabase().SaveAsync(GenerateDatabaseModel(), isNew);
        }

        /// <summary>
        /// Deletes the remark row first, then the children in the same sequence SaveToDatabase uses
        /// for them.
        /// </summary>
        public async Task RemoveFromDatabase() {
			await DatabaseFactory.CurrentDatabase().RemoveAsync(GenerateDatabaseModel());

			foreach (var localization in Localizations) {
				await localization.Value.RemoveFromDatabase();
			}

			foreach (var category in _categories) {
				await category.Value.RemoveFromDatabase();
			}

			await StartTime.RemoveFromDatabase();
			await EndTime.RemoveFromDatabase();

            if(StatusUpdate != null) {
                await StatusUpdate.RemoveFromDatabase();
            }
            if(ResolveMessage != null) {
                await ResolveMessage.RemoveFromDatabase();
            }
        }

        /// <summary>
        /// Hands the base overload the effective end time, the resolve message's EndTime (null when
        /// there is no resolve message) and the caller's offset.
        /// </summary>
        public override Boolean IsExpired(TimeSpan offset = default) {
            return IsExpired(CurrentEndTime.UtcValue, ResolveMessage?.EndTime?.UtcValue, offset);
        }

        #endregion

        #region Private-Methods

        /// <summary>
        /// Only scalar columns go into this row; the times, the status update, the resolve message
        /// and the collections are persisted by their own objects. A missing ViewedAt is stored as
        /// DateTime.MinValue.
        /// </summary>
        private RemarkHistoryDatabaseModel GenerateDatabaseModel() {
            return new RemarkHistoryDatabaseModel {
                HistoryId = _historyId,
                RemarkId = _remarkId,
                RegistrationId = RegistrationId,
                ViewedAt = ViewedAt ?? DateTime.MinValue,
                LastUpdate = LastUpdate,
                ShowStatusFirst = ShowStatusFirst
            };
        }

        /// <summary>
        /// Added items are saved with isNew true and updated ones with isNew false; as async void
        /// handlers they run without the event raiser waiting for the write.
        /// </summary>
        private async void Localizations_ItemAdded(Object sender, HistoryRemarkLocalization localization) {
			await localization.SaveToDatabase(true);
		}

        private async void Localizations_ItemUpdated(Object sender, HistoryRemarkLocalization localization) {
			await localization.SaveToDatabase(false);
		}

        private async void Localizations_ItemRemoved(Object sender, HistoryRemarkLocalization localization) {
			await localization.RemoveFromDatabase();
		}

		/// <summary>
		/// Same pattern for categories, where each category also saves or removes its own
		/// localizations along with its row.
		/// </summary>
		private async void Categories_ItemAdded(Object sender, HistoryRemarkCategory category) {
			await category.SaveToDatabase(true);
		}

		private async void Categories_ItemUpdated(Object sender, HistoryRemarkCategory category) {
			await category.SaveToDatabase(false);
		}

		private async void Categories_ItemRemoved(Object sender, HistoryRemarkCategory category) {
			await category.RemoveFromDatabase();
		}

		#endregion
	}
}
