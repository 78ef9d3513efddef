using System;
using System.Collections.Generic;

namespace PRIRADEX.bellatia.MobileClient.RemarksList.Unread
{
    /// <summary>
    /// View model for unread remarks.
    /// </summary>
    public class UnreadRemarkViewModel : RemarkBaseViewModel
    {
        /// <summary>
        /// New instance of an <see cref="UnreadRemarkViewModel"/>.
        /// </summary>
        /// <param name="remarkId">The remark's reference id.</param>
        /// <param name="reason">The remark's reason in all available languages, keyed by the language.</param>
        /// <param name="message">The remark's message in all available languages, keyed by the language.</param>
        /// <param name="showStartTime">true if the remark should display the start time, flase otherwise.</param>
        /// <param name="startTime">The start time of the remark events.</param>
        /// <param name="showEndTime">true if the remark should display the end time, flase otherwise.</param>
        /// <param name="endTime">The end time of the remark events.</param>
        /// <param name="categoryRestrictions">The reasons that this remark is restricted to.</param>
        /// <param name="isStatusUpdate">If the <see cref="UnreadRemarkViewModel"/> is a status update for a previously shown <see cref="RemarkViewModel"/>.</param>
        /// <param name="isResolveMessage">If the <see cref="UnreadRemarkViewModel"/> is a resolve message for a previously shown <see cref="RemarkViewModel"/>.</param>
        /// <param name="hasUnreadFragment">if the <see cref="UnreadRemarkViewModel"/> is an unread fragment of a previously shown remark.</param>
        /// <param name="needsConfirmationTypeUpdate">if the <see cref="UnreadRemarkViewModel"/> needs its confirmation type updated.</param>
        /// <param name="isEndTimeResolveTime">If the <see cref="UnreadRemarkViewModel"/> should use the <see cref="RemarkBaseViewModel.EndTime"/> as it's remark's resolve time.</param>
        public UnreadRemarkViewModel(Guid remarkId, Dictionary<string, string> reason, Dictionary<string, string> message, bool showStartTime, DateTime startTime, bool showEndTime, DateTime endTime, IEnumerable<string> categoryRestrictions, bool isStatusUpdate, bool isResolveMessage, bool hasUnreadFragment, bool needsConfirmationTypeUpdate, bool isEndTimeResolveTime) : base(remarkId, reason, message, showStartTime, startTime, showEndTime, endTime, categoryRestrictions, isStatusUpdate, isResolveMessage, hasUnreadFragment, needsConfirmationTypeUpdate, isEndTimeResolveTime)
        {
            /* Intentionally left blank. */
        }
    }
}
