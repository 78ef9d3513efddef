/*
 * Resource dictionary code-behind; constructing it loads the entries declared in the paired XAML
 * file.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PRIRADEX.bellatia.MobileClient.Styles
{
    public partial class FontStyles : ResourceDictionary
    {
        public FontStyles()
        {
            InitializeComponent();
        }
    }
}
