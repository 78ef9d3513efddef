/*
 * Resource dictionary for the light white theme, loaded from its paired XAML by
 * InitializeComponent. ThemeManager also uses it when the stored theme value is unrecognised.
 */
using PRIRADEX.bellatia.MobileClient.Factories;
using PRIRADEX.bellatia.MobileClient.PersistentStorage;
using PRIRADEX.bellatia.MobileClient.Themes;
using PRIRADEX.bellatia.MobileClient.Themes.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PRIRADEX.bellatia.MobileClient.Themes
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LightWhiteTheme : ResourceDictionary
    {
        public LightWhiteTheme()
        {
            InitializeComponent();
        }
    }
}
