/*
 * Holds the six values shared by current and history remark date/times. Each value sits behind a
 * setter that passes NotifyIf a changed-check and the assignment. The derived classes shown here
 * subscribe to PropertyChanged and persist the record, so setting a property is also a database
 * write path.
 */
using PRIRADEX.bellatia.MobileClient.Models;
using PRIRADEX.bellatia.MobileClient.Models.Remark.Enums;
using PRIRADEX.bellatia.MobileClient.PersistentStorage.Enums;
using System;
using Xamarin.Forms.Internals;

namespace PRIRADEX.bellatia.MobileClient.PersistentStorage.Models
{
    [Preserve(AllMembers = true)]
    public abstract class RemarkDateTimeBase : NotifyProperty
    {
        private Guid _id;
        private Guid _sourceId;
        private RemarkDateTimeSource _sourceFragment;
        private DateTime _utcValue;
        private TimeLocalization _localization;
        private bool _isVisible;

        public Guid Id
        {
            get => _id;
            // Comparing before notifying means that assigning the same value passes false to
            // NotifyIf, for example setting IsVisible to true when it is already true.
            set => NotifyIf(_id != value, () => _id = value);
        }

        public Guid SourceId
        {
            get => _sourceId;
            set => NotifyIf(_sourceId != value, () => _sourceId = value);
        }

        public RemarkDateTimeSource SourceFragment
        {
            get => _sourceFragment;
            set => NotifyIf(_sourceFragment != value, () => _sourceFragment = value);
        }

        public DateTime UtcValue
        {
            get => _utcValue;
            // DateTime equality compares ticks only, so two values with the same ticks but a
            // different Kind count as equal and pass false.
            set => NotifyIf(_utcValue != value, () => _utcValue = value);
        }

        public TimeLocalization Localization
        {
            get => _localization;
            set => NotifyIf(_localization != value, () => _localization = value);
        }

        public bool IsVisible
        {
            get => _isVisible;
            set => NotifyIf(_isVisible != value, () => _isVisible = value);
        }

        /// <summary>
        /// Fields are set directly, not through the setters, so construction raises no change
        /// notifications.
        /// </summary>
        protected RemarkDateTimeBase(Guid id, Guid sourceId, RemarkDateTimeSource sourceFragment, DateTime utcValue, TimeLocalization localization, bool isVisible)
        {
            _id = id;
            _sourceId = sourceId;
            _sourceFragment = sourceFragment;
            _utcValue = utcValue;
            _localization = localization;
            _isVisible = isVisible;
        }
    }
}
