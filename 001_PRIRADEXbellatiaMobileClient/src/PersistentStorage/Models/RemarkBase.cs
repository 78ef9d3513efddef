/*
 * Abstract base for remark models that holds the registration id, last update time and viewed
 * time, each with a notifying setter. It also supplies a shared expiry test for subclasses to call
 * with their own end times. A viewedAt of DateTime.MinValue is treated as never viewed.
 */
using PRIRADEX.bellatia.MobileClient.Models;
using System;

namespace PRIRADEX.bellatia.MobileClient.PersistentStorage.Models
{
    public abstract class RemarkBase : NotifyProperty
    {
        #region Members

        private Guid _registrationId;
        private DateTime _lastUpdate;

        private DateTime? _viewedAt;

        #endregion

        #region Properties

        public abstract Guid RemarkId { get; set; }
        public Guid RegistrationId
        {
            get
            {
                return _registrationId;
            }
            set
            {
                NotifyIf(_registrationId != value, () => _registrationId = value);
            }
        }
        public DateTime LastUpdate
        {
            get
            {
                return _lastUpdate;
            }
            set
            {
                NotifyIf(_lastUpdate != value, () => _lastUpdate = value);
            }
        }

        public DateTime? ViewedAt
        {
            get
            {
                return _viewedAt;
            }
            set
            {
                NotifyIf(_viewedAt != value, () => _viewedAt = value);
            }
        }

        #endregion

        #region Constructors

        protected RemarkBase(Guid registrationId, DateTime? viewedAt, DateTime lastUpdate)
        {
            _registrationId = registrationId;
            _lastUpdate = lastUpdate;
            // DateTime.MinValue is the stored form of "not viewed", so it is read back as null.
            _viewedAt = viewedAt == DateTime.MinValue ? null : viewedAt;
        }

        #endregion

        #region Methods

        public abstract bool IsExpired(TimeSpan offset = default(TimeSpan));
        /// <summary>
        /// Example: offset one hour and remarkEndTime 30 minutes ago gives 30 minutes from now, so
        /// the result is false. When a resolve message end is given, that end plus offset must also
        /// be at or before now.
        /// </summary>
        protected bool IsExpired(DateTime remarkEndTime, DateTime? resolveMessageEndTime, TimeSpan offset = default(TimeSpan))
        {
            if(remarkEndTime.Add(offset) <= DateTime.UtcNow)
            {
                if(resolveMessageEndTime != null)
                {
                    return resolveMessageEndTime.Value.Add(offset) <= DateTime.UtcNow;
                }

                return true;
            }

            return false;
        }

        #endregion
    }
}
