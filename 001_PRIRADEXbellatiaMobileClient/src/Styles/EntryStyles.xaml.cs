/*
 * Code-behind for a XAML resource dictionary whose constructor loads the resources declared in its
 * paired markup.
 */
using Xamarin.Forms.Xaml;

namespace PRIRADEX.bellatia.MobileClient.Styles
{
    public partial class EntryStyles : Xamarin.Forms.ResourceDictionary
    {
        public EntryStyles() =>
            InitializeComponent();
    }
}
