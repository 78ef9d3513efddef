/*
 * Keeps a per-remark history of what the user has already viewed, in the database's
 * Remarks.History store keyed by HistoryId. The public AddRemarkToHistory first drops any unviewed
 * status update or resolve message, then loads the stored entries for the same RemarkId. It then
 * tries three cases in order: plain remark, resolve message, status update. The first case that
 * stores an entry ends the call. An entry is kept only if it was viewed and its end time plus a
 * per-registration expiration offset is still in the future.
 */
using PRIRADEX.bellatia.MobileClient.PersistentStorage;
using PRIRADEX.bellatia.MobileClient.PersistentStorage.Models;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace PRIRADEX.bellatia.MobileClient.Remarks
{
    public static class RemarkHistoryManager
    {
        public static event EventHandler RemarksHistoryListChanged;

        public static event EventHandler RemarksHistoryRestoreFinished;

        public static async Task AddRemarkToHistory(HistoryRemark remark)
        {
            // Defaults to raising RemarksHistoryListChanged after a successful store.
            await AddRemarkToHistory(remark, true);
        }

        public static async Task AddRemarkToHistory(HistoryRemark remark, bool raiseHistoryChanged)
        {
            // This mutates the caller's object: an unviewed status update or resolve message is
            // removed so history holds only parts the user has seen.
            if (remark.StatusUpdate != null)
            {
                if (!remark.StatusUpdate.ViewedAt.HasValue)
                {
                    remark.StatusUpdate = null;
                }
            }

            if (remark.ResolveMessage != null)
            {
                if (!remark.ResolveMessage.ViewedAt.HasValue)
                {
                    remark.ResolveMessage = null;
                }
            }

            // All stored entries for this RemarkId, used by the three helpers below for their
            // duplicate checks.
            var storedHistoryRemarks = DatabaseFactory.CurrentDatabase().Remarks.History
                .Where(historyItem => historyItem.Value.RemarkId == remark.RemarkId)
                .Select(historyItem => historyItem.Value)
                .ToList();

            // Each helper returns true only when it stored something, so at most one history entry
            // is written per call.
            if (await AddRemarkToHistory(storedHistoryRemarks, remark, raiseHistoryChanged))
            {
                return;
            }

            if (await AddResolveMessageToHistory(storedHistoryRemarks, remark, raiseHistoryChanged))
            {
                return;
            }

            await AddStatusUpdateToHistory(storedHistoryRemarks, remark, raiseHistoryChanged);
        }

        private static async Task StoreRemarkInHistory(HistoryRemark remark, bool raiseHistoryChanged)
        {
            // AddOrUpdateAsync is keyed by HistoryId, so storing an entry with an existing
            // HistoryId replaces it rather than adding a second one.
            await DatabaseFactory.CurrentDatabase().Remarks.History.AddOrUpdateAsync(remark.HistoryId, remark);
            if (raiseHistoryChanged)
            {
                RaiseRemarksHistoryListChanged();
            }
        }

        private static int GetHistoryOffset(Guid registrationId)
        {
            // Registrations without stored settings fall back to a 14-day history window.
            if (!DatabaseFactory.CurrentDatabase().Remarks.Settings.TryGetValue(registrationId, out RemarksSettings remarksSettings))
            {
                // Not found
                return 14;
            }

            return remarksSettings.HistoryExpirationOffset;
        }

        private static bool IsSeenAndValid(Guid registrationId, DateTime endTime, DateTime? viewedAt)
        {
            // Example: endTime of the 1st with an offset of 14 stays valid until the 15th,
            // compared against UtcNow, so endTime must be UTC; a null viewedAt is never valid.
            return viewedAt != null && (endTime.AddDays(GetHistoryOffset(registrationId)) > DateTime.UtcNow);
        }

        private static async Task<bool> AddRemarkToHistory(System.Collections.Generic.IEnumerable<HistoryRemark> storedHistoryRemarks, HistoryRemark remark, bool raiseHistoryChanged)
        {
            // Any stored entry that is neither a resolve message nor a status update counts as the
            // plain remark already being in history.
            var storedRemark = storedHistoryRemarks.FirstOrDefault(x => !x.IsResolveMessage && !x.IsStatusUpdate);

            // The plain case is rejected if the remark is unviewed, is itself a resolve or status
            // item, is past its window, or is already stored.
            bool isResolveMessageOrStatusUpdate = remark.IsResolveMessage || remark.IsStatusUpdate;

            // Should we add the remark to the history?
            if (remark.ViewedAt == null || isResolveMessageOrStatusUpdate || !IsSeenAndValid(remark.RegistrationId, remark.CurrentEndTime.UtcValue, remark.ViewedAt) || storedRemark != null)
            {
                return false;
            }

            if (remark.StatusUpdate != null)
            {
                if (!remark.StatusUpdate.ViewedAt.HasValue)
                {
                    remark.StatusUpdate = null;
                }
            }

            if (remark.ResolveMessage != null)
            {
                if (!remark.ResolveMessage.ViewedAt.HasValue)
                {
                    remark.ResolveMessage = null;
                }
            }

            await StoreRemarkInHistory(remark, raiseHistoryChanged);
            return true;
        }

        private static async Task<bool> AddStatusUpdateToHistory(System.Collections.Generic.IEnumerable<HistoryRemark> storedHistoryRemarks, HistoryRemark remark, bool raiseHistoryChanged)
        {
            // Assumes StatusUpdate is non-null whenever IsStatusUpdate is set; the window runs
            // from the remark's CurrentEndTime, and duplicates are detected by
            // OriginStatusUpdateId.
            if (!remark.IsStatusUpdate || !IsSeenAndValid(remark.RegistrationId, remark.CurrentEndTime.UtcValue, remark.StatusUpdate.ViewedAt)
                || storedHistoryRemarks.FirstOrDefault(x => x.StatusUpdate != null && x.StatusUpdate.OriginStatusUpdateId == remark.StatusUpdate.OriginStatusUpdateId) != null)
            {
                return false;
            }

            // The resolve message is removed so this entry records only the status update.
            if (remark.ResolveMessage != null)
            {
                // Set to null to not store the resolve message
                remark.ResolveMessage = null;
            }

            await StoreRemarkInHistory(remark, raiseHistoryChanged);
            return true;
        }

        private static async Task<bool> AddResolveMessageToHistory(System.Collections.Generic.IEnumerable<HistoryRemark> storedHistoryRemarks, HistoryRemark remark, bool raiseHistoryChanged)
        {
            // Unlike the other cases, the window is measured from the resolve message's own
            // EndTime.
            if (remark.IsResolveMessage && IsSeenAndValid(remark.RegistrationId, remark.ResolveMessage.EndTime.UtcValue, remark.ResolveMessage.ViewedAt))
            {
                // Any stored resolve message for this RemarkId blocks the store, so each remark
                // gets at most one resolve entry.
                if (storedHistoryRemarks.FirstOrDefault(x => x.ResolveMessage != null) != null)
                {
                    return false;
                }

                if (remark.StatusUpdate != null)
                {
                    // Set to null to not store the status update
                    remark.StatusUpdate = null;
                }

                await StoreRemarkInHistory(remark, raiseHistoryChanged);
                return true;
            }

            return false;
        }

        private static void RaiseRemarksHistoryListChanged()
        {
            // The sender is null because the events are static and have no instance.
            RemarksHistoryListChanged?.Invoke(null, EventArgs.Empty);
        }

        private static void RaiseRemarksHistoryRestoreFinished()
        {
            RemarksHistoryRestoreFinished?.Invoke(null, EventArgs.Empty);
        }
    }
}
