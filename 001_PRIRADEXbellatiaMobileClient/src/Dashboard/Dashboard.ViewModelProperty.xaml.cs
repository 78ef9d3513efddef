using PRIRADEX.bellatia.MobileClient.Dashboard;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PRIRADEX.bellatia.MobileClient.Dashboard
{
    public partial class Dashboard : ContentPage
    {
        /// <summary>
        /// Bindable backing store for a ViewModel property; the default is null, so the page must
        /// tolerate having no view model until one is bound.
        /// </summary>
        public static readonly BindableProperty ViewModelProperty =
                                BindableProperty.Create(propertyName: "ViewModel",
                                                        returnType: typeof(ViewModel),
                                                        declaringType: typeof(Dashboard),
                                                        defaultValue: default(ViewModel));
    }
}
