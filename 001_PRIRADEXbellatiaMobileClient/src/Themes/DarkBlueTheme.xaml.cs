/*
 * Resource dictionary for the dark blue theme. InitializeComponent loads its resources from the
 * paired XAML, and ThemeManager merges an instance into the application resources.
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
    public partial class DarkBlueTheme : ResourceDictionary
    {
        public DarkBlueTheme()
        {
            InitializeComponent();
        }
    }
}
