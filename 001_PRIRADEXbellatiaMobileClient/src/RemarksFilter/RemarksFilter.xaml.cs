/*
 * Modal page for picking a remarks filter. It binds its XAML to its own two two-way properties:
 * the category localizations on offer and the current selection. When the close button or back
 * button dismisses it, it reports the selection through FilterChanged. Reset points the selection
 * back to the localization whose Id equals GlobalVariables.RemarksFilterAllId.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using PRIRADEX.bellatia.MobileClient.Categories.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PRIRADEX.bellatia.MobileClient.RemarksFilter
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RemarksFilter : ContentPage
    {
        /// <summary>
        /// The default list is created once in this static initializer, so every page that never
        /// sets the property shares that one instance.
        /// </summary>
        public static readonly BindableProperty CategorizationLocalizationsProperty =
            BindableProperty.Create(nameof(CategorizationLocalizations), typeof(List<CategorizationLocalization>),
                typeof(RemarksFilter), new List<CategorizationLocalization>(), BindingMode.TwoWay);

        public List<CategorizationLocalization> CategorizationLocalizations
        {
            get => (List<CategorizationLocalization>) GetValue(CategorizationLocalizationsProperty);
            set => SetValue(CategorizationLocalizationsProperty, value);
        }

        public static readonly BindableProperty SelectedFiltersProperty = BindableProperty.Create(
            nameof(SelectedFilters),
            typeof(SelectedFilters),
            typeof(RemarksFilter),
            null,
            BindingMode.TwoWay);

        public SelectedFilters SelectedFilters
        {
            get => (SelectedFilters) GetValue(SelectedFiltersProperty);
            set => SetValue(SelectedFiltersProperty, value);
        }

        public event FilterChangedEventHandler FilterChanged;
        private void RaiseFilterChangedEvent()
        {
            var handler = FilterChanged;
            // The handler is captured now but runs later on the main thread, so it receives
            // SelectedFilters as it is when the queued action runs.
            Device.BeginInvokeOnMainThread(() =>
            {
                if (handler != null)
                {
                    handler(this.SelectedFilters);
                }
            });

        }

        public delegate void FilterChangedEventHandler(SelectedFilters selectedFilter);

        public RemarksFilter()
        {
            InitializeComponent();
            // The page is its own binding context so XAML bindings resolve against these
            // properties.
            BindingContext = this;
        }

        void BtnClose_OnClicked(object sender, EventArgs e)
        {
            RaiseFilterChangedEvent();
            // The pop is not awaited; the event was only queued before it.
            Navigation.PopModalAsync(true);
        }

        protected override bool OnBackButtonPressed()
        {
            RaiseFilterChangedEvent();
            return base.OnBackButtonPressed();
        }

        void LblReset_OnTapped(object sender, EventArgs e)
        {
            // Precondition: SelectedFilters must be set, and the list must contain the all-filter
            // Id, or First throws InvalidOperationException.
            SelectedFilters.CategorizationLocalization =
                CategorizationLocalizations.First(categoryLocalization =>
                    categoryLocalization.Id == GlobalVariables.RemarksFilterAllId);
        }
    }
}
