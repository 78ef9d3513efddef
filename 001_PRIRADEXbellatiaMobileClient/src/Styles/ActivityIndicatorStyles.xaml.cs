/*
 * Resource dictionary code-behind whose constructor loads the entries declared in its paired XAML
 * markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace PRIRADEX.bellatia.MobileClient.Styles
{
    public partial class ActivityIndicatorStyles : ResourceDictionary
    {
        public ActivityIndicatorStyles()
        {
            InitializeComponent();
        }
    }
}
