/*
 * Settable delegate that yields the IEssentials in use, defaulting to the shared Essentials
 * instance.
 */
using System;

namespace PRIRADEX.bellatia.MobileClient.Essentials
{
    public class EssentialsFactory
    {
        public static Func<IEssentials> CurrentEssentials { get; set; } = GetCurrentEssentials;

        private static IEssentials GetCurrentEssentials()
        {
            return Essentials.Instance;
        }
    }
}
