/*
 * Treats a version as outdated when the other is null or differs in any way, whether newer or
 * older.
 */
using System;

namespace PRIRADEX.bellatia.MobileClient.Extensions
{
    public static class VersionExtensions
    {
        public static bool IsOutdated(this Version version, Version otherVersion)
        {
            if (otherVersion == null)
            {
                return true;
            }

            return version.CompareTo(otherVersion) != 0;
        }
    }
}
