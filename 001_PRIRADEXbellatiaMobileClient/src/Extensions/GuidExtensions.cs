/*
 * Produces short text forms of a Guid.
 */
using System;

namespace PRIRADEX.bellatia.MobileClient.Extensions
{
    public static class GuidExtensions
    {
        public static string ToBase64(this Guid guid)
        {
            // The 16 bytes give 24 Base64 characters ending in "=="; swapping + and / and trimming
            // the padding leaves 22 characters.
            return Convert.ToBase64String(guid.ToByteArray()).Replace("+", "-").Replace("/", "_").TrimEnd('=');
        }

        public static string GetFirstFragment(this Guid guid)
        {
            return guid.ToString("D").Substring(0, 8).ToUpperInvariant();
        }
    }
}
