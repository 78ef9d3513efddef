/*
 * A page whose layout comes from its compiled XAML markup and that adds no logic of its own.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using PRIRADEX.bellatia.MobileClient.Controls;

namespace PRIRADEX.bellatia.MobileClient.RemarkDetails.Tabs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class General : ContentPage
    {
        public General()
        {
            // Builds the controls declared in XAML, so named elements stay null until this call
            // runs.
            InitializeComponent();
        }
    }
}
