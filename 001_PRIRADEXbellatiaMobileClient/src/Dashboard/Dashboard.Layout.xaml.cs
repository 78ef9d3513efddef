/*
 * Builds the dashboard page in code: a pull-to-refresh scroll view holding a status bar bound to
 * shared state singletons and a grid of tiles bound to the page's ViewModel.
 */
using PRIRADEX.bellatia.MobileClient.Extensions.Markup;
using PRIRADEX.bellatia.MobileClient.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PRIRADEX.bellatia.MobileClient.Dashboard
{
    public partial class Dashboard : ContentPage
    {
        /// <summary>
        /// Set to this page so bindings can use it as their source and reach its ViewModel.
        /// </summary>
        private Dashboard cnpDashboard;

        /// <summary>Builds the layout of the view</summary>
        private void InitializeComponent()
        {
            cnpDashboard = this;
            this.SetBinding(Page.TitleProperty, Translated("Dashboard"));
            this.SetDynamicResource(VisualElement.BackgroundColorProperty, "BackgroundColor");

            var rvDashboard = new RefreshView();
            rvDashboard.SetBinding(RefreshView.IsRefreshingProperty, new Binding("ViewModel.IsRefreshing", source: cnpDashboard));
            rvDashboard.Refreshing += this.RvDashboard_OnRefreshing;

            var grdMain = new Grid();
            var rdAppStatusBar = new RowDefinition { Height = GridLength.Auto };
            var rdContent = new RowDefinition { Height = GridLength.Star };
            grdMain.RowDefinitions.Add(rdAppStatusBar);
            grdMain.RowDefinitions.Add(rdContent);

            var appStatusBar = new AppStatusBar.AppStatusBar();
            Grid.SetRow(appStatusBar, 0);
            appStatusBar.SetBinding(AppStatusBar.AppStatusBar.AreNewInformationAvailableProperty, new Binding("AreNewInformationAvailable", source: RemarkState.Instance));
            appStatusBar.SetBinding(AppStatusBar.AppStatusBar.AreNewInformationAvailableTextProperty, Translated("NewInformationAvailable"));
            appStatusBar.SetBinding(AppStatusBar.AppStatusBar.HasCategorizationActualizationProperty, new Binding("HasChangedCategorization", source: CategorizationState.Instance));
            appStatusBar.SetBinding(AppStatusBar.AppStatusBar.HasCategorizationActualizationCommandProperty, new Binding("HasCategorizationActualizationCommand", source: CategorizationState.Instance));
            appStatusBar.SetBinding(AppStatusBar.AppStatusBar.HasCategorizationActualizationTextProperty, new Binding("ChangedCategorizationStatusText", source: CategorizationState.Instance));
            appStatusBar.SetBinding(AppStatusBar.AppStatusBar.IsOfflineProperty, new Binding("IsOffline", source: ApplicationState.Instance));
            appStatusBar.SetBinding(AppStatusBar.AppStatusBar.IsOfflineTextProperty, Translated("Device_Offline"));
            appStatusBar.SetBinding(AppStatusBar.AppStatusBar.IsRemarksFileIncompatibleProperty, new Binding("IsRemarksFileCompatible", BindingMode.Default, (IValueConverter)Application.Current.Resources["CnvNegateBool"], source: RemarkState.Instance));
            appStatusBar.SetBinding(AppStatusBar.AppStatusBar.IsRemarksFileIncompatibleCommandProperty, new Binding("IsRemarksFileCompatibleCommand", source: RemarkState.Instance));
            appStatusBar.SetBinding(AppStatusBar.AppStatusBar.IsRemarksFileIncompatibleTextProperty, Translated("UpdateRequired"));
            appStatusBar.SetBinding(AppStatusBar.AppStatusBar.IsRemarksFileNotFoundProperty, new Binding("ShowIsRemarksFileNotFoundStatus", source: RemarkState.Instance));
            appStatusBar.SetBinding(AppStatusBar.AppStatusBar.IsRemarksFileNotFoundTextProperty, Translated("LoadRemarks_RemarkFileNotFound"));
            appStatusBar.SetBinding(AppStatusBar.AppStatusBar.IsRemarksFileNotFoundCommandProperty, new Binding("IsRemarksFileNotFoundCommand", source: RemarkState.Instance));
            appStatusBar.SetValue(AppStatusBar.AppStatusBar.ShowUnreadMessageProperty, false);
            grdMain.Children.Add(appStatusBar);

            var dsGrid = new Grid
            {
                ColumnSpacing = 10d,
                RowSpacing = 10d,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            Grid.SetRow(dsGrid, 1);
            var rdRowOne = new RowDefinition { Height = GridLength.Star };
            var rdRowTwo = new RowDefinition { Height = GridLength.Auto };
            var rdRowThree = new RowDefinition { Height = GridLength.Auto };
            var rdRowFour = new RowDefinition { Height = GridLength.Auto };
            var rdRowFive = new RowDefinition { Height = GridLength.Star };
            dsGrid.RowDefinitions.Add(rdRowOne);
            dsGrid.RowDefinitions.Add(rdRowTwo);
            dsGrid.RowDefinitions.Add(rdRowThree);
            dsGrid.RowDefinitions.Add(rdRowFour);
            dsGrid.RowDefinitions.Add(rdRowFive);
            var colRowOne = new ColumnDefinition { Width = GridLength.Star };
            var colRowTwo = new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) };
            var colRowThree = new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) };
            var colRowFour = new ColumnDefinition { Width = GridLength.Star };
            dsGrid.ColumnDefinitions.Add(colRowOne);
            dsGrid.ColumnDefinitions.Add(colRowTwo);
            dsGrid.ColumnDefinitions.Add(colRowThree);
            dsGrid.ColumnDefinitions.Add(colRowFour);

            var dashboardEntryActiveRemarks = new DashboardEntry();
            Grid.SetRow(dashboardEntryActiveRemarks, 1);
            Grid.SetColumn(dashboardEntryActiveRemarks, 1);
            dashboardEntryActiveRemarks.SetBinding(DashboardEntry.IsLoadingProperty, new Binding("ShowRemarksFileLoadingIndicator", source: RemarkState.Instance));
            dashboardEntryActiveRemarks.SetBinding(DashboardEntry.PageNameProperty, Translated("Menu_RemarksActive"));
            dashboardEntryActiveRemarks.SetBinding(DashboardEntry.SubTextProperty, new Binding("ViewModel.CountRemarksActive", source: cnpDashboard));
            dashboardEntryActiveRemarks.SetBinding(DashboardEntry.TapCommandProperty, new Binding("ViewModel.RemarksActiveTappedCommand", source: cnpDashboard));
            dashboardEntryActiveRemarks.SetDynamicResource(DashboardEntry.TextColorProperty, "TilesTextColor");
            dashboardEntryActiveRemarks.SetDynamicResource(VisualElement.BackgroundColorProperty, "TilesBackgroundColor");
            dsGrid.Children.Add(dashboardEntryActiveRemarks);

            var dashboardEntryUnreadRemarks = new DashboardEntry();
            Grid.SetRow(dashboardEntryUnreadRemarks, 1);
            Grid.SetColumn(dashboardEntryUnreadRemarks, 2);
            dashboardEntryUnreadRemarks.SetBinding(DashboardEntry.IsLoadingProperty, new Binding("ShowRemarksFileLoadingIndicator", source: RemarkState.Instance));
            dashboardEntryUnreadRemarks.SetBinding(DashboardEntry.PageNameProperty, Translated("Menu_RemarksUnread"));
            dashboardEntryUnreadRemarks.SetBinding(DashboardEntry.SubTextProperty, new Binding("ViewModel.CountRemarksUnread", source: cnpDashboard));
            dashboardEntryUnreadRemarks.SetBinding(DashboardEntry.TapCommandProperty, new Binding("ViewModel.RemarksUnreadTappedCommand", source: cnpDashboard));
            dashboardEntryUnreadRemarks.SetDynamicResource(DashboardEntry.TextColorProperty, "TilesTextColor");
            dashboardEntryUnreadRemarks.SetDynamicResource(VisualElement.BackgroundColorProperty, "TilesBackgroundColor");
            dsGrid.Children.Add(dashboardEntryUnreadRemarks);

            var dashboardEntryUpcomingRemarks = new DashboardEntry();
            Grid.SetRow(dashboardEntryUpcomingRemarks, 2);
            Grid.SetColumn(dashboardEntryUpcomingRemarks, 1);
            dashboardEntryUpcomingRemarks.SetBinding(DashboardEntry.IsLoadingProperty, new Binding("ShowRemarksFileLoadingIndicator", source: RemarkState.Instance));
            dashboardEntryUpcomingRemarks.SetBinding(DashboardEntry.PageNameProperty, Translated("Menu_RemarksUpcoming"));
            dashboardEntryUpcomingRemarks.SetBinding(DashboardEntry.SubTextProperty, new Binding("ViewModel.CountRemarksUpcoming", source: cnpDashboard));
            dashboardEntryUpcomingRemarks.SetBinding(DashboardEntry.TapCommandProperty, new Binding("ViewModel.RemarksUpcomingTappedCommand", source: cnpDashboard));
            dashboardEntryUpcomingRemarks.SetDynamicResource(DashboardEntry.TextColorProperty, "TilesTextColor");
            dashboardEntryUpcomingRemarks.SetDynamicResource(VisualElement.BackgroundColorProperty, "TilesBackgroundColor");
            dsGrid.Children.Add(dashboardEntryUpcomingRemarks);

            var dashboardEntryExpiredRemarks = new DashboardEntry();
            Grid.SetRow(dashboardEntryExpiredRemarks, 2);
            Grid.SetColumn(dashboardEntryExpiredRemarks, 2);
            dashboardEntryExpiredRemarks.SetBinding(DashboardEntry.IsLoadingProperty, new Binding("ShowRemarksFileLoadingIndicator", source: RemarkState.Instance));
            dashboardEntryExpiredRemarks.SetBinding(DashboardEntry.PageNameProperty, Translated("Expired"));
            dashboardEntryExpiredRemarks.SetBinding(DashboardEntry.SubTextProperty, new Binding("ViewModel.CountRemarksExpired", source: cnpDashboard));
            dashboardEntryExpiredRemarks.SetBinding(DashboardEntry.TapCommandProperty, new Binding("ViewModel.RemarksExpiredTappedCommand", source: cnpDashboard));
            dashboardEntryExpiredRemarks.SetDynamicResource(DashboardEntry.TextColorProperty, "TilesTextColor");
            dashboardEntryExpiredRemarks.SetDynamicResource(VisualElement.BackgroundColorProperty, "TilesBackgroundColor");
            dsGrid.Children.Add(dashboardEntryExpiredRemarks);

            var dashboardEntryHistoryRemarks = new DashboardEntry();
            Grid.SetRow(dashboardEntryHistoryRemarks, 3);
            Grid.SetColumn(dashboardEntryHistoryRemarks, 1);
            dashboardEntryHistoryRemarks.SetValue(DashboardEntry.IsLoadingProperty, false);
            dashboardEntryHistoryRemarks.SetBinding(DashboardEntry.PageNameProperty, Translated("Menu_RemarksHistory"));
            dashboardEntryHistoryRemarks.SetBinding(DashboardEntry.SubTextProperty, new Binding("ViewModel.CountRemarksHistory", source: cnpDashboard));
            dashboardEntryHistoryRemarks.SetBinding(DashboardEntry.TapCommandProperty, new Binding("ViewModel.RemarksHistoryTappedCommand", source: cnpDashboard));
            dashboardEntryHistoryRemarks.SetDynamicResource(DashboardEntry.TextColorProperty, "TilesTextColor");
            dashboardEntryHistoryRemarks.SetDynamicResource(VisualElement.BackgroundColorProperty, "TilesBackgroundColor");
            dsGrid.Children.Add(dashboardEntryHistoryRemarks);

            var dashboardEntryCategorizationChanged = new DashboardEntry();
            Grid.SetRow(dashboardEntryCategorizationChanged, 3);
            Grid.SetColumn(dashboardEntryCategorizationChanged, 2);
            dashboardEntryCategorizationChanged.SetValue(DashboardEntry.IsLoadingProperty, false);
            dashboardEntryCategorizationChanged.SetBinding(DashboardEntry.PageNameProperty, Translated("Categories"));
            dashboardEntryCategorizationChanged.SetValue(DashboardEntry.SubTextProperty, "\uF4F9");
            dashboardEntryCategorizationChanged.SetValue(DashboardEntry.SubTextAsIconProperty, true);
            dashboardEntryCategorizationChanged.SetBinding(DashboardEntry.TapCommandProperty, new Binding("ViewModel.CategoriesTappedCommand", source: cnpDashboard));
            dashboardEntryCategorizationChanged.SetDynamicResource(DashboardEntry.TextColorProperty, "TilesTextColor");
            dashboardEntryCategorizationChanged.SetDynamicResource(VisualElement.BackgroundColorProperty, "TilesBackgroundColor");
            dsGrid.Children.Add(dashboardEntryCategorizationChanged);

            grdMain.Children.Add(dsGrid);

            var dashbaordScrollView = new ScrollView { Content = grdMain };
            rvDashboard.Content = dashbaordScrollView;
            this.Content = rvDashboard;
        }

        /// <summary>
        /// Turns a text key into a binding through the translation markup extension, passing no
        /// service provider.
        /// </summary>
        private static BindingBase Translated(string text)
        {
            return ((IMarkupExtension<BindingBase>)new TranslateExtension { Text = text }).ProvideValue(null);
        }
    }
}
