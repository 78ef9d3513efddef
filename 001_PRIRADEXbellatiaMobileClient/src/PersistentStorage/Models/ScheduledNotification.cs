/*
 * Describes one notification scheduled for a remark of a registration, with a due date, title,
 * message, optional status id and status type, and stores it in the database. As in the other
 * models, the constructor sets the fields directly and then subscribes to PropertyChanged, so
 * later changes start an update save. Equals compares all eight values, so two separate instances
 * with the same content count as equal. The database model keeps the int id, turns the nullable
 * status id into a string and stores the status type as an int.
 */
using System;
using System.Threading.Tasks;
using PRIRADEX.bellatia.MobileClient.Extensions;
using PRIRADEX.bellatia.MobileClient.Models;
using PRIRADEX.bellatia.MobileClient.PersistentStorage.DatabaseModels;
using PRIRADEX.bellatia.MobileClient.PersistentStorage.Interfaces;
using PRIRADEX.bellatia.MobileClient.Notifications;

namespace PRIRADEX.bellatia.MobileClient.PersistentStorage.Models
{
    public class ScheduledNotification : NotifyProperty, IDatabaseObject
    {
        /// <summary>
        /// This id is an int, unlike the Guid ids of the other models here, and is copied unchanged
        /// into the database model.
        /// </summary>
        private int _id;
        private Guid _registrationId;
        private Guid _remarkId;
        private Guid? _statusId;
        private DateTime _dueDate;
        private string _message;
        private string _title;
        private NotificationRemarkStatusType _remarkStatusType;

        public int Id
        {
            get => _id;
            set => NotifyIf(_id != value, () => _id = value);
        }

        public Guid RegistrationId
        {
            get => _registrationId;
            set => NotifyIf(_registrationId != value, () => _registrationId = value);
        }

        public Guid RemarkId
        {
            get => _remarkId;
            set => NotifyIf(_remarkId != value, () => _remarkId = value);
        }

        public Guid? StatusId
        {
            get => _statusId;
            set => NotifyIf(_statusId != value, () => _statusId = value);
        }

        public DateTime DueDate
        {
            get => _dueDate;
            set => NotifyIf(_dueDate != value, () => _dueDate = value);
        }

        public string Message
        {
            get => _message;
            set => NotifyIf(_message != value, () => _message = value);
        }

        public string Title
        {
            get => _title;
            set => NotifyIf(_title != value, () => _title = value);
        }

        public NotificationRemarkStatusType RemarkStatusType
        {
            get => _remarkStatusType;
            set => NotifyIf(_remarkStatusType != value, () => _remarkStatusType = value);
        }

        public ScheduledNotification(int id, Guid registrationId, Guid remarkId, Guid? statusId, DateTime dueDate, string message, string title, NotificationRemarkStatusType remarkStatusType)
        {
            _id = id;
            _registrationId = registrationId;
            _remarkId = remarkId;
            _statusId = statusId;
            _dueDate = dueDate;
            _message = message;
            _title = title;
            _remarkStatusType = remarkStatusType;

            PropertyChanged += async (sender, args) => await SaveToDatabase(false);
        }

        public async Task SaveToDatabase(bool isNew)
        {
            await DatabaseFactory.CurrentDatabase().SaveAsync(GenerateDatabaseModel(), isNew);
        }

        public async Task RemoveFromDatabase()
        {
            await DatabaseFactory.CurrentDatabase().RemoveAsync(GenerateDatabaseModel());
        }

        /// <summary>
        /// This is an overload taking ScheduledNotification, not an override. It is chosen only
        /// where the argument's static type is ScheduledNotification.
        /// </summary>
        public bool Equals(ScheduledNotification other)
        {
            if (other == null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            // Strings compare by ordinal value, and two null StatusIds count as a match. DueDate
            // compares ticks only, so the same clock time with a different DateTimeKind still
            // counts as equal.
            if (Id == other.Id 
                && RemarkId == other.RemarkId 
                && StatusId == other.StatusId 
                && RegistrationId == other.RegistrationId 
                && DueDate == other.DueDate 
                && Message == other.Message 
                && Title == other.Title 
                && RemarkStatusType == other.RemarkStatusType)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// A missing status id becomes string.Empty, and a present one becomes its Guid string in
        /// the default hyphenated format. RemarkStatusType is stored as its underlying int.
        /// </summary>
        private ScheduledNotificationDatabaseModel GenerateDatabaseModel()
        {
            return new ScheduledNotificationDatabaseModel()
            {
                Id = _id,
                RegistrationId = _registrationId,
                RemarkId = _remarkId,
                StatusId = _statusId.HasValue ? _statusId.ToString() : string.Empty,
                DueDate = _dueDate,
                Message = _message,
                RemarkStatusType = (int) _remarkStatusType,
                Title = _title
            };
        }
    }
}
