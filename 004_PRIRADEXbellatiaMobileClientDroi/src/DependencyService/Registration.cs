using System.Linq;
using PRIRADEX.bellatia.MobileClient.PersistentStorage;
using PRIRADEX.bellatia.MobileClient.PersistentStorage.Enums;
using PRIRADEX.bellatia.MobileClient.Registration.Enums;
using PRIRADEX.bellatia.MobileClient.Registration.Interfaces;

[assembly: Xamarin.Forms.Dependency(typeof(PRIRADEX.bellatia.MobileClient.Droid.Service.DependencyService.Registration))]
namespace PRIRADEX.bellatia.MobileClient.Droid.Service.DependencyService
{
    /// <summary>
    /// The ways to register that the managed configuration leaves open: e-mail and code unless it
    /// prevents them, Intune when it hands in an Intune registration.
    /// </summary>
    public class Registration : IRegistration
    {
        public RegistrationTypes GetSupportedRegistrationTypes()
        {
            var flags = DatabaseFactory.CurrentDatabase().ApplicationSettings.Flags;
            var registrationTypes = RegistrationTypes.None;

            if (!flags.HasFlag(ApplicationSettingsFlags.PreventRegistrationByMail))
                registrationTypes |= RegistrationTypes.Default;

            if (!flags.HasFlag(ApplicationSettingsFlags.PreventRegistrationByCode))
                registrationTypes |= RegistrationTypes.Code;

            if (DatabaseFactory.CurrentDatabase().RemarkGroupRegistrations.IntuneRegistrations.Any())
                registrationTypes |= RegistrationTypes.AzureAd;

            return registrationTypes;
        }
    }
}
