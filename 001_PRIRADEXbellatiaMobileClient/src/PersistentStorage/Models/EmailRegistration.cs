/*
 * Holds an email-method registration (registration id, address, region and verification token) and
 * keeps its database row current. Setters pass a change test and the assignment to NotifyIf, and
 * the PropertyChanged handler re-saves the object as an update. Save and remove both map the
 * current fields to a fresh database model.
 */
using System;
using System.Threading.Tasks;
using PRIRADEX.bellatia.MobileClient.Models;
using PRIRADEX.bellatia.MobileClient.PersistentStorage.DatabaseModels;
using PRIRADEX.bellatia.MobileClient.PersistentStorage.Interfaces;

namespace PRIRADEX.bellatia.MobileClient.PersistentStorage.Models
{
    //Represents a registration using the email method
    public class EmailRegistration : NotifyProperty, IDatabaseObject
    {
        private Guid _registrationId;
        private string _emailAddress;
        private string _region;
        private string _verificationToken;

        public Guid RegistrationId
        {
            get
            {
                return _registrationId;
            }
            // Private setter: callers outside the class cannot change RegistrationId, so it keeps
            // the value passed to the constructor.
            private set
            {
                NotifyIf(_registrationId != value, () => _registrationId = value);
            }
        }

        public string EmailAddress
        {
            get
            {
                return _emailAddress;
            }
            set
            {
                // EmailAddress, Region and VerificationToken share one pattern. The string test
                // compares by value, so reassigning an equal string is not counted as a change.
                NotifyIf(_emailAddress != value, () => _emailAddress = value);
            }
        }

        public string Region
        {
            get
            {
                return _region;
            }
            set
            {
                NotifyIf(_region != value, () => _region = value);
            }
        }

        public string VerificationToken
        {
            get
            {
                return _verificationToken;
            }
            set
            {
                NotifyIf(_verificationToken != value, () => _verificationToken = value);
            }
        }

        public EmailRegistration(Guid registrationId, string emailAddress, string region, string verificationToken)
        {
            _registrationId = registrationId;
            _emailAddress = emailAddress;
            _region = region;
            _verificationToken = verificationToken;

            // Attached after the direct field assignments, so construction itself triggers no
            // write.
            PropertyChanged += async (sender, args) => await SaveToDatabase(false);
        }

        //saves this object in the database
        public async Task SaveToDatabase(bool isNew)
        {
            await DatabaseFactory.CurrentDatabase().SaveAsync(GenerateEmailRegistrationDatabaseModel(), isNew);
        }

        //removes this object from the database
        public async Task RemoveFromDatabase()
        {
            await DatabaseFactory.CurrentDatabase().RemoveAsync(GenerateEmailRegistrationDatabaseModel());
        }

        /// <summary>
        /// A new model per call mirrors the fields at that moment, so a remove issued after edits
        /// carries the edited values.
        /// </summary>
        private EmailRegistrationDatabaseModel GenerateEmailRegistrationDatabaseModel()
        {
            return new EmailRegistrationDatabaseModel
            {
                RegistrationId = _registrationId,
                EmailAddress = _emailAddress,
                Region = _region,
                VerificationToken = _verificationToken
            };
        }
    }
}
