/*
 * Resource dictionary whose entries are loaded from its paired XAML on construction.
 */
using Xamarin.Forms;

namespace PRIRADEX.bellatia.MobileClient.Styles
{
	public partial class ButtonStyles : ResourceDictionary
	{
		public ButtonStyles()
		{
			InitializeComponent();
		}
	}
}
