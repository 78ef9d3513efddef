/*
 * Adds default headers to an HttpClient, so the headers go with every request from that client.
 * Each method changes the given client in place and returns it, which lets calls be chained.
 * AddUserAgent tries three User-Agent strings in turn: the factory string, the same string without
 * parentheses, and then a string rebuilt after resetting the factory and turning off the device
 * model. If all three are rejected, a FormatException carrying the first string is logged and the
 * client is returned without a User-Agent added.
 */
using System;
using System.Net.Http;
using PRIRADEX.bellatia.MobileClient.ErrorLogging;
using PRIRADEX.bellatia.MobileClient.UserAgent;

namespace PRIRADEX.bellatia.MobileClient.Extensions
{
    public static class HttpClientExtensions
    {
        public static HttpClient AddNoCachingHeader(this HttpClient client)
        {
            client.DefaultRequestHeaders.Add("Cache-Control", "no-cache");

            return client;
        }

        public static HttpClient AddDeviceIdHeader(this HttpClient client, Guid registrationId)
        {
            client.DefaultRequestHeaders.Add("DeviceId", registrationId.ToString());

            return client;
        }

        public static HttpClient AddUserAgent(this HttpClient client)
        {
            var userAgentString = UserAgentFactory.UserAgent();
            if (client.DefaultRequestHeaders.UserAgent.TryParseAdd(userAgentString))
                return client;

            var userAgentStringWithoutPunctuationMarks = userAgentString.Replace("(", string.Empty).Replace(")", string.Empty);
            if (client.DefaultRequestHeaders.UserAgent.TryParseAdd(userAgentStringWithoutPunctuationMarks))
                return client;

            UserAgentFactory.Reset();
            UserAgentFactory.IncludeDeviceModel = false;

            if (!client.DefaultRequestHeaders.UserAgent.TryParseAdd(UserAgentFactory.UserAgent()))
                CloudLogger.LogException(new FormatException($"Invalid User-Agent: {userAgentString}"), "2C93");

            return client;
        }
    }
}
