/*
 * Resource dictionary whose entries come from its paired XAML when constructed.
 */
using Xamarin.Forms;

namespace PRIRADEX.bellatia.MobileClient.Styles
{
	public partial class ContentPageStyles : ResourceDictionary
	{
		public ContentPageStyles()
		{
			InitializeComponent();
		}
	}
}
