/*
 * Reads a response body as text, returning an empty string without reading when the response has
 * no content object.
 */
using System.Net.Http;
using System.Threading.Tasks;

namespace PRIRADEX.bellatia.MobileClient.Extensions
{
    public static class HttpResponseMessageExtensions
    {
        public static async Task<string> GetContentStringAsync(this HttpResponseMessage response)
        {
            if (response.Content == null)
                return string.Empty;

            return await response.Content.ReadAsStringAsync();
        }
    }
}
