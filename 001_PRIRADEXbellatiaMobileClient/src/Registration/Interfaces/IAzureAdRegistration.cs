/*
 * Contract for an Azure AD login that returns an IntuneRegistrationResult, for fetching user
 * attributes as a string from a typed access token, and for logout.
 */
using System.Threading.Tasks;

namespace PRIRADEX.bellatia.MobileClient.Registration.Interfaces {
	public interface IAzureAdRegistration {
		Task<Models.IntuneRegistrationResult> Login(string applicationId, string redirectUri, string tendantId);

		Task<string> GetUserAttributes(string accessToken, string accessTokenType);

		void Logout();
	}
}
