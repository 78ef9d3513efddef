/*
 * Turns the Android default locale into a .NET CultureInfo, falling back step by step whenever
 * .NET rejects a name.
 */
using System.Globalization;
using PRIRADEX.bellatia.MobileClient.DependencyServices.Interfaces;
using Java.Util;

[assembly: Xamarin.Forms.Dependency(typeof(PRIRADEX.bellatia.MobileClient.Droid.Service.DependencyService.Localize))]
namespace PRIRADEX.bellatia.MobileClient.Droid.Service.DependencyService
{
    public class Localize : ILocalize
    {
        public CultureInfo GetCurrentCultureInfo()
        {
            var androidLocale = Locale.Default;
            // Android writes locales with underscores, so "en_US" becomes "en-US". If .NET rejects
            // that, the bare language "en" is tried, and then the app's default language code.
            var netLanguage = androidLocale.ToString().Replace("_", "-");

            try
            {
                return new CultureInfo(netLanguage);
            }
            catch
            {
                try
                {
                    return new CultureInfo(androidLocale.Language);
                }
                catch
                {
                    return new CultureInfo(Constants.LanguageDefaultIsoCode);
                }
            }
        }
    }
}
