/*
 * Carries the outcome of an Intune sign-in: a success flag plus the access token, its type, tenant
 * id and e-mail address. All are set once through the constructor, and only EmailAddress can be
 * reassigned afterwards.
 */
namespace PRIRADEX.bellatia.MobileClient.Registration.Models
{
    public class IntuneRegistrationResult
    {
        public IntuneRegistrationResult(bool isSuccessful, string accessToken, string accessTokenType, string tenantId, string emailAddress)
        {
            IsSuccessful = isSuccessful;
            AccessTokenType = accessTokenType;
            AccessToken = accessToken;
            TenantId = tenantId;
            EmailAddress = emailAddress;
        }

        public bool IsSuccessful { get; }
        public string AccessToken { get; }
        public string AccessTokenType { get; }
        public string TenantId { get; }
        public string EmailAddress { get; set; }
    }
}
