/*
 * Returns the culture reported by the ILocalize implementation that the Xamarin.Forms
 * DependencyService resolves, through a shared static instance.
 */
using System.Globalization;

using Xamarin.Forms;

using PRIRADEX.bellatia.MobileClient.DependencyServices.Interfaces;

namespace PRIRADEX.bellatia.MobileClient.DependencyServices
{
    public class Localize : ILocalize
    {
        public static Localize Instance { get; } = new Localize();

        public CultureInfo GetCurrentCultureInfo() => DependencyService.Get<ILocalize>().GetCurrentCultureInfo();
    }
}
