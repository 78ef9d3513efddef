/*
 * Holds what a remark's detail view shows: the reason, message and status texts as dictionaries
 * keyed by display language, the start, end, viewed and resolve times, and flags for which of
 * these to show. Settable properties go through NotifyIf, which gets a flag saying whether the
 * value changed. The computed texts are marked DependsOnProperty on CurrentRemarkDisplayLanguage
 * or StatusMessage. The constructor fills the backing fields directly and sets the display
 * language from the message dictionary. It then joins the category captions, looked up first in
 * the application language and then under "default", into one comma-separated string.
 */
using PRIRADEX.bellatia.MobileClient.Attributes;
using PRIRADEX.bellatia.MobileClient.Extensions;
using PRIRADEX.bellatia.MobileClient.Models;
using PRIRADEX.bellatia.MobileClient.PersistentStorage;
using PRIRADEX.bellatia.MobileClient.PersistentStorage.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using LogicResources = PRIRADEX.bellatia.MobileClient.Properties.Resources;

namespace PRIRADEX.bellatia.MobileClient.RemarkDetails
{
    public class ViewModel : NotifyProperty
    {
        #region Private member

        /// <summary>
        /// Each language-keyed dictionary must hold an entry for CurrentRemarkDisplayLanguage,
        /// because the HTML and status text properties read it with the indexer, which throws
        /// KeyNotFoundException on a missing key.
        /// </summary>
        private Dictionary<string, string> _reason;
        private Dictionary<string, string> _message;

        private Boolean _showStartTime;
        private DateTime _startTime;
        private Boolean _showEndTime;
        private DateTime _endTime;

        private Boolean _showViewedAt;
        private DateTime? _viewedAt;

        private DateTime? _statusUpdateViewedAt;
        private DateTime? _resolveMessageViewedAt;
        private Dictionary<String, String> _statusUpdateMessage;
        private Dictionary<String, String> _resolveMessageMessage;
        private Boolean _isStatusUpdate;
        private Boolean _isResolveMessage;
        private DateTime? _resolveTime;

        private String _currentRemarkDisplayLanguage;

        #endregion Private member

        #region Public properties

        public Dictionary<string, string> Reason
        {
            get => _reason;
            // For dictionaries, != compares references, so assigning a new dictionary with equal
            // contents still counts as a change, while changing entries inside the current one
            // does not.
            set => NotifyIf(_reason != value, () => this._reason = value);
        }

        public Dictionary<string, string> Message
        {
            get => _message;
            set => NotifyIf(_message != value, () => this._message = value);
        }

        public bool ShowStartTime
        {
            get => _showStartTime;
            set => NotifyIf(_showStartTime != value, () => this._showStartTime = value);
        }

        public DateTime StartTime
        {
            get => _startTime;
            set => NotifyIf(_startTime != value, () => this._startTime = value);
        }

        public bool ShowEndTime
        {
            get => _showEndTime;
            set => NotifyIf(_showEndTime != value, () => this._showEndTime = value);
        }

        public DateTime EndTime
        {
            get => _endTime;
            set => NotifyIf(_endTime != value, () => this._endTime = value);
        }

        public bool ShowViewedAt
        {
            get => _showViewedAt;
            set => NotifyIf(_showViewedAt != value, () => this._showViewedAt = value);
        }

        public DateTime? ViewedAt
        {
            get => _viewedAt;
            // Nullable comparison treats two nulls as equal, so setting null over null is not a
            // change, while null to a value or a value to null is.
            set => NotifyIf(_viewedAt != value, () => this._viewedAt = value);
        }

        public DateTime? StatusUpdateViewedAt
        {
            get => _statusUpdateViewedAt;
            set => NotifyIf(_statusUpdateViewedAt != value, () => this._statusUpdateViewedAt = value);
        }

        public DateTime? ResolveMessageViewedAt
        {
            get => _resolveMessageViewedAt;
            set => NotifyIf(_resolveMessageViewedAt != value, () => this._resolveMessageViewedAt = value);
        }

        public Dictionary<string, string> StatusUpdateMessage
        {
            get => _statusUpdateMessage;
            set => NotifyIf(_statusUpdateMessage != value, () => this._statusUpdateMessage = value);
        }

        public Dictionary<string, string> ResolveMessageMessage
        {
            get => _resolveMessageMessage;
            set => NotifyIf(_resolveMessageMessage != value, () => this._resolveMessageMessage = value);
        }

