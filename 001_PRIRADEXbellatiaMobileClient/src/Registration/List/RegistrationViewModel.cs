using System;
using PRIRADEX.bellatia.MobileClient.Attributes;
using PRIRADEX.bellatia.MobileClient.Extensions;
using PRIRADEX.bellatia.MobileClient.Helpers;
using PRIRADEX.bellatia.MobileClient.Models;
using PRIRADEX.bellatia.MobileClient.PersistentStorage;
using PRIRADEX.bellatia.MobileClient.Registration.Enums;

namespace PRIRADEX.bellatia.MobileClient.Registration.List
{
    public class RegistrationViewModel : NotifyProperty
    {
        private Guid             _registrationId;
        private RegistrationStatus _registrationStatus;
        private RegistrationMethod _registrationMethod;
        private bool _hasError;
        private string _licencee;
        private string _description;
        private string _identifier;
        private DateTime _registeredOn;

        public Guid RegistrationId
        {
            get => _registrationId;
            set => NotifyIf(_registrationId != value, () => _registrationId = value);
        }

        public RegistrationStatus RegistrationStatus
        {
            get => _registrationStatus;
            set => NotifyIf(_registrationStatus != value, () => _registrationStatus = value);
        }

        public RegistrationMethod RegistrationMethod
        {
            get => _registrationMethod;
            set => NotifyIf(_registrationMethod != value, () => _registrationMethod = value);
        }

        public Boolean HasError
        {
            get => _hasError;
            set => NotifyIf(_hasError != value, () => _hasError = value);
        }

        public String Licencee
        {
            get => _licencee;
            set => NotifyIf(_licencee != value, () => _licencee = value);
        }

        public String Description
        {
            get => _description;
            set => NotifyIf(_description != value, () => _description = value);
        }

        public String Identifier
        {
            get => _identifier;
            set => NotifyIf(_identifier != value, () => _identifier = value);
        }

        public DateTime RegisteredOn
        {
            get => _registeredOn;
            set => NotifyIf(_registeredOn != value, () => _registeredOn = value);
        }

        /// <summary>
        /// Get-only and set once from the constructor argument, so assigning RegistrationId later
        /// leaves this value unchanged.
        /// </summary>
        public String VisibleRegistrationId { get; }

        /// <summary>
        /// Stays null unless the registration method passed to the constructor is Code, and it does
        /// not follow later changes to Identifier.
        /// </summary>
        public String ObfuscatedCode { get; }

        /// <summary>
        /// Nothing is cached: each read calls Helper.GetRegistrationIdentifier with the current
        /// method, identifier, description and licencee.
        /// </summary>
        [DependsOnProperty(nameof(Identifier))]
        [DependsOnProperty(nameof(Description))]
        [DependsOnProperty(nameof(Licencee))]
        public String VisualizeIdentifier => Helper.GetRegistrationIdentifier(RegistrationMethod, Identifier, Description, Licencee);
        
        /// <summary>
        /// Virtual, and each read looks up the current database's application language, so the text
        /// uses whichever language is set at the time it is read.
        /// </summary>
        public virtual String RegisteredOnText => RegisteredOn.ToLiteralDateTimeString(DatabaseFactory.CurrentDatabase().ApplicationSettings.ApplicationLanguage);

        /// <summary>
        /// Writes the backing fields rather than the properties, so building the object raises no
        /// notifications.
        /// </summary>
        public RegistrationViewModel(Guid registrationId, RegistrationStatus registrationStatus, RegistrationMethod registrationMethod, Boolean hasError, DateTime registeredOn, String licencee, String description, String identifier)
        {
            _registrationId        = registrationId;
            VisibleRegistrationId = registrationId.GetFirstFragment();
            _registrationStatus    = registrationStatus;
            _registrationMethod    = registrationMethod;
            _hasError              = hasError;
            _registeredOn          = registeredOn;
            _licencee              = licencee;
            _description           = description;
            _identifier            = identifier;

            if (registrationMethod.Equals(RegistrationMethod.Code))
                ObfuscatedCode = identifier.Obfuscate(3, 3);
        }
    }
}
