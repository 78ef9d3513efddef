/*
 * Resource dictionary code-behind; its XAML is compiled at build time and loaded when the
 * constructor runs.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace PRIRADEX.bellatia.MobileClient.Styles
{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class AppShellStyles : ResourceDictionary
    {
        public AppShellStyles()
        {
            InitializeComponent();
        }
    }
}
