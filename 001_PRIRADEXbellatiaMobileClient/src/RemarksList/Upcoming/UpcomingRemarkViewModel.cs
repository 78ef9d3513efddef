using System;
using System.Collections.Generic;
using PRIRADEX.bellatia.MobileClient.Attributes;
using PRIRADEX.bellatia.MobileClient.Extensions;
using PRIRADEX.bellatia.MobileClient.Properties;

namespace PRIRADEX.bellatia.MobileClient.RemarksList.Upcoming
{
    /// <summary>
    /// View model for an upcoming remark that overrides only the validity period text; all other
    /// state and behaviour come from RemarkBaseViewModel.
    /// </summary>
    public class UpcomingRemarkViewModel : RemarkBaseViewModel
    {
        /// <summary>
        /// Marked as depending on CurrentRemarkDisplayLanguage because the start time is formatted
        /// in that language. The text shows only a caption and StartTime, ignoring EndTime and the
        /// show flags.
        /// </summary>
        [DependsOnProperty(nameof(CurrentRemarkDisplayLanguage))]
        public override string ValidyPeriod => Resources.Details_Period_Caption_StartTimeOnly + ": " + StartTime.ToLiteralDateTimeString(CurrentRemarkDisplayLanguage);

        /// <summary>
        /// Passes every argument unchanged to the base constructor and adds no state of its own.
        /// </summary>
        public UpcomingRemarkViewModel(Guid remarkId, Dictionary<string, string> reason, Dictionary<string, string> message, bool showStartTime, DateTime startTime, bool showEndTime, DateTime endTime, IEnumerable<string> categoryRestrictions, bool isStatusUpdate, bool isResolveMessage, bool hasUnreadFragment, bool needsConfirmationTypeUpdate, bool isEndTimeResolveTime) 
            : base(remarkId, reason, message, showStartTime, startTime, showEndTime, endTime, categoryRestrictions, isStatusUpdate, isResolveMessage, hasUnreadFragment, needsConfirmationTypeUpdate, isEndTimeResolveTime)
        {

        }
    }
}
