/*
 * Code-behind for a XAML resource dictionary compiled at build time; its constructor loads the
 * resources its markup declares.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PRIRADEX.bellatia.MobileClient.Styles
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RefreshViewStyles : ResourceDictionary
    {
        public RefreshViewStyles()
        {
            InitializeComponent();
        }
    }
}
