/*
 * Holds one remark for display: its id, per-language reason and message texts, optional start and
 * end times, category restrictions and status flags, each exposed as a property whose setter goes
 * through NotifyIf. The constructor fills the backing fields, derives CurrentRemarkDisplayLanguage
 * from Message and subscribes to UserDialog.RemarkDisplayLanguageChanged so the language is
 * re-derived when that event fires. LocalizedReason, LocalizedMessage and ValidyPeriod read
 * CurrentRemarkDisplayLanguage, which is how a language switch reaches the shown texts. The
 * subscription lasts until UnsubscribeEvents is called.
 */
using System;
using System.Collections.Generic;
using PRIRADEX.bellatia.MobileClient.Extensions;
using PRIRADEX.bellatia.MobileClient.Attributes;
using PRIRADEX.bellatia.MobileClient.Helpers;
using PRIRADEX.bellatia.MobileClient.Models;
using PRIRADEX.bellatia.MobileClient.Properties;

namespace PRIRADEX.bellatia.MobileClient.RemarksList
{
    /// <summary>
    /// Abstract, so only derived remark types are built; each setter below hands NotifyIf a change
    /// test together with the assignment to run.
    /// </summary>
    public abstract class RemarkBaseViewModel : NotifyProperty
    {
        #region Binding Properties 

        private Guid _remarkId;
        public Guid RemarkId
        {
            get => _remarkId;
            set => NotifyIf(_remarkId != value, () => _remarkId = value);
        }

        private Dictionary<string, string> _reason;
        public Dictionary<string, string> Reason
        {
            get => _reason;
            // Compared by reference: editing entries of the current dictionary in place does not
            // count as a change, only assigning a different dictionary instance does.
            set => NotifyIf(!ReferenceEquals(_reason, value), () => _reason = value);
        }

        private Dictionary<string, string> _message;
        public Dictionary<string, string> Message
        {
            get => _message;
            set => NotifyIf(!ReferenceEquals(_message, value), () => _message = value);
        }

        private string _currentRemarkDisplayLanguage;
        public string CurrentRemarkDisplayLanguage
        {
            get => _currentRemarkDisplayLanguage;
            set => NotifyIf(_currentRemarkDisplayLanguage != value, () => _currentRemarkDisplayLanguage = value);
        }

        private bool _showStartTime;
        public bool ShowStartTime
        {
            get => _showStartTime;
            set => NotifyIf(_showStartTime != value, () => _showStartTime = value);
        }

        private DateTime _startTime;
        public DateTime StartTime
        {
            get => _startTime;
            set => NotifyIf(_startTime != value, () => _startTime = value);
        }

        private bool _showEndTime;
        public bool ShowEndTime
        {
            get => _showEndTime;
            set => NotifyIf(_showEndTime != value, () => _showEndTime = value);
        }

        private DateTime _endTime;
        public DateTime EndTime
        {
            get => _endTime;
            set => NotifyIf(_endTime != value, () => _endTime = value);
        }

        private IEnumerable<string> _categoryRestrictions;
        public IEnumerable<string> CategoryRestrictions
        {
            get => _categoryRestrictions;
            // Uses Equals, so for sequence types that do not override it a new instance holding
            // the same items still counts as a change.
            set => NotifyIf(!Equals(_categoryRestrictions, value), () => _categoryRestrictions = value);
        }

        private bool _isStatusUpdate;
        public bool IsStatusUpdate
        {
            get => _isStatusUpdate;
            set => NotifyIf(_isStatusUpdate != value, () => _isStatusUpdate = value);
        }

        private bool _isResolveMessage;
        public bool IsResolveMessage
        {
            get => _isResolveMessage;
            set => NotifyIf(_isResolveMessage != value, () => _isResolveMessage = value);
        }

        private bool _hasUnreadFragment;
        public bool HasUnreadFragment
        {
            get => _hasUnreadFragment;
            set => NotifyIf(_hasUnreadFragment != value, () => _hasUnreadFragment = value);
        }

        private bool _needsConfirmationTypeUpdate;
        public bool NeedsConfirmationTypeUpdate
        {
            get => _needsConfirmationTypeUpdate;
            set => NotifyIf(_needsConfirmationTypeUpdate != value, () => _needsConfirmationTypeUpdate = value);
        }

        private bool _isEndTimeResolveTime;
        public bool IsEndTimeResolveTime
        {
            get => _isEndTimeResolveTime;
            set => NotifyIf(_isEndTimeResolveTime != value, () => _isEndTimeResolveTime = value);
        }

        #endregion

