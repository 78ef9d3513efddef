/*
 * Holds the selected theme for the appearance and language settings, routing each assignment
 * through the inherited NotifyIf helper.
 */
using PRIRADEX.bellatia.MobileClient.Models;
using PRIRADEX.bellatia.MobileClient.Themes.Models;

namespace PRIRADEX.bellatia.MobileClient.Settings.AppearanceAndLanguage
{
    public class ViewModel : NotifyProperty
    {
        private ThemeType _theme;

        public ThemeType Theme
        {
            get => _theme;
            set => NotifyIf(_theme != value, () => _theme = value, nameof(Theme));
        }
    }
}
