/*
 * Keeps four in-memory keyed collections (remarks, history entries, remark settings and
 * confirmations) and mirrors their changes into the database through async handlers attached to
 * each collection's ItemAdded, ItemUpdated and ItemRemoved events. The handlers are attached only
 * through the Add...EventHandler methods, so persistence starts once a caller has invoked them.
 * Query methods filter Items by time window, unread flags or expiry, always limited to the
 * category subscriptions of the current database. The removal-by-registration methods detach one
 * collection's handlers, remove the matching entries, and attach the handlers again.
 * UpdateRemarksConfirmationStatus moves enabled confirmations to Pending, with a type and
 * timestamps taken from local history or from the live remark.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PRIRADEX.bellatia.MobileClient.Extensions;
using PRIRADEX.bellatia.MobileClient.Models;
using PRIRADEX.bellatia.MobileClient.Models.Remark.Enums;
using Newtonsoft.Json;
using SQLite;
using PRIRADEX.bellatia.MobileClient.Services;
using PRIRADEX.bellatia.MobileClient.Services.Models;

namespace PRIRADEX.bellatia.MobileClient.PersistentStorage.Models
{
    public class Remarks
    {
        /// <summary>
        /// Keyed by Guid. RemoveRemarksByRegistrationIdAsync and UpdateRemarksConfirmationStatus
        /// look entries up by RemarkId, so each key is relied on to equal the remark's RemarkId.
        /// </summary>
        public DatabaseObjectConcurrentObservableDictionary<Guid, Remark> Items { get; set; }
        /// <summary>
        /// Removal by registration looks entries up by HistoryId, so each key is relied on to match
        /// that id. Several history entries may refer to one RemarkId, and the confirmation logic
        /// takes the earliest ViewedAt among them.
        /// </summary>
        public DatabaseObjectConcurrentObservableDictionary<Guid, HistoryRemark> History { get; set; }
        public DatabaseObjectConcurrentObservableDictionary<Guid, RemarksSettings> Settings { get; set; }
        /// <summary>
        /// Removal by registration looks entries up by the confirmation's Id. Each confirmation
        /// points at a remark through RemarkId, and at one part of it through FragmentType and
        /// FragmentId.
        /// </summary>
        public DatabaseObjectConcurrentObservableDictionary<Guid, RemarkConfirmation> Confirmations { get; set; }

        /// <summary>
        /// Each call adds one more subscription to every event. Calling it twice without
        /// RemoveRemarkListEventHandler in between makes every change save twice.
        /// </summary>
        public void AddRemarkListEventHandler()
        {
            Items.ItemAdded += Remarks_ItemAdded;
            Items.ItemUpdated += Remarks_ItemUpdated;
            Items.ItemRemoved += Remarks_ItemRemoved;
        }

        public void AddHistoryEventHandler()
        {
            History.ItemAdded += History_ItemAdded;
            History.ItemUpdated += History_ItemUpdated;
            History.ItemRemoved += History_ItemRemoved;
        }

        public void AddRemarksSettingsEventHandler()
        {
            Settings.ItemAdded += Settings_ItemAdded;
            Settings.ItemUpdated += Settings_ItemUpdated;
            Settings.ItemRemoved += Settings_ItemRemoved;
        }

        /// <summary>
        /// Used around bulk removals so that removing entries does not reach Remarks_ItemRemoved.
        /// Handlers must be detached with the same method references they were attached with.
        /// </summary>
        public void RemoveRemarkListEventHandler()
        {
            Items.ItemAdded -= Remarks_ItemAdded;
            Items.ItemUpdated -= Remarks_ItemUpdated;
            Items.ItemRemoved -= Remarks_ItemRemoved;
        }

        public void RemoveHistoryEventHandler()
        {
            History.ItemAdded -= History_ItemAdded;
            History.ItemUpdated -= History_ItemUpdated;
            History.ItemRemoved -= History_ItemRemoved;
        }

        public void RemoveRemarksSettingsEventHandler()
        {
            Settings.ItemAdded -= Settings_ItemAdded;
            Settings.ItemUpdated -= Settings_ItemUpdated;
            Settings.ItemRemoved -= Settings_ItemRemoved;
        }

        public void AddRemarksConfirmationsEventHandler()
        {
            Confirmations.ItemAdded += Confirmations_ItemAdded;
            Confirmations.ItemUpdated += Confirmations_ItemUpdated;
            Confirmations.ItemRemoved += Confirmations_ItemRemoved;
        }

        public void RemoveRemarksConfirmationsEventHandler()
        {
            Confirmations.ItemAdded -= Confirmations_ItemAdded;
            Confirmations.ItemUpdated -= Confirmations_ItemUpdated;
            Confirmations.ItemRemoved -= Confirmations_ItemRemoved;
        }

        /// <summary>
        /// Empties the collections one after another, each awaited before the next starts. The
        /// event handlers stay attached during the clear. Whatever ClearAsync does with its false
        /// argument applies to all four collections alike.
        /// </summary>
        public async Task Clear()
        {
            await Items.ClearAsync(false);
            await History.ClearAsync(false);
            await Settings.ClearAsync(false);
            await Confirmations.ClearAsync(false);
        }

        /// <summary>
        /// Both time bounds are inclusive. With StartTime 10:00, CurrentEndTime 12:00 and now 12:00
        /// UTC, the remark is active; at 12:01 it is not. Where is deferred, so the filter runs
        /// when the result is enumerated. At that point it sees the Items content of that moment,
        /// compared against the time captured here.
        /// </summary>
        public IEnumerable<Remark> GetActiveRemarks()
        {
            // Taken once, so every remark is compared against the same instant rather than a clock
            // that moves during enumeration.
            var currentUtcTime = DateTime.UtcNow;
            var subscribedCategories = DatabaseFactory.CurrentDatabase().Categorizations.CategorySubscriptions;
            IEnumerable<Remark> activeRemarks = Items.Where(remark =>
                remark.Value.StartTime.UtcValue <= currentUtcTime &&
                remark.Value.CurrentEndTime.UtcValue >= currentUtcTime &&
                remark.Value.HasSubscribedCategory(subscribedCategories)).Select(keyValuePair => keyValuePair.Value);

            return activeRemarks;
        }

        /// <summary>
        /// No time window is applied, so upcoming and expired remarks are returned too when any of
        /// their three unread flags is set. A remark is left out when HasSubscribedCategory rejects
        /// the current subscriptions.
        /// </summary>
        public IEnumerable<Remark> GetUnreadRemarks()
        {
            var subscribedCategories = DatabaseFactory.CurrentDatabase().Categorizations.CategorySubscriptions;
            IEnumerable<Remark> unreadRemarks = Items.Where(remark => remark.Value.HasSubscribedCategory(subscribedCategories) &&
                (remark.Value.IsUnread || remark.Value.IsStatusUpdateUnread || remark.Value.IsResolveMessageUnread)).Select(keyValuePair => keyValuePair.Value);

            return unreadRemarks;
        }

        /// <summary>
        /// StartTime must be strictly after now. A remark starting exactly at the captured instant
        /// is counted by GetActiveRemarks, not here, so the two sets do not overlap.
        /// </summary>
        public IEnumerable<Remark> GetUpcomingRemarks()
        {
            var subscribedCategories = DatabaseFactory.CurrentDatabase().Categorizations.CategorySubscriptions;
            var currentUtcTime = DateTime.UtcNow;
            IEnumerable<Remark> upcomingRemarks = Items.Where(remark =>
                remark.Value.StartTime.UtcValue > currentUtcTime &&
                remark.Value.CurrentEndTime.UtcValue > currentUtcTime &&
                remark.Value.HasSubscribedCategory(subscribedCategories)).Select(remark => remark.Value);

            return upcomingRemarks;
        }

        /// <summary>
        /// Expiry is decided by Remark.IsExpired, not by comparing with a time captured here, so
        /// this set is not built from the same instant as the active and upcoming queries.
        /// </summary>
        public IEnumerable<Remark> GetExpiredRemarks()
        {
            var subscribedCategories = DatabaseFactory.CurrentDatabase().Categorizations.CategorySubscriptions;
            IEnumerable<Remark> expiredRemarks = Items.Where(remark =>
                remark.Value.IsExpired() &&
                remark.Value.HasSubscribedCategory(subscribedCategories)).Select(remark => remark.Value);

            return expiredRemarks;
        }

        public async Task RemoveRemarksByRegistrationIdAsync(Guid registrationId)
        {
            // ToList takes a snapshot first, so the loop below removes from Items without also
            // enumerating it through a deferred query.
            List<KeyValuePair<Guid, Remark>> itemsToRemove = Items.Where(item => item.Value.RegistrationId == registrationId).ToList();
            // With the handlers detached, these removals do not trigger Remarks_ItemRemoved and
            // its RemoveFromDatabase call. The handlers are attached again after the loop.
            RemoveRemarkListEventHandler();
            foreach (KeyValuePair<Guid, Remark> itemToRemove in itemsToRemove)
            {
                // Removes by the remark's own RemarkId, not by the snapshot's key. The two must
                // agree for the entry to be found.
                await Items.TryRemoveAsync(itemToRemove.Value.RemarkId, false);
            }
            AddRemarkListEventHandler();
        }

        public async Task RemoveFromHistoryByRegistrationIdAsync(Guid registrationId)
        {
            // Same snapshot, detach, remove and reattach sequence as for remarks, applied to
            // History and its handlers.
            List<KeyValuePair<Guid, HistoryRemark>> itemsToRemove = History.Where(item => item.Value.RegistrationId == registrationId).ToList();
            RemoveHistoryEventHandler();
            foreach (KeyValuePair<Guid, HistoryRemark> itemToRemove in itemsToRemove)
            {
                await History.TryRemoveAsync(itemToRemove.Value.HistoryId, false);
            }
            AddHistoryEventHandler();
        }

        public async Task RemoveFromConfirmationsByRegistrationIdAsync(Guid registrationId)
        {
            // Same sequence again for Confirmations. Entries are removed by the confirmation's Id.
            List<KeyValuePair<Guid, RemarkConfirmation>> itemsToRemove = Confirmations.Where(item => item.Value.RegistrationId == registrationId).ToList();
            RemoveRemarksConfirmationsEventHandler();
            foreach (KeyValuePair<Guid, RemarkConfirmation> itemToRemove in itemsToRemove)
            {
                await Confirmations.TryRemoveAsync(itemToRemove.Value.Id, false);
            }
            AddRemarksConfirmationsEventHandler();
        }

        /// <summary>
        /// Reads remarks and history through DatabaseFactory.CurrentDatabase() while iterating this
        /// instance's Confirmations. It changes confirmation objects in place and calls no save
        /// itself. A confirmation that matches none of the branches stays Enabled and is examined
        /// again on the next call.
        /// </summary>
        public void UpdateRemarksConfirmationStatus()
        {
            // With no remarks and no history there is nothing to derive a state from, so every
            // confirmation is left untouched.
            if (!DatabaseFactory.CurrentDatabase().Remarks.Items.Any() && !DatabaseFactory.CurrentDatabase().Remarks.History.Any())
            {
                return;
            }
            // A deferred projection of subscribed CategoryIds. Each Contains call below enumerates
            // the subscriptions again.
            var subscribedCategories = DatabaseFactory.CurrentDatabase().Categorizations.CategorySubscriptions.Select(subscription => subscription.Value.CategoryId);

            foreach (KeyValuePair<Guid, RemarkConfirmation> confirmation in Confirmations)
            {
                // Only Enabled confirmations are processed. Once one is set to Pending, later
                // calls skip it.
                if (confirmation.Value.State == ConfirmationState.Enabled)
                {
                    // Deferred query of the history entries for the confirmed remark. It is
                    // re-evaluated by each Any, Where and Min below.
                    IEnumerable<KeyValuePair<Guid, HistoryRemark>> localHistory = DatabaseFactory.CurrentDatabase().Remarks.History.Where(
                        historyItem => historyItem.Value.RemarkId == confirmation.Value.RemarkId);
                    // A history entry for the remark counts as proof it was read. Otherwise the
                    // live remark in Items is examined.
                    if (confirmation.Value.FragmentType == RemarkFragmentType.Remark)
                    {
                        if (localHistory.Any())
                        {
                            confirmation.Value.State = ConfirmationState.Pending;
                            confirmation.Value.Type = ConfirmationType.Read;
                            // The ?? keeps a timestamp that was already recorded and only fills
                            // one that is missing with the current UTC time.
                            confirmation.Value.AffectedTimestamp = confirmation.Value.AffectedTimestamp ?? DateTime.UtcNow;
                            confirmation.Value.DisplayedTimestamp = confirmation.Value.DisplayedTimestamp ?? DateTime.UtcNow;
                            // The earliest ViewedAt wins. With entries viewed at 09:10 and 08:55,
                            // ReadTimestamp becomes 08:55. If no entry has a ViewedAt, the generic
                            // Min over an empty nullable sequence yields null, while Type is still
                            // Read.
                            confirmation.Value.ReadTimestamp = localHistory.Where(item => item.Value.ViewedAt != null).Min(item => item.Value.ViewedAt);
                        }
                        else if (DatabaseFactory.CurrentDatabase().Remarks.Items.TryGetValue(confirmation.Value.RemarkId, out Remark remark))
                        {
                            // A remark without restrictions always passes. A restricted remark
                            // passes only if at least one restriction's CategoryId is subscribed;
                            // otherwise the confirmation is skipped and stays Enabled.
                            if (remark.CategoryRestrictions.Any())
                            {
                                if (!remark.CategoryRestrictions.Any(categoryRestriction => subscribedCategories.Contains(categoryRestriction.Value.CategoryId)))
                                {
                                    continue;
                                }
                            }
                            // The remark's own ViewedAt becomes the ReadTimestamp, and any missing
                            // affected and displayed times are filled with now.
                            if (remark.ViewedAt != null)
                            {
                                confirmation.Value.State = ConfirmationState.Pending;
                                confirmation.Value.Type = ConfirmationType.Read;
                                confirmation.Value.AffectedTimestamp = confirmation.Value.AffectedTimestamp ?? DateTime.UtcNow;
                                confirmation.Value.DisplayedTimestamp = confirmation.Value.DisplayedTimestamp ?? DateTime.UtcNow;
                                confirmation.Value.ReadTimestamp = remark.ViewedAt;
                            }
                            else if (remark.RequiredConfirmation.HasFlag(ConfirmationType.Affected))
                            {
                                // Reached only when the remark is unviewed but its
                                // RequiredConfirmation includes the Affected flag. Without that
                                // flag the confirmation stays Enabled. The type follows the
                                // furthest timestamp already recorded: Read if ReadTimestamp is
                                // set, else Displayed if DisplayedTimestamp is set, else Affected
                                // with AffectedTimestamp filled.
                                confirmation.Value.State = ConfirmationState.Pending;
                                if (confirmation.Value.ReadTimestamp != null)
                                {
                                    confirmation.Value.Type = ConfirmationType.Read;
                                }
                                else
                                {
                                    if (confirmation.Value.DisplayedTimestamp != null)
                                    {
                                        confirmation.Value.Type = ConfirmationType.Displayed;
                                    }
                                    else
                                    {
                                        confirmation.Value.Type = ConfirmationType.Affected;
                                        confirmation.Value.AffectedTimestamp = confirmation.Value.AffectedTimestamp ?? DateTime.UtcNow;
                                    }
                                }
                            }
                        }
                    }
                    else if (confirmation.Value.FragmentType == RemarkFragmentType.StatusUpdate)
                    {
                        // A status-update confirmation without a FragmentId matches nothing and
                        // stays Enabled.
                        if (confirmation.Value.FragmentId != null)
                        {
                            // The property pattern skips history entries whose StatusUpdate is
                            // null. Matches are those whose OriginStatusUpdateId equals
                            // FragmentId, among entries already limited to this RemarkId.
                            IEnumerable<KeyValuePair<Guid, HistoryRemark>> statusUpdates = localHistory.Where(
                                    historyItem => historyItem.Value.StatusUpdate is {OriginStatusUpdateId: var update} && update == confirmation.Value.FragmentId!.Value);
                            if (statusUpdates.Any())
                            {
                                confirmation.Value.State = ConfirmationState.Pending;
                                confirmation.Value.Type = ConfirmationType.Read;
                                confirmation.Value.AffectedTimestamp = confirmation.Value.AffectedTimestamp ?? DateTime.UtcNow;
                                confirmation.Value.DisplayedTimestamp = confirmation.Value.DisplayedTimestamp ?? DateTime.UtcNow;
                                // The earliest status-update view among the matches, or null when
                                // none of them records a ViewedAt.
                                confirmation.Value.ReadTimestamp =
                                    statusUpdates.Where(item => item.Value.StatusUpdate?.ViewedAt != null).Min(item => item.Value.StatusUpdate?.ViewedAt);
                            }
                            else if (DatabaseFactory.CurrentDatabase().Remarks.Items.TryGetValue(confirmation.Value.RemarkId, out Remark remark)
                                && remark.StatusUpdate != null)
                            {
                                // Same category check as for the remark fragment: restricted
                                // remarks with no subscribed category leave the confirmation
                                // Enabled.
                                if (remark.CategoryRestrictions.Any())
                                {
                                    if (!remark.CategoryRestrictions.Any(categoryRestriction => subscribedCategories.Contains(categoryRestriction.Value.CategoryId)))
                                    {
                                        continue;
                                    }
                                }
                                // Viewing the status update, not the remark itself, is what makes
                                // this confirmation Read.
                                if (remark.StatusUpdate.ViewedAt != null)
                                {
                                    confirmation.Value.State = ConfirmationState.Pending;
                                    confirmation.Value.Type = ConfirmationType.Read;
                                    confirmation.Value.AffectedTimestamp = confirmation.Value.AffectedTimestamp ?? DateTime.UtcNow;
                                    confirmation.Value.DisplayedTimestamp = confirmation.Value.DisplayedTimestamp ?? DateTime.UtcNow;
                                    confirmation.Value.ReadTimestamp = remark.StatusUpdate.ViewedAt;
                                    continue;
                                }
                                // Without the Affected flag in RequiredConfirmation, an unviewed
                                // status update leaves the confirmation Enabled.
                                if (!remark.RequiredConfirmation.HasFlag(ConfirmationType.Affected))
                                {
                                    continue;
                                }
                                // The type is chosen by the same precedence as for remarks: an
                                // existing ReadTimestamp gives Read, then DisplayedTimestamp gives
                                // Displayed, and otherwise Affected with the current time stored.
                                confirmation.Value.State = ConfirmationState.Pending;
                                if (confirmation.Value.ReadTimestamp != null)
                                {
                                    confirmation.Value.Type = ConfirmationType.Read;
                                    continue;
                                }
                                if (confirmation.Value.DisplayedTimestamp != null)
                                {
                                    confirmation.Value.Type = ConfirmationType.Displayed;
                                    continue;
                                }
                                confirmation.Value.Type = ConfirmationType.Affected;
                                confirmation.Value.AffectedTimestamp = confirmation.Value.AffectedTimestamp ?? DateTime.UtcNow;
                                continue;
                            }
                        }
                    }
                    else if (confirmation.Value.FragmentType == RemarkFragmentType.Resolve)
                    {
                        // Only history entries that carry a ResolveMessage count as evidence that
                        // the resolve message was read.
                        IEnumerable<KeyValuePair<Guid, HistoryRemark>> localHistoryWithResolveMessage = localHistory.Where(historyItem =>
                            historyItem.Value.RemarkId == confirmation.Value.RemarkId && historyItem.Value.ResolveMessage != null);
                        if (localHistoryWithResolveMessage.Any())
                        {
                            confirmation.Value.State = ConfirmationState.Pending;
                            confirmation.Value.Type = ConfirmationType.Read;
                            confirmation.Value.AffectedTimestamp = confirmation.Value.AffectedTimestamp ?? DateTime.UtcNow;
                            confirmation.Value.DisplayedTimestamp = confirmation.Value.DisplayedTimestamp ?? DateTime.UtcNow;
                            // The pattern {ViewedAt: { }} keeps entries whose resolve message has
                            // a non-null ViewedAt. The earliest one becomes ReadTimestamp, or null
                            // when there are none.
                            confirmation.Value.ReadTimestamp = localHistoryWithResolveMessage.Where(item => item.Value.ResolveMessage is {ViewedAt: { }})
                                .Min(item => item.Value.ResolveMessage?.ViewedAt);
                        }
                        else if (DatabaseFactory.CurrentDatabase().Remarks.Items.TryGetValue(confirmation.Value.RemarkId, out Remark remark) &&
                            remark.ResolveMessage != null)
                        {
                            // Same category check as the other fragments. An unsubscribed
                            // restricted remark leaves the confirmation Enabled.
                            if (remark.CategoryRestrictions.Any())
                            {
                                if (!remark.CategoryRestrictions.Any(categoryRestriction => subscribedCategories.Contains(categoryRestriction.Value.CategoryId)))
                                {
                                    continue;
                                }
                            }
                            // The resolve message's ViewedAt is used as the read time, and earlier
                            // timestamps are kept where present.
                            if (remark.ResolveMessage.ViewedAt != null)
                            {
                                confirmation.Value.State = ConfirmationState.Pending;
                                confirmation.Value.Type = ConfirmationType.Read;
                                confirmation.Value.AffectedTimestamp = confirmation.Value.AffectedTimestamp ?? DateTime.UtcNow;
                                confirmation.Value.DisplayedTimestamp = confirmation.Value.DisplayedTimestamp ?? DateTime.UtcNow;
                                confirmation.Value.ReadTimestamp = remark.ResolveMessage.ViewedAt;
                            }
                            else if (remark.RequiredConfirmation.HasFlag(ConfirmationType.Affected))
                            {
                                // Same precedence as for the other fragments: ReadTimestamp gives
                                // Read, then DisplayedTimestamp gives Displayed, else Affected
                                // with the current time stored.
                                confirmation.Value.State = ConfirmationState.Pending;
                                if (confirmation.Value.ReadTimestamp != null)
                                {
                                    confirmation.Value.Type = ConfirmationType.Read;
                                }
                                else
                                {
                                    if (confirmation.Value.DisplayedTimestamp != null)
                                    {
                                        confirmation.Value.Type = ConfirmationType.Displayed;
                                    }
                                    else
                                    {
                                        confirmation.Value.Type = ConfirmationType.Affected;
                                        confirmation.Value.AffectedTimestamp = confirmation.Value.AffectedTimestamp ?? DateTime.UtcNow;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        #region Event Handler for lists
        /// <summary>
        /// async void, so the code raising ItemAdded does not wait for the save to finish. Passes
        /// true for newly added remarks and false from the update handler.
        /// </summary>
        private async void Remarks_ItemAdded(object? sender, Remark remark)
        {
            await remark.SaveToDatabase(true);
        }

        private async void Remarks_ItemUpdated(object? sender, Remark remark)
        {
            await remark.SaveToDatabase(false);
        }

        /// <summary>
        /// Not reached during RemoveRemarksByRegistrationIdAsync, which detaches this handler for
        /// the duration of its removals.
        /// </summary>
        private async void Remarks_ItemRemoved(object? sender, Remark remark)
        {
            await remark.RemoveFromDatabase();
        }

        /// <summary>
        /// History handlers follow the remark pattern: true on add, false on update,
        /// RemoveFromDatabase on removal, none awaited by the raiser.
        /// </summary>
        private async void History_ItemAdded(object? sender, HistoryRemark remark)
        {
            await remark.SaveToDatabase(true);
        }

        private async void History_ItemUpdated(object? sender, HistoryRemark remark)
        {
            await remark.SaveToDatabase(false);
        }

        private async void History_ItemRemoved(object? sender, HistoryRemark remark)
        {
            await remark.RemoveFromDatabase();
        }

        /// <summary>
        /// Settings have no bulk removal method here, so these handlers are only detached through
        /// RemoveRemarksSettingsEventHandler.
        /// </summary>
        private async void Settings_ItemAdded(object? sender, RemarksSettings settings)
        {
            await settings.SaveToDatabase(true);
        }

        private async void Settings_ItemUpdated(object? sender, RemarksSettings settings)
        {
            await settings.SaveToDatabase(false);
        }

        private async void Settings_ItemRemoved(object? sender, RemarksSettings settings)
        {
            await settings.RemoveFromDatabase();
        }

        /// <summary>
        /// Confirmations changed in place by UpdateRemarksConfirmationStatus reach this pattern
        /// only if the collection itself raises ItemUpdated for them.
        /// </summary>
        private async void Confirmations_ItemAdded(object? sender, RemarkConfirmation confirmation)
        {
            await confirmation.SaveToDatabase(true);
        }

        private async void Confirmations_ItemUpdated(object? sender, RemarkConfirmation confirmation)
        {
            await confirmation.SaveToDatabase(false);
        }

        private async void Confirmations_ItemRemoved(object? sender, RemarkConfirmation confirmation)
        {
            await confirmation.RemoveFromDatabase();
        }
        #endregion Event Handler for lists
    }
}
