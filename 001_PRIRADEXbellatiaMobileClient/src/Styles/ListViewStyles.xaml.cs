/*
 * Code-behind for a resource dictionary whose XAML markup is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PRIRADEX.bellatia.MobileClient.Styles
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListViewStyles : ResourceDictionary
    {
        public ListViewStyles()
        {
            // Loads the resources declared in the paired XAML; without this call the dictionary
            // stays empty.
            InitializeComponent();
        }
    }
}
