/*
 * Signs a user in to Azure AD for the Graph resource and clears the cached sign-in on logout.
 * Authenticate chooses an authority from the tenant id, switches to the authority of the first
 * cached token when the cache holds any entries, and wraps either the token details or a failure
 * in an IntuneRegistrationResult. Logout resolves the authority the same way before clearing the
 * cache. Errors are logged through CloudLogger and never thrown to the caller.
 */
using PRIRADEX.bellatia.MobileClient.ErrorLogging;
using PRIRADEX.bellatia.MobileClient.Registration.Models;
using Microsoft.IdentityModel.Clients.ActiveDirectory;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace PRIRADEX.bellatia.MobileClient.AzureAd
{
    public static class AzureAdSession
    {
        public static async Task<IntuneRegistrationResult> Authenticate(IPlatformParameters platformParameters, string applicationId, string redirectUri, string tendantId)
        {
            string authority;

            if (string.IsNullOrWhiteSpace(tendantId))
            {
                authority = "https://login.windows.net/common";
            }
            else
            {
                authority = $"https://login.windows.net/{tendantId}";
            }

            var authContext = new AuthenticationContext(authority);

            // Is there a user cached?
            if (authContext.TokenCache.ReadItems().Any())
            {
                // When any token is cached, the first cached item's authority replaces the one
                // built above, so a tenantId passed to a later call is ignored.
                authContext = new AuthenticationContext(authContext.TokenCache.ReadItems().First().Authority);
            }

            try
            {
                var uri = new Uri(redirectUri);

                // The resource matches Constants.GraphResourceUri, and platformParameters is
                // handed to ADAL as the platform context for the sign-in.
                var authResult = await authContext.AcquireTokenAsync("https://graph.windows.net", applicationId, uri, platformParameters);

                return new IntuneRegistrationResult(true, authResult.AccessToken, authResult.AccessTokenType, authResult.TenantId, authResult.UserInfo.DisplayableId);
            }
            catch (AdalServiceException e)
            {
                // A cancelled sign-in is not logged, but it still returns the same failed result
                // with empty strings as any other service error.
                if (e.ErrorCode != "authentication_canceled")
                {
                    CloudLogger.LogException(e, "C5A1");
                }

                return new IntuneRegistrationResult(false, string.Empty, string.Empty, string.Empty, string.Empty);
            }
            catch (Exception ex)
            {
                CloudLogger.LogException(ex, "557D");

                return new IntuneRegistrationResult(false, string.Empty, string.Empty, string.Empty, string.Empty);
            }
        }

        public static void Logout()
        {
            try
            {
                // Logout always starts from the common authority, whatever tenant was used to sign
                // in.
                var context = new AuthenticationContext("https://login.windows.net/common");

                // Is there a user cached?
                if (context.TokenCache.ReadItems().Any())
                {
                    context = new AuthenticationContext(context.TokenCache.ReadItems().First().Authority);
                }

                context.TokenCache.Clear();
            }
            catch (Exception ex)
            {
                CloudLogger.LogException(ex, "5675");
            }
        }
    }
}
