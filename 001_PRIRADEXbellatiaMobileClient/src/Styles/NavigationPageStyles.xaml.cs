/*
 * Resource dictionary whose entries come from its paired XAML markup, compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PRIRADEX.bellatia.MobileClient.Styles
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NavigationPageStyles : ResourceDictionary
    {
        public NavigationPageStyles()
        {
            // Loads the entries declared in XAML; without this call the dictionary stays empty.
            InitializeComponent();
        }
    }
}
