/*
 * Resource dictionary loaded from its paired XAML, which the attribute compiles at build time
 * instead of parsing at runtime.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PRIRADEX.bellatia.MobileClient.Styles
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CheckboxStyles : ResourceDictionary
	{
		public CheckboxStyles()
		{
			InitializeComponent();
		}
	}
}
