/*
 * Models a remark held in local storage with its start and end times, an optional status update
 * and resolve message, localizations and category restrictions, and keeps the database in step
 * with it. The constructor subscribes the remark to its own PropertyChanged, so each raised change
 * rewrites the remark and all its parts. AddEventHandler wires the two child dictionaries so that
 * added, updated and removed entries are written or deleted one at a time. Computed flags derive
 * read state and timing from ViewedAt values and the current UTC time. CreateHistoryRemark copies
 * the current state into a new HistoryRemark graph with fresh ids.
 */
using PRIRADEX.bellatia.MobileClient.Helpers;
using PRIRADEX.bellatia.MobileClient.Models;
using PRIRADEX.bellatia.MobileClient.Models.Remark.Enums;
using PRIRADEX.bellatia.MobileClient.PersistentStorage.DatabaseModels;
using PRIRADEX.bellatia.MobileClient.PersistentStorage.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace PRIRADEX.bellatia.MobileClient.PersistentStorage.Models
{
    public class Remark : RemarkBase, IDatabaseObject
    {
        #region Private Members

        private Guid _remarkId;
        private RemarkDateTime _startTime;
        private RemarkDateTime _endTime;
        private StatusUpdate _statusUpdate;
        private ResolveMessage _resolveMessage;

        /// <summary>
        /// Created empty in the constructor; if a new dictionary is assigned through the setter,
        /// handlers attached by AddEventHandler stay on the old instance and are not moved to the
        /// new one.
        /// </summary>
        private DatabaseObjectConcurrentObservableDictionary<Guid, RemarkLocalization> _localizations;
        private DatabaseObjectConcurrentObservableDictionary<string, RemarkCategoryRestriction> _categoryRestrictions;

        /// <summary>
        /// Stored as an int by GenerateDatabaseModel.
        /// </summary>
        private ConfirmationType _requiredConfirmation;

        #endregion

        #region Properties

        public override Guid RemarkId
        {
            get
            {
                return _remarkId;
            }
            set
            {
                NotifyIf(_remarkId != value, () => _remarkId = value);
            }
        }
        public RemarkDateTime StartTime
        {
            get
            {
                return _startTime;
            }
            set
            {
                NotifyIf(_startTime != value, () => _startTime = value);
            }
        }
        public RemarkDateTime EndTime
        {
            get
            {
                return _endTime;
            }
            set
            {
                NotifyIf(_endTime != value, () => _endTime = value);
            }
        }
        public StatusUpdate StatusUpdate
        {
            get
            {
                return _statusUpdate;
            }
            set
            {
                NotifyIf(_statusUpdate != value, () => _statusUpdate = value);
            }
        }
        public ResolveMessage ResolveMessage
        {
            get
            {
                return _resolveMessage;
            }
            set
            {
                NotifyIf(_resolveMessage != value, () => _resolveMessage = value);
            }
        }

        public DatabaseObjectConcurrentObservableDictionary<Guid, RemarkLocalization> Localizations
        {
            get
            {
                return _localizations;
            }
            set
            {
                NotifyIf(_localizations != value, () => _localizations = value);
            }
        }
        public DatabaseObjectConcurrentObservableDictionary<string, RemarkCategoryRestriction> CategoryRestrictions
        {
            get
            {
                return _categoryRestrictions;
            }
            set
            {
                NotifyIf(_categoryRestrictions != value, () => _categoryRestrictions = value);
            }
        }

        public ConfirmationType RequiredConfirmation
        {
            get
            {
                return _requiredConfirmation;
            }
            set
            {
                NotifyIf(_requiredConfirmation != value, () => _requiredConfirmation = value);
            }
        }

        #region Custom

        /// <summary>
        /// Once a resolve message exists, the remark counts as ended when the resolve message
        /// starts. With EndTime at 18:00 and a resolve message starting at 15:00, this returns
        /// 15:00, so every time check below that uses it treats 15:00 as the end.
        /// </summary>
        public RemarkDateTime CurrentEndTime
        {
            get
            {
                if (ResolveMessage == null)
                {
                    return EndTime;
                }

                return ResolveMessage.StartTime;
            }
        }

        /// <summary>
        /// A remark which wasn't read by the user.
        /// </summary>
        public bool IsUnread
        {
            get
            {
                // A stored ViewedAt of DateTime.MinValue is turned into null by the base
                // constructor, so it also counts as unread here.
                return ViewedAt == null;
            }
        }

        /// <summary>
        /// True only when a status update exists, the remark itself has been viewed, and the status
        /// update has not. In that case the current-end check below must also pass.
        /// </summary>
        public bool IsStatusUpdateUnread
        {
            get
            {
                if (StatusUpdate != null)
                {
                    if (ViewedAt != null)
                    {
                        if (StatusUpdate.ViewedAt == null)
                        {
                            // Without a resolve message this is true whatever EndTime is. With
                            // one, it is true only until the resolve message's start time is
                            // reached.
                            return CurrentEndTime.UtcValue >= DateTime.UtcNow || ResolveMessage == null;
                        }
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// True when a resolve message exists, has not been viewed, and the remark itself has been
        /// viewed, once the resolve message's start (CurrentEndTime) has been reached.
        /// </summary>
        public bool IsResolveMessageUnread
        {
            get
            {
                if (ResolveMessage == null)
                {
                    return false;
                }

                var dateTimeUtcNow = DateTime.UtcNow;

                if (ResolveMessage.ViewedAt == null)
                {
                    if (ViewedAt != null)
                    {
                        // The comparison is inclusive, so a resolve message starting exactly now
                        // already counts as unread. IsStatusUpdateUnread uses the same inclusive
                        // bound, so both can be true at that instant.
                        return dateTimeUtcNow >= CurrentEndTime.UtcValue;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// A statusupdate which was read before and needs to be readed again.
        /// </summary>
        public bool IsStatusUpdate
        {
            get
            {
                // Needs all of the following: the remark has started, it has been viewed, and a
                // status update exists. Helper.AreNullableDateTimeNotEqual must also return true
                // for the status update's and the remark's ViewedAt.
                if (StartTime.UtcValue < DateTime.UtcNow)
                {
                    if (ViewedAt != null)
                    {
                        if (StatusUpdate != null)
                        {
                            if (Helper.AreNullableDateTimeNotEqual(StatusUpdate.ViewedAt, ViewedAt))
                            {
                                // Same current-end test as IsStatusUpdateUnread: without a resolve
                                // message it passes; with one, only before the resolve message
                                // starts.
                                return CurrentEndTime.UtcValue >= DateTime.UtcNow || ResolveMessage == null;
                            }
                        }
                    }

                }

                return false;
            }
        }

        public bool IsResolveMessage
        {
            get
            {
                // IsActiveResolveMessage requires ResolveMessage to be non-null, which makes the
                // ResolveMessage.ViewedAt access below valid.
                if (IsActiveResolveMessage)
                {
                    if (ViewedAt != null)
                    {
                        return Helper.AreNullableDateTimeNotEqual(ResolveMessage.ViewedAt, ViewedAt);
                    }
                }

                return false;
            }
        }
        /// <summary>
        /// True once a resolve message exists and its start time is at or before now.
        /// CreateHistoryRemark uses a strict less-than for the same moment.
        /// </summary>
        public bool IsActiveResolveMessage
        {
            get
            {
                return ResolveMessage != null && CurrentEndTime.UtcValue <= DateTime.UtcNow;
            }
        }

        #endregion

        #endregion

        #region Constructors

        /// <summary>
        /// The base constructor maps a viewedAt of DateTime.MinValue to null. Both child
        /// dictionaries start empty, and their change handlers are not attached until
        /// AddEventHandler is called.
        /// </summary>
        public Remark(Guid id, Guid registrationId, DateTime? viewedAt, DateTime lastUpdate, RemarkDateTime startTime, RemarkDateTime endTime, StatusUpdate statusUpdate, ResolveMessage resolveMessage, ConfirmationType requiredConfirmation) : base(registrationId, viewedAt, lastUpdate)
        {
            _remarkId = id;
            _startTime = startTime;
            _endTime = endTime;
            _requiredConfirmation = requiredConfirmation;

            if (statusUpdate != null)
            {
                _statusUpdate = statusUpdate;
            }
            if (resolveMessage != null)
            {
                _resolveMessage = resolveMessage;
            }

            _localizations = new DatabaseObjectConcurrentObservableDictionary<Guid, RemarkLocalization>();
            _categoryRestrictions = new DatabaseObjectConcurrentObservableDictionary<string, RemarkCategoryRestriction>();

            // The handler is an async lambda, so raising PropertyChanged does not wait for the
            // write. Each raised change saves the whole graph with isNew false, which treats it as
            // an update of existing rows.
            PropertyChanged += async (sender, args) => await SaveToDatabase(false);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Entries added before this call are not written by the handlers. Calling it twice
        /// subscribes each handler twice, so every change is then written twice. RemoveEventHandler
        /// detaches one subscription per handler.
        /// </summary>
        public void AddEventHandler()
        {
            Localizations.ItemAdded += Localizations_ItemAdded;
            Localizations.ItemUpdated += Localizations_ItemUpdated;
            Localizations.ItemRemoved += Localizations_ItemRemoved;

            CategoryRestrictions.ItemAdded += CategoryRestrictions_ItemAdded;
            CategoryRestrictions.ItemUpdated += CategoryRestrictions_ItemUpdated;
            CategoryRestrictions.ItemRemoved += CategoryRestrictions_ItemRemoved;
        }
        public void RemoveEventHandler()
        {
            Localizations.ItemAdded -= Localizations_ItemAdded;
            Localizations.ItemUpdated -= Localizations_ItemUpdated;
            Localizations.ItemRemoved -= Localizations_ItemRemoved;

            CategoryRestrictions.ItemAdded -= CategoryRestrictions_ItemAdded;
            CategoryRestrictions.ItemUpdated -= CategoryRestrictions_ItemUpdated;
            CategoryRestrictions.ItemRemoved -= CategoryRestrictions_ItemRemoved;
        }

        /// <summary>
        /// Child rows are written before the remark's own row, and isNew is passed unchanged to
        /// every part. StartTime and EndTime are dereferenced without a null check, so both must be
        /// set. The status update and resolve message are skipped when absent.
        /// </summary>
        public async Task SaveToDatabase(bool isNew)
        {
            foreach (var localization in Localizations)
            {
                await localization.Value.SaveToDatabase(isNew);
            }
            foreach (var restriction in _categoryRestrictions)
            {
                await restriction.Value.SaveToDatabase(isNew);
            }

            await StartTime.SaveToDatabase(isNew);
            await EndTime.SaveToDatabase(isNew);
            if (StatusUpdate != null)
            {
                await StatusUpdate.SaveToDatabase(isNew);
            }
            if (ResolveMessage != null)
            {
                await ResolveMessage.SaveToDatabase(isNew);
            }

            await DatabaseFactory.CurrentDatabase().SaveAsync(GenerateDatabaseModel(), isNew);
        }
        /// <summary>
        /// The remark row is deleted first, then each child. The database model is rebuilt from the
        /// current field values, so it matches whatever RemarkId currently holds.
        /// </summary>
        public async Task RemoveFromDatabase()
        {
            await DatabaseFactory.CurrentDatabase().RemoveAsync<RemarkDatabaseModel>(GenerateDatabaseModel());

            foreach (var localization in Localizations)
            {
                await localization.Value.RemoveFromDatabase();
            }
            foreach (var restriction in CategoryRestrictions)
            {
                await restriction.Value.RemoveFromDatabase();
            }

            await StartTime.RemoveFromDatabase();
            await EndTime.RemoveFromDatabase();
            if (StatusUpdate != null)
            {
                await StatusUpdate.RemoveFromDatabase();
            }
            if (ResolveMessage != null)
            {
                await ResolveMessage.RemoveFromDatabase();
            }
        }

        /// <summary>
        /// Every history row gets a new Guid and points to historyId, so calling this twice yields
        /// two independent snapshots. Example: with a past StartTime and a resolve message that
        /// started an hour ago, CurrentEndTime is in the past. The status update is left out and
        /// the resolve message is copied.
        /// </summary>
        public HistoryRemark CreateHistoryRemark()
        {
            var historyId = Guid.NewGuid();

            // Stays false unless a status update or resolve message is copied below.
            var unread = false;
            HistoryStatusUpdate historyStatusUpdate = null;
            if (StatusUpdate != null)
            {
                if (StartTime.UtcValue <= DateTime.UtcNow)
                {
                    // This is the same current-end test used by IsStatusUpdate; the status update
                    // is copied only while it would still be shown.
                    if (CurrentEndTime.UtcValue >= DateTime.UtcNow || ResolveMessage == null)
                    {
                        historyStatusUpdate = new HistoryStatusUpdate(Guid.NewGuid(), historyId, StatusUpdate.Id, StatusUpdate.ViewedAt);
                        foreach (var localization in StatusUpdate.Localizations)
                        {
                            var historyLocalization = new HistoryStatusUpdateLocalization(Guid.NewGuid(), historyStatusUpdate.Id, localization.Value.Culture, localization.Value.Message);
                            historyStatusUpdate.Localizations.AddOrUpdate(historyLocalization.Id, historyLocalization);
                        }

                        // Both IsStatusUpdate and a second ViewedAt comparison must hold for the
                        // snapshot to start out unread.
                        unread = IsStatusUpdate && Helper.AreNullableDateTimeNotEqual(ViewedAt, StatusUpdate.ViewedAt);
                    }
                }
            }

            HistoryResolveMessage historyResolveMessage = null;
            if (ResolveMessage != null)
            {
                // The check is strict, so a resolve message starting exactly now is not copied. A
                // status update is copied at that instant instead, because the check above is
                // inclusive.
                if (CurrentEndTime.UtcValue < DateTime.UtcNow)
                {
                    var historyResolveMessageId = Guid.NewGuid();
                    // The history constructor takes the end time before the start time.
                    var endTime = new RemarkHistoryDateTime(Guid.NewGuid(), historyResolveMessageId, ResolveMessage.EndTime.SourceFragment, ResolveMessage.EndTime.UtcValue, ResolveMessage.EndTime.Localization, ResolveMessage.EndTime.IsVisible);
                    var startTime = new RemarkHistoryDateTime(Guid.NewGuid(), historyResolveMessageId, ResolveMessage.StartTime.SourceFragment, ResolveMessage.StartTime.UtcValue, ResolveMessage.StartTime.Localization, ResolveMessage.StartTime.IsVisible);
                    historyResolveMessage = new HistoryResolveMessage(historyResolveMessageId, historyId, ResolveMessage.ViewedAt, endTime, startTime);
                    foreach (var localization in ResolveMessage.Localizations)
                    {
                        var historyLocalization = new HistoryResolveMessageLocalization(Guid.NewGuid(), historyResolveMessage.Id, localization.Value.Culture, localization.Value.Message);
                        historyResolveMessage.Localizations.AddOrUpdate(historyLocalization.Id, historyLocalization);
                    }

                    // When a resolve message is copied, this replaces any unread value set by the
                    // status update branch.
                    unread = IsResolveMessage && Helper.AreNullableDateTimeNotEqual(ViewedAt, ResolveMessage.ViewedAt);
                }
            }

            // A remark that was never viewed always produces a snapshot that is not unread,
            // whatever the branches above decided.
            if (ViewedAt == null)
            {
                unread = false;
            }

            var startTimeHistoryRemark = new RemarkHistoryDateTime(Guid.NewGuid(), historyId, StartTime.SourceFragment, StartTime.UtcValue, StartTime.Localization, StartTime.IsVisible);
            var endTimeHistoryRemark = new RemarkHistoryDateTime(Guid.NewGuid(), historyId, EndTime.SourceFragment, EndTime.UtcValue, EndTime.Localization, EndTime.IsVisible);
            var historyRemark = new HistoryRemark(historyId, RemarkId, RegistrationId, ViewedAt, LastUpdate, startTimeHistoryRemark, endTimeHistoryRemark, historyStatusUpdate, historyResolveMessage, unread);
            foreach (var localization in Localizations)
            {
                var historyLocalization = new HistoryRemarkLocalization(Guid.NewGuid(), historyId, localization.Value.Culture, localization.Value.Reason, localization.Value.Message);
                historyRemark.Localizations.AddOrUpdate(historyLocalization.Id, historyLocalization);
            }

            // Both lookups read the current database's categorization state when this method runs.
            var subscribedCategories = DatabaseFactory.CurrentDatabase().Categorizations.CategorySubscriptions;
            var currentCategories = DatabaseFactory.CurrentDatabase().Categorizations.GetCategories();
            foreach (var restriction in CategoryRestrictions)
            {
                // A restriction is copied only if its category is both subscribed and still known.
                // Otherwise it is silently dropped from the snapshot.
                if(subscribedCategories.ContainsKey(restriction.Value.CategoryId) && currentCategories.TryGetValue(restriction.Value.CategoryId, out var category))
                {
                    var historyCategory = new HistoryRemarkCategory(Guid.NewGuid(), historyId, restriction.Value.CategoryId);
                    foreach(var localization in category.Localizations)
                    {
                        var remarkHistoryCategoryLocalization = new RemarkHistoryCategoryLocalization(Guid.NewGuid(), historyCategory.CategoryHistoryId, localization.Value.Culture, localization.Value.Caption);
                        historyCategory.Localizations.AddOrUpdate(remarkHistoryCategoryLocalization.Id, remarkHistoryCategoryLocalization);
                    }

                    // Keyed by CategoryId, so two restrictions with the same category leave one
                    // history entry, and the later one wins.
                    historyRemark.Categories.AddOrUpdate(historyCategory.CategoryId, historyCategory);
                }
            }

            return historyRemark;
        }
        /// <summary>
        /// A remark without restrictions matches every subscriber. Otherwise it matches if at least
        /// one restricted category is a key in categorySubscriptions.
        /// </summary>
        public bool HasSubscribedCategory(IReadOnlyDictionary<string, CategorySubscription> categorySubscriptions)
        {
            return !CategoryRestrictions.Any() || CategoryRestrictions.Any(restriction => categorySubscriptions.ContainsKey(restriction.Value.CategoryId));
        }

        /// <summary>
        /// Passes CurrentEndTime as the remark's end, so a resolved remark is measured from the
        /// resolve message's start, plus the resolve message's own end when it has one.
        /// </summary>
        public override bool IsExpired(TimeSpan offset = default)
        {
            return IsExpired(CurrentEndTime.UtcValue, ResolveMessage?.EndTime?.UtcValue, offset);
        }

        #endregion

        #region Methods - Model Conversion

        /// <summary>
        /// Holds only the remark's scalar fields; times, status update, resolve message and
        /// children are saved as separate rows. A null ViewedAt is stored as DateTime.MinValue,
        /// which the constructor turns back into null.
        /// </summary>
        private RemarkDatabaseModel GenerateDatabaseModel()
        {
            var databaseModel = new RemarkDatabaseModel()
            {
                RemarkId = _remarkId,
                RegistrationId = RegistrationId,
                ViewedAt = ViewedAt ?? DateTime.MinValue,
                LastUpdate = LastUpdate,
                RequiredConfirmation = (int)RequiredConfirmation
            };

            return databaseModel;
        }

        #endregion

        #region EventHandler

        /// <summary>
        /// These handlers are async void, so the dictionary's event returns before the write
        /// completes, and exceptions cannot be awaited by the code that changed the dictionary.
        /// </summary>
        private async void Localizations_ItemAdded(object sender, RemarkLocalization localization)
        {
            await localization.SaveToDatabase(true);
        }
        private async void Localizations_ItemUpdated(object sender, RemarkLocalization localization)
        {
            await localization.SaveToDatabase(false);
        }
        private async void Localizations_ItemRemoved(object sender, RemarkLocalization localization)
        {
            await localization.RemoveFromDatabase();
        }

        private async void CategoryRestrictions_ItemAdded(object sender, RemarkCategoryRestriction categoryRestriction)
        {
            await categoryRestriction.SaveToDatabase(true);
        }
        private async void CategoryRestrictions_ItemUpdated(object sender, RemarkCategoryRestriction categoryRestriction)
        {
            await categoryRestriction.SaveToDatabase(false);
        }
        private async void CategoryRestrictions_ItemRemoved(object sender, RemarkCategoryRestriction categoryRestriction)
        {
            await categoryRestriction.RemoveFromDatabase();
        }

        #endregion
    }
}
