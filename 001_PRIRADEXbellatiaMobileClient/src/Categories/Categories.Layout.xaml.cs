/*
 * Builds the categories page in code: a status bar row above two list views and a placeholder that
 * share one grid cell, with a loading indicator layered over the whole grid. A trigger shows the
 * placeholder only when both count conditions match "True" and loading matches "False".
 */
namespace PRIRADEX.bellatia.MobileClient.Categories
{
    using AppStatusBar;
    using Converter;
    using Extensions.Markup;
    using LoadingIndicator;
    using MobileClient.Models;
    using NoEntryAvailable;
    using static Newtonsoft.Json.JsonConvert;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

#pragma warning disable IDE1006 // Naming Styles

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Categories : ContentPage
    {
        private void InitializeComponent()
        {
            Resources = new ResourceDictionary
            {
                { "CnvCategoryStatus", new CategoryStatusConverter() }
            };

            SetBinding(TitleProperty, new Binding("ViewModel.PageTitle"));
            SetDynamicResource(BackgroundColorProperty, "BackgroundColor");

            var contentGrid = new Grid();
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            var appStatusBar = new AppStatusBar();
            Grid.SetRow(appStatusBar, 0);
            appStatusBar.SetBinding(AppStatusBar.IsLoadingProperty,     new Binding("IsLoading", source: CategorizationState.Instance));
            appStatusBar.SetBinding(AppStatusBar.IsLoadingTextProperty, Translate("Info_Loading"));
            appStatusBar.SetBinding(AppStatusBar.IsOfflineProperty,     new Binding("IsOffline", source: ApplicationState.Instance));
            appStatusBar.SetBinding(AppStatusBar.IsOfflineTextProperty, Translate("Device_Offline"));
            appStatusBar.SetValue(AppStatusBar.KeepInLayoutProperty,                       false);
            appStatusBar.SetValue(AppStatusBar.ShowAreNewInformationAvailableProperty,     false);
            appStatusBar.SetValue(AppStatusBar.ShowCategorizationActualizationProperty,    false);
            appStatusBar.SetValue(AppStatusBar.ShowIsRemarksFileIncompatibleEntryProperty, false);
            appStatusBar.SetValue(AppStatusBar.ShowIsRemarksFileNotFoundProperty,          false);
            appStatusBar.SetValue(AppStatusBar.ShowUnreadMessageProperty,                  false);
            contentGrid.Children.Add(appStatusBar);

            var registrationListView = new ListView(ListViewCachingStrategy.RecycleElement)
            {
                HasUnevenRows          = true,
                IsPullToRefreshEnabled = false
            };
            Grid.SetRow(registrationListView, 1);
            registrationListView.SetBinding(IsVisibleProperty, new Binding("ViewModel.Registrations.Count", converter: GetCountZeroConverter(), converterParameter: "negate"));
            registrationListView.ItemTapped += LsvRegistration_OnItemTapped;
            registrationListView.SetBinding(ListView.ItemsSourceProperty, new Binding("ViewModel.Registrations"));
            registrationListView.SeparatorVisibility = SeparatorVisibility.None;
            registrationListView.ItemTemplate        = new DataTemplate(CreateRegistrationCell);
            contentGrid.Children.Add(registrationListView);

            var categoryListView = new ListView(ListViewCachingStrategy.RecycleElement)
            {
                HasUnevenRows          = true,
                IsPullToRefreshEnabled = false
            };
            Grid.SetRow(categoryListView, 1);
            categoryListView.SetBinding(IsVisibleProperty, new Binding("ViewModel.Categories.Count", converter: GetCountZeroConverter(), converterParameter: "negate"));
            categoryListView.ItemTapped += ListView_OnItemTapped;
            categoryListView.SetBinding(ListView.ItemsSourceProperty, new Binding("ViewModel.Categories"));
            categoryListView.SeparatorVisibility = SeparatorVisibility.None;
            categoryListView.ItemTemplate        = new DataTemplate(LoadCategoryCell);
            contentGrid.Children.Add(categoryListView);

            var noEntryAvailable = new NoEntryAvailable();
            Grid.SetRow(noEntryAvailable, 1);
            noEntryAvailable.SetValue(NoEntryAvailable.EntryTypeProperty, NoEntryAvailableType.Category);
            noEntryAvailable.IsVisible = false;
            noEntryAvailable.SetBinding(NoEntryAvailable.TextValueProperty, Translate("NoCategoriesAvailable"));

            var noEntryAvailableTrigger = new MultiTrigger(typeof(NoEntryAvailable));
            noEntryAvailableTrigger.Conditions.Add(new BindingCondition
            {
                Binding = new Binding("ViewModel.Categories.Count", converter: GetCountZeroConverter()),
                Value   = "True"
            });
            noEntryAvailableTrigger.Conditions.Add(new BindingCondition
            {
                Binding = new Binding("IsLoading", source: CategorizationState.Instance),
                Value   = "False"
            });
            noEntryAvailableTrigger.Conditions.Add(new BindingCondition
            {
                Binding = new Binding("ViewModel.Registrations.Count", converter: GetCountZeroConverter()),
                Value   = "True"
            });
            noEntryAvailableTrigger.Setters.Add(new Setter { Property = IsVisibleProperty, Value = true });
            noEntryAvailable.Triggers.Add(noEntryAvailableTrigger);
            contentGrid.Children.Add(noEntryAvailable);

            var rootGrid = new Grid();
            rootGrid.Children.Add(contentGrid);

            var loadingIndicator = new LoadingIndicator();
            loadingIndicator.SetBinding(LoadingIndicator.IsLoadingProperty, new Binding("IsLoading", source: CategorizationState.Instance));
            rootGrid.Children.Add(loadingIndicator);

            Content = rootGrid;
        }

        private static IValueConverter GetCountZeroConverter()
        {
            // The converter is looked up in the application resources, so "CnvIsCountZero" must be
            // registered there before this page is built.
            return (IValueConverter)Application.Current.Resources["CnvIsCountZero"];
        }

        private static BindingBase Translate(string key)
        {
            return ((IMarkupExtension<BindingBase>)new TranslateExtension { Text = key }).ProvideValue(null);
        }
    }
}
