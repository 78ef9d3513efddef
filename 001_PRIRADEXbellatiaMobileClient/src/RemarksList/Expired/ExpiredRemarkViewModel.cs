using System;
using System.Collections.Generic;

namespace PRIRADEX.bellatia.MobileClient.RemarksList.Expired
{
    /// <summary>
    /// Adds no members and only forwards its arguments unchanged and in the same order to
    /// RemarkBaseViewModel, so all state and behaviour of an expired remark come from the base
    /// class. Having a separate type lets an expired notice be told apart from other remarks by its
    /// type alone. Any change to the base constructor's parameters must be repeated here, because
    /// thirteen arguments are passed by position and adjacent booleans can be swapped without a
    /// compile error.
    /// </summary>
    public class ExpiredRemarkViewModel : RemarkBaseViewModel
    {
        /// <summary>
        /// This class holds all the information on a remark.
        /// </summary>
        /// <param name="remarkId">ID.</param>
        /// <param name="reason">Reason.</param>
        /// <param name="message">Message.</param>
        /// <param name="showStartTime">If set to <c>true</c> [show start time].</param>
        /// <param name="startTime">Start time.</param>
        /// <param name="showEndTime">If set to <c>true</c> [show end time].</param>
        /// <param name="endTime">End time.</param>
        /// <param name="categoryRestrictions">Category restrictions.</param>
        /// <param name="hasUnreadFragment">If set to <c>true</c> [has unread fragment].</param>
        /// <param name="needsConfirmationTypeUpdate">If set to <c>true</c> [needs confirmation type update].</param>
        public ExpiredRemarkViewModel(
            Guid remarkId, 
            Dictionary<string, string> reason, 
            Dictionary<string, string> message, 
            bool showStartTime, 
            DateTime startTime, 
            bool showEndTime, 
            DateTime endTime, 
            IEnumerable<string> categoryRestrictions, 
            bool isStatusUpdate,
            bool isResolveMessage,
            bool hasUnreadFragment, 
            bool needsConfirmationTypeUpdate,
            bool isEndTimeResolveTime)
            : base(remarkId, 
                  reason, 
                  message, 
                  showStartTime, 
                  startTime, 
                  showEndTime, 
                  endTime, 
                  categoryRestrictions, 
                  isStatusUpdate, 
                  isResolveMessage, 
                  hasUnreadFragment, 
                  needsConfirmationTypeUpdate,
                  isEndTimeResolveTime)
        {
        }
    }
}
