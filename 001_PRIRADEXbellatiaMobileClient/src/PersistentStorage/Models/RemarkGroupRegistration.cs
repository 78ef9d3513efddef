/*
 * Records how and when a device was registered to a remark group, and persists each change to the
 * current database. Nine values sit behind notifying setters, and only RegistrationId has a
 * private setter. The constructor fills the fields directly and then subscribes PropertyChanged to
 * re-save the whole record as an update. The database model flattens the three enums to their
 * integer values and the optional group id to a string.
 */
using PRIRADEX.bellatia.MobileClient.Models;
using PRIRADEX.bellatia.MobileClient.PersistentStorage.DatabaseModels;
using PRIRADEX.bellatia.MobileClient.PersistentStorage.Interfaces;
using PRIRADEX.bellatia.MobileClient.Registration.Enums;
using System;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace PRIRADEX.bellatia.MobileClient.PersistentStorage.Models
{
    [Preserve(AllMembers = true)]
    public class RemarkGroupRegistration : NotifyProperty, IDatabaseObject
    {
        private Guid _registrationId;
        private RegistrationMethod _registrationMethod;
        private RegistrationSource _registrationSource;
        private RegistrationStatus _registrationStatus;
        private string _deviceDescription;
        private bool _allowLogout;
        /// <summary>
        /// Null means the registration is not tied to a remark group; the database model stores
        /// that case as an empty string.
        /// </summary>
        private Guid? _remarkGroupId;
        private DateTime _registeredOn;
        private string _supportEmailAddress;

        public Guid RegistrationId
        {
            get => _registrationId;
            // No member of this class calls this setter, so the id keeps the value given to the
            // constructor.
            private set => NotifyIf(_registrationId != value, () => _registrationId = value);
        }
        public RegistrationMethod RegistrationMethod
        {
            get => _registrationMethod;
            set => NotifyIf(_registrationMethod != value, () => _registrationMethod = value);
        }
        public RegistrationSource RegistrationSource
        {
            get => _registrationSource;
            set => NotifyIf(_registrationSource != value, () => _registrationSource = value);
        }
        public RegistrationStatus RegistrationStatus
        {
            get => _registrationStatus;
            set => NotifyIf(_registrationStatus != value, () => _registrationStatus = value);
        }
        public string DeviceDescription
        {
            get => _deviceDescription;
            set => NotifyIf(_deviceDescription != value, () => _deviceDescription = value);
        }
        public bool AllowLogout
        {
            get => _allowLogout;
            set => NotifyIf(_allowLogout != value, () => _allowLogout = value);
        }
        public Guid? RemarkGroupId
        {
            get => _remarkGroupId;
            // Nullable comparison treats null and null as equal, and null and any Guid as
            // different. Setting the value to or from null therefore counts as a change.
            set => NotifyIf(_remarkGroupId != value, () => _remarkGroupId = value);
        }
        public DateTime RegisteredOn
        {
            get => _registeredOn;
            set => NotifyIf(_registeredOn != value, () => _registeredOn = value);        
        }
        public string SupportEmailAddress
        {
            get => _supportEmailAddress;
            set => NotifyIf(_supportEmailAddress != value, () => _supportEmailAddress = value);
        }

        /// <summary>
        /// remarkGroupId is optional and comes last, so callers that have no group yet can omit it
        /// and get null.
        /// </summary>
        public RemarkGroupRegistration(Guid registrationId, RegistrationMethod registrationMethod, RegistrationSource registrationSource, RegistrationStatus registrationStatus, DateTime registeredOn, string deviceDescription, bool allowLogout, string supportEmailAddress, Guid? remarkGroupId = null)
        {
            _registrationId = registrationId;
            _registrationMethod = registrationMethod;
            _registrationSource = registrationSource;
            _registrationStatus = registrationStatus;
            _deviceDescription = deviceDescription;
            _allowLogout = allowLogout;
            _registeredOn = registeredOn;
            _supportEmailAddress = supportEmailAddress;
            _remarkGroupId = remarkGroupId;
            // Subscribing after all fields are assigned keeps construction from triggering a save.
            // Each later change re-saves the full record with isNew false.
            PropertyChanged += async (sender, args) => await SaveToDatabase(isNew: false);
        }

        public async Task SaveToDatabase(bool isNew)
        {
            await DatabaseFactory.CurrentDatabase().SaveAsync(GenerateRemarkGroupRegistrationDatabaseModel(), isNew);
        }

        public async Task RemoveFromDatabase()
        {
            await DatabaseFactory.CurrentDatabase().RemoveAsync(GenerateRemarkGroupRegistrationDatabaseModel());
        }

        private RemarkGroupRegistrationDatabaseModel GenerateRemarkGroupRegistrationDatabaseModel()
        {
            // The three enums are stored as their underlying int values, so renumbering their
            // members changes how existing rows read back. The group id becomes the 36-character
            // hyphenated Guid.ToString() text, or an empty string when it is null.
            return new RemarkGroupRegistrationDatabaseModel
            {
                RegistrationId = this._registrationId,
                RegistrationMethod = (int)this.RegistrationMethod,
                RegistrationSource = (int)this.RegistrationSource,
                RegistrationStatus = (int)this.RegistrationStatus,
                DeviceDescription = this._deviceDescription,
                AllowLogout = this._allowLogout,
                SupportEmailAddress = this._supportEmailAddress,
                RegisteredOn = this._registeredOn,
                RemarkGroupId = this._remarkGroupId.HasValue ? this._remarkGroupId.Value.ToString() : string.Empty
            };
        }
    }
}
