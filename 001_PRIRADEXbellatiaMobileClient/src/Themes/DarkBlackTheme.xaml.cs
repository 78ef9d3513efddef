/*
 * Code-behind for a XAML resource dictionary; its constructor only loads the markup.
 */
using Xamarin.Forms;

namespace PRIRADEX.bellatia.MobileClient.Themes
{
    public partial class DarkBlackTheme : ResourceDictionary
    {
		#region Constructors
		public DarkBlackTheme()
		{
			InitializeComponent();
		}
		#endregion
	}
}