        public bool IsStatusUpdate
        {
            get => _isStatusUpdate;
            set => NotifyIf(_isStatusUpdate != value, () => this._isStatusUpdate = value);
        }

        public bool IsResolveMessage
        {
            get => _isResolveMessage;
            set => NotifyIf(_isResolveMessage != value, () => this._isResolveMessage = value);
        }

        public DateTime? ResolveTime
        {
            get => _resolveTime;
            set => NotifyIf(_resolveTime != value, () => this._resolveTime = value);
        }

        public String CurrentRemarkDisplayLanguage
        {
            get => _currentRemarkDisplayLanguage;
            // String != compares by value, so setting the same language code again is not a
            // change.
            set => NotifyIf(_currentRemarkDisplayLanguage != value, () => this._currentRemarkDisplayLanguage = value);
        }

        #endregion Public properties

        #region Computed properties

        /// <summary>
        /// Set only in the constructor; it stays an empty string when there are no category
        /// restrictions or no category has a matching caption.
        /// </summary>
        public String CategoryLocalizations { get; }

        [DependsOnProperty(nameof(CurrentRemarkDisplayLanguage))]
        public String StartTimeText => StartTime.ToLiteralDateTimeString(CurrentRemarkDisplayLanguage);

        [DependsOnProperty(nameof(CurrentRemarkDisplayLanguage))]
        public String EndTimeText => EndTime.ToLiteralDateTimeString(CurrentRemarkDisplayLanguage);

        [DependsOnProperty(nameof(CurrentRemarkDisplayLanguage))]
        public String ViewedAtText => ViewedAt == null
            ? "n/a"
            : ViewedAt.Value.ToLiteralDateTimeString(CurrentRemarkDisplayLanguage);

        /// <summary>
        /// Message is indexed directly, so this throws if the current language has no entry.
        /// </summary>
        [DependsOnProperty(nameof(CurrentRemarkDisplayLanguage))]
        public String MessageHtmlString => Message[CurrentRemarkDisplayLanguage].CreateHtmlString();

        [DependsOnProperty(nameof(CurrentRemarkDisplayLanguage))]
        public String ReasonHtmlString => Reason[CurrentRemarkDisplayLanguage].CreateHtmlString();

        /// <summary>
        /// Empty while ResolveTime is null, the same case in which ShowResolvedTime is false.
        /// </summary>
        [DependsOnProperty(nameof(CurrentRemarkDisplayLanguage))]
        public String ResolveTimeText => !ResolveTime.HasValue
            ? String.Empty
            : ResolveTime.Value.ToLiteralDateTimeString(CurrentRemarkDisplayLanguage);

        /// <summary>
        /// The resolve flag is checked first, so when both flags are true, for example, this
        /// returns CommonResolveInfo. Unlike the other texts, it has no DependsOnProperty
        /// attribute.
        /// </summary>
        public String StatusInfo
        {
            get
            {
                if (IsResolveMessage)
                {
                    return LogicResources.CommonResolveInfo;
                }

                if (IsStatusUpdate)
                {
                    return LogicResources.CommonUpdateInfo;
                }

                return String.Empty;
            }
        }

        [DependsOnProperty(nameof(CurrentRemarkDisplayLanguage))]
        public String StatusMessage
        {
            get
            {
                // The same precedence as StatusInfo: a resolve message wins over a status update.
                if (IsResolveMessage)
                {
                    // Resolve messages may be empty.
                    return ResolveMessageMessage.Any()
                        ? ResolveMessageMessage[CurrentRemarkDisplayLanguage]
                        : String.Empty;
                }

                if (IsStatusUpdate)
                {
                    // Unlike the resolve branch, this has no check for an empty dictionary, so the
                    // update message must have an entry for the current language.
                    return StatusUpdateMessage[CurrentRemarkDisplayLanguage];
                }

                return String.Empty;
            }
        }

        /// <summary>
        /// Marked as depending on StatusMessage, which in turn depends on
        /// CurrentRemarkDisplayLanguage.
        /// </summary>
        [DependsOnProperty(nameof(StatusMessage))]
        public String StatusMessageHtmlString => StatusMessage.CreateHtmlString();

