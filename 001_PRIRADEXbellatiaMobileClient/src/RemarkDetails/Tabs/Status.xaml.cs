/*
 * Xamarin.Forms content page whose constructor builds its user interface from XAML markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PRIRADEX.bellatia.MobileClient.RemarkDetails.Tabs
{
    public partial class Status : ContentPage
    {
        public Status()
        {
            InitializeComponent();
        }
    }
}