        #region Dependent Properties 

        /// <summary>
        /// The dictionary indexer throws KeyNotFoundException if the language derived from Message
        /// is not also a key of Reason, so both dictionaries need the same languages.
        /// </summary>
        [DependsOnProperty(nameof(CurrentRemarkDisplayLanguage))]
        public string LocalizedReason => Reason[CurrentRemarkDisplayLanguage];

        /// <summary>
        /// Same lookup against Message; it throws the same way when the language key is absent.
        /// </summary>
        [DependsOnProperty(nameof(CurrentRemarkDisplayLanguage))]
        public string LocalizedMessage => Message[CurrentRemarkDisplayLanguage];

        /// <summary>
        /// When this is false and IsEndTimeResolveTime is false too, ValidyPeriod falls through to
        /// an empty string.
        /// </summary>
        public bool ShowValidyPeriod => ShowStartTime || ShowEndTime;

        /// <summary>
        /// Virtual so derived remarks can change the wording; the cases below are checked in order
        /// and the first match wins.
        /// </summary>
        [DependsOnProperty(nameof(CurrentRemarkDisplayLanguage))]
        public virtual string ValidyPeriod
        {
            get
            {
                // A resolve time outranks the show flags: EndTime is shown as the resolve moment
                // even when ShowEndTime is false.
                if (IsEndTimeResolveTime)
                    return Resources.ResolvedAt + " " + EndTime.ToLiteralDateTimeString(CurrentRemarkDisplayLanguage);

                // Example: ShowStartTime true, ShowEndTime false and IsEndTimeResolveTime false
                // skip the range and yield the start-only caption followed by the formatted
                // StartTime.
                if (ShowStartTime && ShowEndTime)
                    return $"{StartTime.ToLiteralDateTimeString(CurrentRemarkDisplayLanguage)} - {EndTime.ToLiteralDateTimeString(CurrentRemarkDisplayLanguage)}";
                if (ShowStartTime)
                    return $"{Resources.Details_Period_Caption_StartTimeOnly}: {StartTime.ToLiteralDateTimeString(CurrentRemarkDisplayLanguage)}";
                if (ShowEndTime)
                    return $"{Resources.Details_Period_Caption_EndTimeOnly}: {EndTime.ToLiteralDateTimeString(CurrentRemarkDisplayLanguage)}";
                return string.Empty;
            }
        }

        #endregion

        /// <summary>
        /// Assigns backing fields directly, so these values bypass NotifyIf while the object is
        /// built.
        /// </summary>
        protected RemarkBaseViewModel(Guid remarkId, Dictionary<string, string> reason, Dictionary<string, string> message, bool showStartTime, DateTime startTime, bool showEndTime, DateTime endTime, IEnumerable<string> categoryRestrictions, bool isStatusUpdate, bool isResolveMessage, bool hasUnreadFragment, bool needsConfirmationTypeUpdate, bool isEndTimeResolveTime)
        {
            _remarkId = remarkId;
            _reason = reason;
            _message = message;
            _showStartTime = showStartTime;
            _startTime = startTime;
            _showEndTime = showEndTime;
            _endTime = endTime;
            _categoryRestrictions = categoryRestrictions;
            _isStatusUpdate = isStatusUpdate;
            _isResolveMessage = isResolveMessage;
            _hasUnreadFragment = hasUnreadFragment;
            _needsConfirmationTypeUpdate = needsConfirmationTypeUpdate;
            _isEndTimeResolveTime = isEndTimeResolveTime;

            // Must follow the assignment of _message, because the language is derived from
            // Message; unlike the fields above it is set through the property.
            CurrentRemarkDisplayLanguage = Message.GetDisplayLanguage();

            // Subscribing an instance method makes the event's source keep this view model
            // reachable until UnsubscribeEvents removes the handler.
            UserDialog.RemarkDisplayLanguageChanged += OnRemarkDisplayLanguageChanged;
        }

        /// <summary>
        /// Re-derives the language from this remark's own Message rather than taking a value from
        /// the event, whose arguments are ignored.
        /// </summary>
        private void OnRemarkDisplayLanguageChanged(object sender, EventArgs e)
        {
            CurrentRemarkDisplayLanguage = Message.GetDisplayLanguage();
        }

        /// <summary>
        /// Removes the handler added in the constructor; call it when the view model leaves use so
        /// it can be collected.
        /// </summary>
        public void UnsubscribeEvents()
        {
            UserDialog.RemarkDisplayLanguageChanged -= OnRemarkDisplayLanguageChanged;
        }
    }
}
