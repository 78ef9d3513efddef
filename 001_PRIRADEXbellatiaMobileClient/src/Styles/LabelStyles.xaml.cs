/*
 * Backs a resource dictionary defined in XAML, whose markup is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PRIRADEX.bellatia.MobileClient.Styles
{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class LabelStyles : ResourceDictionary
    {
        public LabelStyles()
        {
            // Loads the dictionary's entries from the paired XAML markup.
            InitializeComponent();
        }
    }
}
