/*
 * Navigation root for the welcome flow. It adds an app-language toolbar item bound to itself, then
 * pushes a Welcome page as its first page with no back button and no animation.
 */
using PRIRADEX.bellatia.MobileClient.Models;
using PRIRADEX.bellatia.MobileClient.Toolbar;

using Xamarin.Forms;

namespace PRIRADEX.bellatia.MobileClient.Welcome
{
    public partial class WelcomeRoot : NavigationPage
    {
        #region Constructors
        public WelcomeRoot()
        {
            InitializeComponent();

            #region ToolbarItems
            ToolbarItems.Add(ToolbarItemManager.ChangeAppLanguage(this));
            #endregion

            var welcome = new Welcome();
            NavigationPage.SetHasBackButton(welcome, false);
            // A constructor cannot await, so the push is started and its returned task is not
            // observed.
            Navigation.PushAsync(welcome, false);
        }
        #endregion
    }
}
