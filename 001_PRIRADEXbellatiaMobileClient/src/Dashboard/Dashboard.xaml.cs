/*
 * Shows counts of active, unread, upcoming, expired and history remarks from the current database
 * through a bindable view model. Counts are filled each time the page appears, then kept current
 * by static manager events the page listens to only while visible. A refresh gesture reloads
 * remarks through the remarks manager.
 */
using System;
using System.Linq;
using PRIRADEX.bellatia.MobileClient.PersistentStorage;
using PRIRADEX.bellatia.MobileClient.Remarks;
using PRIRADEX.bellatia.MobileClient.Toolbar;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PRIRADEX.bellatia.MobileClient.Dashboard
{
    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class Dashboard : ContentPage
    {
        /// <summary>
        /// Bindable, so bindings on the page follow a replaced view model; it stays null until the
        /// constructor assigns one.
        /// </summary>
        public static readonly BindableProperty ViewModelProperty =
            BindableProperty.Create("ViewModel", typeof(ViewModel), typeof(Dashboard),
                default(ViewModel));

        public ViewModel ViewModel
        {
            get => (ViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }
        public Dashboard()
        {
            InitializeComponent();
            ToolbarItems.Add(ToolbarItemManager.Refresh());
            ViewModel = new ViewModel();
            // With the page itself as binding context, bindings reach the counts through the
            // ViewModel property.
            BindingContext = this;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            FillViewModelRemarksCount();
            FillViewModelHistoryCount();
            // Added here and removed in OnDisappearing, so the static events hold one handler per
            // visible appearance; the fills above catch changes made while hidden.
            RemarkHistoryManager.RemarksHistoryListChanged += RemarkHistoryManagerOnRemarksHistoryListChanged;
            RemarksManager.RemarksListChanged += RemarksManagerOnRemarksListChanged;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            RemarkHistoryManager.RemarksHistoryListChanged -= RemarkHistoryManagerOnRemarksHistoryListChanged;
            RemarksManager.RemarksListChanged -= RemarksManagerOnRemarksListChanged;
        }

        private void RemarksManagerOnRemarksListChanged(object sender, EventArgs e)
        {
            FillViewModelRemarksCount();
        }

        private void RemarkHistoryManagerOnRemarksHistoryListChanged(object sender, EventArgs e)
        {
            FillViewModelHistoryCount();
        }

        private void FillViewModelRemarksCount()
        {
            // The four queries run synchronously, so the flag is raised and cleared within this
            // one call.
            ViewModel.IsLoadingRemarks = true;
            ViewModel.CountRemarksActive = DatabaseFactory.CurrentDatabase().Remarks.GetActiveRemarks().Count();
            ViewModel.CountRemarksUnread = DatabaseFactory.CurrentDatabase().Remarks.GetUnreadRemarks().Count();
            ViewModel.CountRemarksUpcoming = DatabaseFactory.CurrentDatabase().Remarks.GetUpcomingRemarks().Count();
            ViewModel.CountRemarksExpired = DatabaseFactory.CurrentDatabase().Remarks.GetExpiredRemarks().Count();
            ViewModel.IsLoadingRemarks = false;
        }

        private void FillViewModelHistoryCount()
        { 
            ViewModel.CountRemarksHistory = DatabaseFactory.CurrentDatabase().Remarks.History.Count;
        }

        private async void RvDashboard_OnRefreshing(object sender, EventArgs e)
        { 
            await RemarksManager.LoadRemarks();
            // Stops the refresh indicator only after LoadRemarks completes.
            ViewModel.IsRefreshing = false;
        }
    }
}
