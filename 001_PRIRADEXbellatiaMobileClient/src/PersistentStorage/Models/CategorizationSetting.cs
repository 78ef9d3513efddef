/*
 * Per-registration record of two timestamps: the last hierarchy synchronization and the last
 * status determination. The record saves itself whenever a timestamp changes. Save and remove both
 * build a database model from the current field values, so the model always mirrors the object as
 * it is at the moment of the call. The constructor subscribes PropertyChanged to
 * SaveToDatabase(false), which makes updates automatic. Inserting a new row still needs an
 * explicit SaveToDatabase(true).
 */
using PRIRADEX.bellatia.MobileClient.Models;
using PRIRADEX.bellatia.MobileClient.PersistentStorage.Interfaces;
using PRIRADEX.bellatia.MobileClient.PersistentStorage.DatabaseModels;
using System;
using System.Threading.Tasks;

namespace PRIRADEX.bellatia.MobileClient.PersistentStorage.Models
{
    public class CategorizationSetting : NotifyProperty, IDatabaseObject
    {
        #region Instance Variables
        private Guid _registrationId;
        private DateTime _lastHierarchySynchronizationTimestamp;
        private DateTime _statusDeterminationTimestamp;
        #endregion

        #region Properties
        public Guid RegistrationId
        {
            get => _registrationId;
            // The setter is private and nothing shown assigns it after construction, so the
            // registration id acts as the fixed identity of the record.
            private set => NotifyIf(_registrationId != value, () => _registrationId = value);
        }

        public DateTime LastHierarchySynchronizationTimestamp
        {
            get => _lastHierarchySynchronizationTimestamp;
            set => NotifyIf(_lastHierarchySynchronizationTimestamp != value, () => _lastHierarchySynchronizationTimestamp = value);
        }

        public DateTime StatusDeterminationTimestamp
        {
            get => _statusDeterminationTimestamp;
            set => NotifyIf(_statusDeterminationTimestamp != value, () => _statusDeterminationTimestamp = value);
        }
        #endregion

        #region Constructors & Destructor
        public CategorizationSetting(Guid registrationId, DateTime lastHierarchySynchronizationTimestamp, DateTime statusDeterminationTimestamp)
        {
            _registrationId = registrationId;
            _lastHierarchySynchronizationTimestamp = lastHierarchySynchronizationTimestamp;
            _statusDeterminationTimestamp = statusDeterminationTimestamp;
            // Fields are set before this subscription, so building the object triggers no save.
            // Each later timestamp change through a property updates the existing row.
            PropertyChanged += async (sender, args) => await SaveToDatabase(false);
        }
        #endregion

        #region Database Functions
        public async Task SaveToDatabase(bool isNew)
        {
            await DatabaseFactory.CurrentDatabase().SaveAsync(GenerateCategorizationSettingDatabaseModel(), isNew);
        }

        public async Task RemoveFromDatabase()
        {
            await DatabaseFactory.CurrentDatabase().RemoveAsync(GenerateCategorizationSettingDatabaseModel());
        }

        /// <summary>
        /// Copies the raw fields, so a save or remove issued right after a property change uses the
        /// new value.
        /// </summary>
        private CategorizationSettingDatabaseModel GenerateCategorizationSettingDatabaseModel()
        {
            return new CategorizationSettingDatabaseModel
            {
                RegistrationId = _registrationId,
                LastHierarchySynchronizationTimestamp = _lastHierarchySynchronizationTimestamp,
                StatusDeterminationTimestamp = _statusDeterminationTimestamp
            };
        }
        #endregion
    }
}