        [DependsOnProperty(nameof(CurrentRemarkDisplayLanguage))]
        public String StatusViewedAt
        {
            get
            {
                // When the resolve message has no viewed time, control falls through to the status
                // update check. With both flags set and only StatusUpdateViewedAt present, that
                // update time is returned.
                if (IsResolveMessage)
                {
                    if (ResolveMessageViewedAt.HasValue)
                    {
                        return ResolveMessageViewedAt.Value.ToLiteralDateTimeString(
                            CurrentRemarkDisplayLanguage);
                    }
                }

                if (IsStatusUpdate)
                {
                    if (StatusUpdateViewedAt.HasValue)
                    {
                        return StatusUpdateViewedAt.Value.ToLiteralDateTimeString(
                            CurrentRemarkDisplayLanguage);
                    }
                }

                // Reached when neither flag is set or the matching viewed time is null.
                return "n/a";
            }
        }

        /// <summary>
        /// True when either status kind is set, the same cases in which StatusInfo is non-empty.
        /// </summary>
        public bool IsStatusActive => IsStatusUpdate || IsResolveMessage;

        public Boolean ShowResolvedTime => ResolveTime.HasValue;

        /// <summary>
        /// An auto-property, so assigning it goes through no NotifyIf call.
        /// </summary>
        public IEnumerable<String> AvailableDisplayLanguages { get; set; }

        #endregion Computed properties

        #region Constructor

        public ViewModel
        (
            Dictionary<String, String> reason,
            Dictionary<String, String> message,

            Boolean showStartTime,
            DateTime startTime,

            Boolean showEndTime,
            DateTime endTime,

            Boolean showViewedAt,
            DateTime? viewedAt,

            IEnumerable<HistoryRemarkCategory> categoryRestrictions,

            DateTime? statusUpdateViewedAt,
            DateTime? resolveMessageViewedAt,
            Dictionary<String, String> statusUpdateMessage,
            Dictionary<String, String> resolveMessageMessage,
            Boolean isStatusUpdate,
            Boolean isResolveMessage,
            DateTime? resolveTime
        )
        {
            // The fields are written directly, bypassing the NotifyIf setters.
            _reason = reason;
            _message = message;

            _showStartTime = showStartTime;
            _startTime = startTime;
            _showEndTime = showEndTime;
            _endTime = endTime;

            _showViewedAt = showViewedAt;
            _viewedAt = viewedAt;

            _statusUpdateViewedAt = statusUpdateViewedAt;
            _resolveMessageViewedAt = resolveMessageViewedAt;

            _statusUpdateMessage = statusUpdateMessage;
            _resolveMessageMessage = resolveMessageMessage;

            _isStatusUpdate = isStatusUpdate;
            _isResolveMessage = isResolveMessage;

            _resolveTime = resolveTime;

            // Assigned through the property after the fields are filled, so its NotifyIf call
            // happens once the dependent values already hold their data. The language comes only
            // from the message dictionary, so the reason and status dictionaries must use the same
            // keys.
            CurrentRemarkDisplayLanguage = message.GetDisplayLanguage();
            AvailableDisplayLanguages = message.GetAvailableDisplayLanguages();

            var localizations = new List<String>();

            // The database settings are read only when at least one category restriction exists.
            if (categoryRestrictions.Any())
            {
                var applicationLanguage = DatabaseFactory
                    .CurrentDatabase()
                    .ApplicationSettings
                    .ApplicationLanguage;

                var defaultLanguageKey = "default";

                foreach (var category in categoryRestrictions)
                {
                    /* 
                     * First try to find a localization in the application's language.
                     * If that does not exist, try to find a localization in the default language.
                     */
                    var localization = category.Localizations
                        .FirstOrDefault(x => x.Value.Culture == applicationLanguage);

                    if (localization.Value != null)
                    {
                        localizations.Add(localization.Value.Caption);
                        continue;
                    }

                    localization = category.Localizations
                            .FirstOrDefault(x => x.Value.Culture == defaultLanguageKey);

                    // If the application language has no caption, the "default" caption is used.
                    // For categories with captions "A" in the application language, "B" only under
                    // default, and none, the result is "A, B".
                    if (localization.Value != null)
                    {
                        localizations.Add(localization.Value.Caption);
                        // A category with neither culture adds nothing, so the category list can
                        // hold more entries than there are captions.
                        continue;
                    }
                }
            }

            // string.Join on an empty list gives an empty string, not null.
            CategoryLocalizations = string.Join(", ", localizations);
        }
        #endregion Constructor
    }
}
