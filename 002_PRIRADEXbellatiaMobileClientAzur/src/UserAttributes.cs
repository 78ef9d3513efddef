/*
 * Fetches the signed-in user's directory record by sending a /me query with the token and token
 * type that AzureAdSession.Authenticate returns. The raw response body comes back as a string, and
 * an empty string stands for every failure.
 */
using PRIRADEX.bellatia.MobileClient.ErrorLogging;
using PRIRADEX.bellatia.MobileClient.Extensions;
using PRIRADEX.bellatia.MobileClient.Factories;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace PRIRADEX.bellatia.MobileClient.AzureAd
{
    public static class UserAttributes
    {
        public static async Task<string> Get(string accessToken, string accessTokenType)
        {
            using (var httpClient = HttpClientFactory.HttpClient().AddUserAgent())
            {
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(accessTokenType, accessToken);

                HttpResponseMessage resp;

                try
                {
                    resp = await httpClient.GetAsync($"{Constants.DirectoryUrl}/me?api-version={Constants.ApiVersion}");
                }
                catch (Exception e)
                {
                    // Only exceptions from sending the request are caught here; a failure while
                    // reading the body below propagates to the caller.
                    CloudLogger.LogException(e, "2865");
                    return string.Empty;
                }

                var content = await resp.Content.ReadAsStringAsync();

                // A non-success status returns empty without logging, so callers cannot tell it
                // apart from the transport failure above.
                if (!resp.IsSuccessStatusCode)
                {
                    return string.Empty;
                }

                return content;
            }
        }
    }
}
