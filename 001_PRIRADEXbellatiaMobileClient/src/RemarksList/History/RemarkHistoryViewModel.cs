using PRIRADEX.bellatia.MobileClient.Attributes;
using PRIRADEX.bellatia.MobileClient.Extensions;
using PRIRADEX.bellatia.MobileClient.Properties;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIRADEX.bellatia.MobileClient.RemarksList.History
{
    /// <summary>
    /// View model of a remark history.
    /// </summary>
    public class RemarkHistoryViewModel : RemarkBaseViewModel
    {
        /// <summary>
        /// Get the history id for the <see cref="RemarkHistoryViewModel"/>.
        /// </summary>
        public Guid HistoryId { get; }
        /// <summary>
        /// Get or set the time of when the remark at the time of history save got viewed.
        /// </summary>
        public DateTime? RemarkViewedAt
        {
            get => _remarkViewedAt;
            set => NotifyIf(_remarkViewedAt != value, () => _remarkViewedAt = value);
        }
        private DateTime? _remarkViewedAt;
        /// <summary>
        /// Get or set the time of when the remark's status update got viewed.
        /// </summary>
        public DateTime? StatusUpdateViewedAt
        {
            get => _statusUpdateViewedAt;
            set => NotifyIf(_statusUpdateViewedAt != value, () => _statusUpdateViewedAt = value);
        }
        private DateTime? _statusUpdateViewedAt;
        /// <summary>
        /// Get or set the time of when the remark's resolve message got viewed.
        /// </summary>
        public DateTime? ResolveMessageViewedAt
        {
            get => _resolveMessageViewedAt;
            set => NotifyIf(_resolveMessageViewedAt != value, () => _resolveMessageViewedAt = value);
        }
        private DateTime? _resolveMessageViewedAt;
        /// <summary>
        /// Get or set the remark's status update message.
        /// </summary>
        public Dictionary<string, string> StatusUpdateMessage
        {
            get => _statusUpdateMessage;
            set => NotifyIf(_statusUpdateMessage != value, () => _statusUpdateMessage = value);
        }
        private Dictionary<string, string> _statusUpdateMessage;
        /// <summary>
        /// Get or set the remark's resolve message.
        /// </summary>
        public Dictionary<string, string> ResolveMessageMessage
        {
            get => _resolveMessageMessage;
            set => NotifyIf(_resolveMessageMessage != value, () => _resolveMessageMessage = value);
        }
        private Dictionary<string, string> _resolveMessageMessage;

        /// <summary>
        /// Get the <see cref="RemarkHistoryViewModel"/>'s message based on if it is a remark, resolve message or status update.
        /// </summary>
        [DependsOnProperty(nameof(CurrentRemarkDisplayLanguage))]
        public string HistoryMessage
        {
            get
            {
                if (IsResolveMessage)
                {
                    return ResolveMessageMessage.Any() ? ResolveMessageMessage[CurrentRemarkDisplayLanguage] : string.Empty;
                }
                else if (IsStatusUpdate)
                {
                    return StatusUpdateMessage[CurrentRemarkDisplayLanguage];
                }
                else
                {
                    return Message[CurrentRemarkDisplayLanguage];
                }
            }
        }
        /// <summary>
        /// Get the <see cref="RemarkHistoryViewModel"/>'s viewed at based on if it is a remark, resolve message or status update.
        /// </summary>
        public DateTime ViewedAt
        {
            get
            {
                if (IsResolveMessage)
                {
                    return ResolveMessageViewedAt ?? DateTime.MinValue;
                }
                else if (IsStatusUpdate)
                {
                    return StatusUpdateViewedAt ?? DateTime.MinValue;
                }
                else
                {
                    return RemarkViewedAt ?? DateTime.MinValue;
                }
            }
        }
        /// <summary>
        /// Get the Viewed at including a literal string format.
        /// </summary>
        [DependsOnProperty(nameof(CurrentRemarkDisplayLanguage))]
        public string ViewedAtString
        {
            get => $"{Resources.Details_ViewedAt}: {ViewedAt.ToLiteralDateTimeString(CurrentRemarkDisplayLanguage)}";
        }

        /// <summary>
        /// New instance of an <see cref="RemarkHistoryViewModel"/>.
        /// </summary>
        /// <param name="historyId">The history's reference id.</param>
        /// <param name="remarkId">The remark's reference id.</param>
        /// <param name="reason">The remark's reason in all available languageds, keyed by the language.</param>
        /// <param name="message">The remark's message in all available languageds, keyed by the language.</param>
        /// <param name="statusUpdateMessage">The remark's status update message in all available languageds, keyed by the language.</param>
        /// <param name="resolveMessageMessage">The remark's resolve message in all available languageds, keyed by the language.</param>
        /// <param name="showStartTime">true if the remark should display the start time, flase otherwise.</param>
        /// <param name="startTime">The start time of the remark events.</param>
        /// <param name="showEndTime">true if the remark should display the end time, flase otherwise.</param>
        /// <param name="endTime">The end time of the remark events.</param>
        /// <param name="remarkViewedAt">The time of when the remark was viewed if it was viewed.</param>
        /// <param name="statusUpdateViewedAt">The time of when the remark's status update was viewed if it was viewed.</param>
        /// <param name="resolveMessageViewedAt">The time of when the remark's resolve message was viewed if it was viewed.</param>
        /// <param name="categoryRestrictions">The reasons that this remark is restricted to.</param>
        /// <param name="isStatusUpdate">If the <see cref="RemarkHistoryViewModel"/> is a status update for a previously shown <see cref="RemarkViewModel"/>.</param>
        /// <param name="isResolveMessage">If the <see cref="RemarkHistoryViewModel"/> is a resolve message for a previously shown <see cref="RemarkViewModel"/>.</param>
        /// <param name="hasUnreadFragment">if the <see cref="RemarkHistoryViewModel"/> is an unread fragment of a previously shown remark.</param>
        /// <param name="isEndTimeResolveTime">If the <see cref="RemarkHistoryViewModel"/> should use the <see cref="RemarkBaseViewModel.EndTime"/> as it's remark's resolve time.</param>
        public RemarkHistoryViewModel(Guid historyId, Guid remarkId, Dictionary<string, string> reason, Dictionary<string, string> message, Dictionary<string, string> statusUpdateMessage, Dictionary<string, string> resolveMessageMessage, bool showStartTime, DateTime startTime, bool showEndTime, DateTime endTime, DateTime? remarkViewedAt, DateTime? statusUpdateViewedAt, DateTime? resolveMessageViewedAt, IEnumerable<string> categoryRestrictions, bool isStatusUpdate, bool isResolveMessage, bool hasUnreadFragment, bool isEndTimeResolveTime) : base(remarkId, reason, message, showStartTime, startTime, showEndTime, endTime, categoryRestrictions, isStatusUpdate, isResolveMessage, hasUnreadFragment, false, isEndTimeResolveTime)
        {
            HistoryId = historyId;
            _remarkViewedAt = remarkViewedAt;
            _statusUpdateMessage = statusUpdateMessage;
            _resolveMessageMessage = resolveMessageMessage;
            _statusUpdateViewedAt = statusUpdateViewedAt;
            _resolveMessageViewedAt = resolveMessageViewedAt;
        }
    }
}
