/*
 * Holds the application settings, attribute names, access token and tenant of one registration,
 * and writes the whole record to the current database whenever a property changes. Public setters
 * route through NotifyIf, and the PropertyChanged handler set up in the constructor calls
 * SaveToDatabase(false). SaveToDatabase(true) is left to the caller for the first insert, and
 * RemoveFromDatabase deletes using the same generated model. Both paths go through
 * GenerateIntuneRegistrationDatabaseModel, so a field added here reaches the database only if it
 * is also copied there.
 */
using System;
using System.Threading.Tasks;
using PRIRADEX.bellatia.MobileClient.Models;
using PRIRADEX.bellatia.MobileClient.PersistentStorage.DatabaseModels;
using PRIRADEX.bellatia.MobileClient.PersistentStorage.Interfaces;

namespace PRIRADEX.bellatia.MobileClient.PersistentStorage.Models
{
    public class IntuneRegistration : NotifyProperty, IDatabaseObject
    {
        private Guid _registrationId;
        public Guid RegistrationId
        {
            get => _registrationId;
            // The setter is private, so outside code can read RegistrationId but cannot change it;
            // the value is copied into the model as RegistrationId.
            private set => NotifyIf(_registrationId != value, () => _registrationId = value);
        }

        private string _intuneApplicationId;
        public string IntuneApplicationId
        {
            get => _intuneApplicationId;
            set => NotifyIf(_intuneApplicationId != value, () => _intuneApplicationId = value);
        }

        private string _intuneRedirectUri;
        public string IntuneRedirectUri
        {
            get => _intuneRedirectUri;
            set => NotifyIf(_intuneRedirectUri != value, () => _intuneRedirectUri = value);
        }

        private string _emailUserAttributeName;
        public string EmailUserAttributeName
        {
            get => _emailUserAttributeName;
            set => NotifyIf(_emailUserAttributeName != value, () => _emailUserAttributeName = value);
        }

        private string _remarkGroupUserAttributeName;
        public string RemarkGroupUserAttributeName
        {
            get => _remarkGroupUserAttributeName;
            set => NotifyIf(_remarkGroupUserAttributeName != value, () => _remarkGroupUserAttributeName = value);
        }

        private string _accessToken;
        public string AccessToken
        {
            get => _accessToken;
            // Assigning a new token is an ordinary property change, so the constructor's handler
            // stores it together with every other field of the record.
            set => NotifyIf(_accessToken != value, () => _accessToken = value);
        }

        private string _accessTokenType;
        public string AccessTokenType
        {
            get => _accessTokenType;
            set => NotifyIf(_accessTokenType != value, () => _accessTokenType = value);
        }

        private string _tenantId;
        public string TenantId
        {
            get => _tenantId;
            set => NotifyIf(_tenantId != value, () => _tenantId = value);
        }

        private string _emailAddress;
        public string EmailAddress
        {
            get => _emailAddress;
            set => NotifyIf(_emailAddress != value, () => _emailAddress = value);
        }

        public IntuneRegistration(Guid registrationId,
                                  string intuneApplicationId,
                                  string intuneRedirectUri,
                                  string emailUserAttributeName,
                                  string remarkGroupUserAttributeName,
                                  string accessToken, 
                                  string accessTokenType,
                                  string tenantId,
                                  string emailAddress)
        {
            // Fields are assigned directly rather than through the setters, so construction does
            // not pass through NotifyIf; the handler is attached only after all nine are set.
            _registrationId = registrationId;
            _intuneApplicationId = intuneApplicationId;
            _intuneRedirectUri = intuneRedirectUri;
            _emailUserAttributeName = emailUserAttributeName;
            _remarkGroupUserAttributeName = remarkGroupUserAttributeName;
            _accessToken = accessToken;
            _accessTokenType = accessTokenType;
            _tenantId = tenantId;
            _emailAddress = emailAddress;

            // The async handler returns to the raiser at its first await, so a property assignment
            // does not wait for the write. The model is built before that await, so two quick
            // changes start two saves, each carrying the full record as it stood when its model
            // was built.
            PropertyChanged += async (sender, args) =>
            {
                await SaveToDatabase(false);
            };
        }

        /// <summary>
        /// isNew is passed straight to SaveAsync; the change handler above always passes false, so
        /// only an explicit call can request an insert.
        /// </summary>
        public async Task SaveToDatabase(bool isNew)
        {
            await DatabaseFactory.CurrentDatabase().SaveAsync(GenerateIntuneRegistrationDatabaseModel(), isNew);
        }

        public async Task RemoveFromDatabase()
        {
            await DatabaseFactory.CurrentDatabase().RemoveAsync(GenerateIntuneRegistrationDatabaseModel());
        }

        /// <summary>
        /// Copies all nine fields into a fresh model on each call; the assignment order differs
        /// from the declaration order, which does not affect the result.
        /// </summary>
        private IntuneRegistrationDatabaseModel GenerateIntuneRegistrationDatabaseModel()
        {
            return new IntuneRegistrationDatabaseModel
            {
                RegistrationId = _registrationId,
                IntuneApplicationId = _intuneApplicationId,
                IntuneRedirectUri = _intuneRedirectUri,
                AccessToken = _accessToken,
                AccessTokenType = _accessTokenType,
                EmailUserAttributeName = _emailUserAttributeName,
                RemarkGroupUserAttributeName = _remarkGroupUserAttributeName,
                TenantId = _tenantId,
                EmailAddress = _emailAddress
            };
        }
    }
}
