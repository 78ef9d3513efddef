/*
 * The Android side of Intune sign-in, registered with the Xamarin.Forms DependencyService under
 * IAzureAdRegistration. Login builds ADAL PlatformParameters from the activity held in
 * AndroidConstants.Activity when the call is made, so the sign-in UI is shown over that activity.
 * The other two calls hand their arguments straight to AzureAdSession and UserAttributes.
 */
using System.Threading.Tasks;
using PRIRADEX.bellatia.MobileClient.AzureAd;
using PRIRADEX.bellatia.MobileClient.Registration.Interfaces;
using PRIRADEX.bellatia.MobileClient.Registration.Models;
using Microsoft.IdentityModel.Clients.ActiveDirectory;

[assembly: Xamarin.Forms.Dependency(typeof(PRIRADEX.bellatia.MobileClient.Droid.Service.DependencyService.AzureAdRegistration))]
namespace PRIRADEX.bellatia.MobileClient.Droid.Service.DependencyService
{
    /// <summary>
    /// Intune sign-in through the Azure AD session, shown over the current activity.
    /// </summary>
    public class AzureAdRegistration : IAzureAdRegistration
    {
        public async Task<IntuneRegistrationResult> Login(string applicationId, string redirectUri, string tendantId)
        {
            // The tenant, application and redirect values are passed on unchanged; the result
            // comes straight from AzureAdSession.Authenticate.
            return await AzureAdSession.Authenticate(new PlatformParameters(AndroidConstants.Activity), applicationId, redirectUri, tendantId);
        }

        public async Task<string> GetUserAttributes(string accessToken, string accessTokenType)
        {
            return await UserAttributes.Get(accessToken, accessTokenType);
        }

        public void Logout()
        {
            // Synchronous: it returns as soon as AzureAdSession.Logout does.
            AzureAdSession.Logout();
        }
    }
}
