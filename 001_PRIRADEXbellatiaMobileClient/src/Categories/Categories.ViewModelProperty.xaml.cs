/*
 * Gives the Categories page a bindable ViewModel property, so bindings can set the page's view
 * model and the wrapper above reads it back.
 */
using PRIRADEX.bellatia.MobileClient.Common.Helpers;
using PRIRADEX.bellatia.MobileClient.Common.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PRIRADEX.bellatia.MobileClient.Categories
{
    public partial class Categories : ContentPage
    {
        public ViewModel ViewModel { get => (ViewModel)GetValue(ViewModelProperty); set => SetValue(ViewModelProperty, value); }
        /// <summary>
        /// The default is null, and TwoWay mode writes changes back to the binding source.
        /// </summary>
        public static readonly BindableProperty ViewModelProperty =
            BindableProperty.Create("ViewModel", typeof(ViewModel), typeof(Categories), default, BindingMode.TwoWay);
    }
}
