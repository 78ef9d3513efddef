/*
 * Keeps one remarks file record for a registration and mirrors it into the database from the
 * object itself. The constructor fills the fields directly and subscribes to PropertyChanged only
 * afterwards, so building an instance writes nothing and later property changes each start an
 * update save. SaveToDatabase and RemoveFromDatabase both send a fresh database model built from
 * the current field values. The stored row therefore reflects the object as it is at the moment of
 * the call.
 */
using System;
using System.Threading.Tasks;
using PRIRADEX.bellatia.MobileClient.Extensions;
using PRIRADEX.bellatia.MobileClient.Models;
using PRIRADEX.bellatia.MobileClient.PersistentStorage.DatabaseModels;
using PRIRADEX.bellatia.MobileClient.PersistentStorage.Enums;
using PRIRADEX.bellatia.MobileClient.PersistentStorage.Interfaces;
using Xamarin.Forms;

namespace PRIRADEX.bellatia.MobileClient.PersistentStorage.Models
{
    public class RemarksFile : NotifyProperty, IDatabaseObject
    {
        private Guid _registrationId;
        private string _filePath;
        private DateTime _expiredValidityTimepoint;
        private DateTime _lastModified;
        private DateTime _lastUpdate;
        private Version _version;
        private RemarksFileFlags _flags;

        public Guid RegistrationId
        {
            get => _registrationId;
            // The setter is private, so outside this class the registration id can only come from
            // the constructor. It is copied unchanged into the database model.
            private set => NotifyIf(_registrationId != value, () => _registrationId = value);
        }

        public string FilePath
        {
            get => _filePath;
            set => NotifyIf(_filePath != value, () => _filePath = value);
        }

        public DateTime ExpiredValidityTimepoint
        {
            get => _expiredValidityTimepoint;
            set => NotifyIf(_expiredValidityTimepoint != value, () => _expiredValidityTimepoint = value);
        }

        public DateTime LastModified
        {
            get => _lastModified;
            set => NotifyIf(_lastModified != value, () => _lastModified = value);
        }

        public DateTime LastUpdate
        {
            get => _lastUpdate;
            set => NotifyIf(_lastUpdate != value, () => _lastUpdate = value);
        }

        public Version Version
        {
            get => _version;
            set => NotifyIf(_version != value, () => _version = value);
        }

        public RemarksFileFlags Flags
        {
            get => _flags;
            set => NotifyIf(_flags != value, () => _flags = value);
        }

        /// <summary>
        /// The fields are assigned directly rather than through the properties, so construction
        /// never goes through NotifyIf and no save is started for a half-built object.
        /// </summary>
        public RemarksFile(Guid registrationId, string filePath, DateTime expiredValidityTimepoint, DateTime lastModified, DateTime lastUpdate, Version version, RemarksFileFlags flags)
        {
            _registrationId = registrationId;
            _filePath = filePath;
            _expiredValidityTimepoint = expiredValidityTimepoint;
            _lastModified = lastModified;
            _lastUpdate = lastUpdate;
            _version = version;
            _flags = flags;

            // Each change starts an update save (isNew false) that nobody awaits. The database runs
            // saves one at a time in call order; a failure is written to the debug output.
            PropertyChanged += async (sender, args) =>
            {
                try
                {
                    await SaveToDatabase(false);
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Debug.WriteLine(ex);
                }
            };
        }

        /// <summary>
        /// isNew is passed straight to SaveAsync. RemarksFiles passes true when an item is added to
        /// its dictionary and false for updates, and the change handler above always passes false.
        /// </summary>
        public async Task SaveToDatabase(bool isNew)
        {
            await DatabaseFactory.CurrentDatabase().SaveAsync(GenerateRemarksFileDatabaseModel(), isNew);
        }

        public async Task RemoveFromDatabase()
        {
            await DatabaseFactory.CurrentDatabase().RemoveAsync(GenerateRemarksFileDatabaseModel());
        }

        /// <summary>
        /// Flags is stored as its underlying int and Version as its string form, so a Version of
        /// 1.2 is stored as "1.2". _version must be set, because a null version throws here and
        /// makes both saving and removal fail.
        /// </summary>
        private RemarksFileDatabaseModel GenerateRemarksFileDatabaseModel()
        {
            return new RemarksFileDatabaseModel()
            {
                RegistrationId = _registrationId,
                ExpiredValidityTimepoint = _expiredValidityTimepoint,
                FilePath = _filePath,
                Flags = (int)_flags,
                LastModified = _lastModified,
                LastUpdate = _lastUpdate,
                Version = _version.ToString()
            };
        }
    }
}
