using PRIRADEX.bellatia.MobileClient.Extensions;
using PRIRADEX.bellatia.MobileClient.Models;
using PRIRADEX.bellatia.MobileClient.Registration.Enums;
using PRIRADEX.bellatia.MobileClient.Resources.Fonts;
using PRIRADEX.bellatia.MobileClient.Views;
using PRIRADEX.bellatia.MobileClient.Xaml.Grid;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using PRIRADEX.bellatia.MobileClient.Properties;

namespace PRIRADEX.bellatia.MobileClient.Registration.Details {
    [QueryProperty(nameof(RegistrationIdString), "registrationId")]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RegistrationDetails : ContentPage {
        public ViewModel ViewModel { get => (ViewModel)GetValue(ViewModelProperty); set => SetValue(ViewModelProperty, value); }

        /// <summary>
        /// The bindable property is registered under the name "ViewModel" for this page type with a
        /// two-way default; the ViewModel member above wraps it through GetValue and SetValue.
        /// </summary>
        public static readonly BindableProperty ViewModelProperty =
        BindableProperty.Create("ViewModel", typeof(ViewModel), typeof(RegistrationDetails), null, BindingMode.TwoWay);


        public RegistrationDetails() {

            InitializeComponent();
        }


    }
}
