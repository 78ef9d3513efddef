/*
 * Reads a JSON property, matching its name case-insensitively, and converts it to T; a missing
 * property gives default(T).
 */
using System;
using Newtonsoft.Json.Linq;

namespace PRIRADEX.bellatia.MobileClient.Extensions
{
    public static class JObjectExtensions
    {
        public static T GetValue<T>(this JObject jobject, string propertyName)
        {
            if (!jobject.TryGetValue(propertyName, StringComparison.OrdinalIgnoreCase, out var jToken))
                return default;

            return jToken.Value<T>();
        }
    }
}
