/*
 * Backs a XAML-defined resource dictionary, whose XAML is compiled at build time and loaded when
 * constructed.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PRIRADEX.bellatia.MobileClient.Styles
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PickerStyles : ResourceDictionary
    {
        public PickerStyles()
        {
            // Loads the paired XAML's resources into this dictionary.
            InitializeComponent();
        }
    }
}
