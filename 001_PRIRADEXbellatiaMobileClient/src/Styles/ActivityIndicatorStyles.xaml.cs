using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace PRIRADEX.bellatia.MobileClient.Styles
{
    [XamlFilePath("Styles/ActivityIndicatorStyles.xaml")]
    public partial class ActivityIndicatorStyles : ResourceDictionary
    {
        public ActivityIndicatorStyles()
        {
            // Loads the implicit ActivityIndicator style; its DynamicResource colour follows later
            // NavigationBarColor changes.
            InitializeComponent();
        }
    }
}
