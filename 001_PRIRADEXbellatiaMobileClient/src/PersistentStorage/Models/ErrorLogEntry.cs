/*
 * Represents one logged error (id, level, time, PriradexId, app version, and exception type,
 * message and object text) and keeps its database row current. Every setter hands a change test
 * and the assignment to NotifyIf, and the PropertyChanged handler wired in the constructor
 * re-saves the entry as an update. Save and remove both build a database model from the current
 * fields, turning the level into an int and the version into a string.
 */
using System;
using System.Threading.Tasks;
using PRIRADEX.bellatia.MobileClient.ErrorLogging.Models;
using PRIRADEX.bellatia.MobileClient.Models;
using PRIRADEX.bellatia.MobileClient.PersistentStorage.DatabaseModels;
using PRIRADEX.bellatia.MobileClient.PersistentStorage.Interfaces;

namespace PRIRADEX.bellatia.MobileClient.PersistentStorage.Models
{
    /// <summary>
    /// ErrorLog keeps these in a dictionary keyed by Guid and calls SaveToDatabase and
    /// RemoveFromDatabase from its event handlers.
    /// </summary>
    public class ErrorLogEntry : NotifyProperty, IDatabaseObject
    {
        private Guid _id;
        private LogLevel _logLevel;
        private DateTime _time;
        private string _priradexId;
        private Version _appVersion;
        private string _exceptionType;
        private string _exceptionMessage;
        private string _exceptionObject;

        public Guid Id
        {
            get
            {
                return _id;
            }
            set
            {
                NotifyIf(_id != value, () => _id = value);
            }
        }

        public LogLevel LogLevel
        {
            get
            {
                return _logLevel;
            }
            set
            {
                NotifyIf(_logLevel != value, () => _logLevel = value);
            }
        }

        public DateTime Time
        {
            get
            {
                return _time;
            }
            set
            {
                // DateTime != compares ticks only, so two times with equal ticks but a different
                // Kind count as unchanged.
                NotifyIf(_time != value, () => _time = value);
            }
        }

        public string PriradexId
        {
            get
            {
                return _priradexId;
            }
            set
            {
                NotifyIf(_priradexId != value, () => _priradexId = value);
            }
        }

        public Version AppVersion
        {
            get
            {
                return _appVersion;
            }
            set
            {
                // System.Version overloads !=, so assigning a new Version with the same
                // components, such as 1.2.3 again, is not a change. A null on either side compares
                // without throwing.
                NotifyIf(_appVersion != value, () => _appVersion = value);
            }
        }

        public string ExceptionType
        {
            get
            {
                return _exceptionType;
            }
            set
            {
                NotifyIf(_exceptionType != value, () => _exceptionType = value);
            }
        }

        public string ExceptionMessage
        {
            get
            {
                return _exceptionMessage;
            }
            set
            {
                NotifyIf(_exceptionMessage != value, () => _exceptionMessage = value);
            }
        }

        public string ExceptionObject
        {
            get
            {
                return _exceptionObject;
            }
            set
            {
                NotifyIf(_exceptionObject != value, () => _exceptionObject = value);
            }
        }

        public ErrorLogEntry(Guid id, LogLevel logLevel, DateTime time, string priradexId, Version appVersion, string exceptionType, string exceptionMessage, string exceptionObject)
        {
            _id = id;
            _logLevel = logLevel;
            _time = time;
            _priradexId = priradexId;
            _appVersion = appVersion;
            _exceptionType = exceptionType;
            _exceptionMessage = exceptionMessage;
            _exceptionObject = exceptionObject;

            // Attached after the fields are assigned directly, so creating an entry writes nothing
            // by itself. ErrorLog's ItemAdded handler calls SaveToDatabase(true) for an entry that
            // is added to its Items.
            PropertyChanged += async (sender, args) => await SaveToDatabase(false);
        }

        //saves this object in the database
        public async Task SaveToDatabase(bool isNew)
        {
            await DatabaseFactory.CurrentDatabase().SaveAsync(GenerateErrorLogDatabaseModel(), isNew);
        }

        //removes this object from the database
        public async Task RemoveFromDatabase()
        {
            await DatabaseFactory.CurrentDatabase().RemoveAsync(GenerateErrorLogDatabaseModel());
        }

        /// <summary>
        /// AppVersion must be non-null here, because ToString is called on it; a Version of 1, 2, 3
        /// is stored as "1.2.3". LogLevel is stored as its enum's underlying int, so renumbering
        /// that enum would change the meaning of stored rows.
        /// </summary>
        private ErrorLogDatabaseModel GenerateErrorLogDatabaseModel()
        {
            return new ErrorLogDatabaseModel
            {
                Id = _id,
                Time = _time,
                PriradexId = _priradexId,
                LogLevel = (int)_logLevel,
                AppVersion = _appVersion.ToString(),
                ExceptionMessage = _exceptionMessage,
                ExceptionType = _exceptionType,
                ExceptionObject = _exceptionObject
            };
        }
    }
}
