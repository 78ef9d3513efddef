/*
 * Code-behind for a XAML resource dictionary; constructing it loads the resources declared in its
 * markup.
 */
using Xamarin.Forms;

namespace PRIRADEX.bellatia.MobileClient.Styles
{
    public partial class StackLayoutStyles : ResourceDictionary
    {
        public StackLayoutStyles()
        {
            InitializeComponent();
        }
    }
}
