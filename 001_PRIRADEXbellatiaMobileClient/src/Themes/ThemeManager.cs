/*
 * Maps the stored theme setting either to a resource dictionary or to a localized display name.
 * Apply merges the matching dictionary into the application's resources, while GetCurrent reads
 * the same setting to return its name. Both treat any unrecognised value as LightWhite.
 */
using PRIRADEX.bellatia.MobileClient.Factories;
using PRIRADEX.bellatia.MobileClient.PersistentStorage;
using PRIRADEX.bellatia.MobileClient.Themes;
using PRIRADEX.bellatia.MobileClient.Themes.Models;

using PRIRADEX.bellatia.MobileClient.Properties;

namespace PRIRADEX.bellatia.MobileClient.Themes
{
    public static class ThemeManager
    {
        public static void Apply()
        {
            // Nothing is removed beforehand, so each call adds one more merged dictionary to the
            // application resources.
            switch (DatabaseFactory.CurrentDatabase().ApplicationSettings.Theme)
            {
                case ThemeType.DarkBlack:
                    ApplicationFactory.CurrentApplication().Resources.MergedDictionaries.Add(new DarkBlackTheme());
                    break;
                case ThemeType.LightWhite:
                    ApplicationFactory.CurrentApplication().Resources.MergedDictionaries.Add(new LightWhiteTheme());
                    break;
                case ThemeType.DarkBlue:
                    ApplicationFactory.CurrentApplication().Resources.MergedDictionaries.Add(new DarkBlueTheme());
                    break;
                default:
                    ApplicationFactory.CurrentApplication().Resources.MergedDictionaries.Add(new LightWhiteTheme());
                    // Writes the fallback back into the settings, so later reads of the setting,
                    // including GetCurrent, see LightWhite.
                    DatabaseFactory.CurrentDatabase().ApplicationSettings.Theme = ThemeType.LightWhite;
                    break;
            }
        }

        public static string GetCurrent()
        {
            switch (DatabaseFactory.CurrentDatabase().ApplicationSettings.Theme)
            {
                case ThemeType.DarkBlack:
                    return Resources.Theme_DarkBlack;
                case ThemeType.LightWhite:
                    return Resources.Theme_LightWhite;
                case ThemeType.DarkBlue:
                    return Resources.Theme_DarkBlue;
                default:
                    // Mirrors Apply's default branch, so an unrecognised stored value is reported
                    // under the same name as the theme Apply merges.
                    return Resources.Theme_LightWhite;
            }
        }
    }    
}
