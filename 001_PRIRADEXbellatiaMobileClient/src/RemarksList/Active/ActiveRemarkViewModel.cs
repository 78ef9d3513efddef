/*
 * A remark view model that adds no members of its own; its constructor hands every argument, in
 * the same order, to RemarkBaseViewModel.
 */
using System;
using System.Collections.Generic;

namespace PRIRADEX.bellatia.MobileClient.RemarksList.Active
{
    public class ActiveRemarkViewModel : RemarkBaseViewModel
    {
        /// <summary>
        /// Arguments such as showStartTime with startTime pass through unchanged, since this
        /// constructor does no validation or defaulting itself.
        /// </summary>
        public ActiveRemarkViewModel(Guid remarkId,
            Dictionary<string, string> reason,
            Dictionary<string, string> message,
            bool showStartTime, DateTime startTime,
            bool showEndTime, DateTime endTime,
            IEnumerable<string> categoryRestrictions,
            bool isStatusUpdate, bool isResolveMessage,
            bool hasUnreadFragment, bool needsConfirmationTypeUpdate,
            bool isEndTimeResolveTime)
            : base(remarkId, reason, message,
                showStartTime, startTime, showEndTime, endTime,
                categoryRestrictions, isStatusUpdate, isResolveMessage,
                hasUnreadFragment, needsConfirmationTypeUpdate, isEndTimeResolveTime) { }
    }
}
