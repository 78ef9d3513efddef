/*
 * Supplies HttpClient instances through a settable delegate whose default builds a new client on
 * each call; Reset restores that default.
 */
using System;
using System.Net.Http;

namespace PRIRADEX.bellatia.MobileClient.Factories
{
    public static class HttpClientFactory
    {
        public static Func<HttpClient> HttpClient { get; set; } = CreateHttpClient;

        public static void Reset()
        {
            HttpClient = CreateHttpClient;
        }

        private static HttpClient CreateHttpClient()
        {
            return new();
        }
    }
}
