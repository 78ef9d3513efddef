using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PRIRADEX.bellatia.MobileClient.Models.Remark.Enums;
using PRIRADEX.bellatia.MobileClient.PersistentStorage;
using PRIRADEX.bellatia.MobileClient.PersistentStorage.Models;
using PRIRADEX.bellatia.MobileClient.RemarksFilter;
using PRIRADEX.bellatia.MobileClient.RemarksFilter.Manager;
using PRIRADEX.bellatia.MobileClient.Remarks;
using PRIRADEX.bellatia.MobileClient.Services.Models;
using PRIRADEX.bellatia.MobileClient.Shell;
using PRIRADEX.bellatia.MobileClient.Toolbar;
using Xamarin.Forms;
using CategorizationLocalization = PRIRADEX.bellatia.MobileClient.Categories.Models.CategorizationLocalization;
using Xamarin.Forms.Xaml;

namespace PRIRADEX.bellatia.MobileClient.RemarksList.Unread
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RemarksUnread : ContentPage
    {
        public static readonly BindableProperty ViewModelProperty =  BindableProperty.Create(
            nameof(ViewModel),
            typeof(RemarksListViewModel<UnreadRemarkViewModel>),
            typeof(RemarksUnread),
            null,
            BindingMode.TwoWay);

        private SelectedFilters _selectedFilters;
        private RemarksFilter.RemarksFilter _filterPage;
        private List<CategorizationLocalization> _categoryLocalizations;

        public RemarksListViewModel<UnreadRemarkViewModel> ViewModel
        {
            set { SetValue(ViewModelProperty, value); }
            get { return (RemarksListViewModel<UnreadRemarkViewModel>)GetValue(ViewModelProperty); }
        }

        public RemarksUnread()
        {
            InitializeComponent();
            InitializeToolbar();

            BindingContext = this;
            ViewModel = new RemarksListViewModel<UnreadRemarkViewModel>();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            RemarksManager.RemarksListChanged += RemarksManagerOnRemarksListChanged;
            GetRemarks();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            RemarksManager.RemarksListChanged -= RemarksManagerOnRemarksListChanged;
            UnsubscribeRemarkListEventHandlers();
            UnsubscribeFilteredRemarkListEventHandlers();
        }

        private void UnsubscribeRemarkListEventHandlers()
        {
            foreach (UnreadRemarkViewModel remark in ViewModel.RemarksList)
            {
                remark.UnsubscribeEvents();
            }
        }

        private void UnsubscribeFilteredRemarkListEventHandlers()
        {
            foreach (UnreadRemarkViewModel remark in ViewModel.FilteredRemarksList)
            {
                remark.UnsubscribeEvents();
            }
        }

        private void RemarksManagerOnRemarksListChanged(object sender, EventArgs e)
        {
            GetRemarks();
        }

        private void FilterUpdatedHandler(SelectedFilters selectedFilters)
        {
            // Equal filters end here, so the list is not re-filtered and its item event handlers
            // are not torn down and rebuilt.
            if (Equals(selectedFilters, _selectedFilters))
            {
                return;
            }

            ViewModel.IsFiltered = selectedFilters.IsFilterActive;
            _selectedFilters = selectedFilters;

            FilterRemarks();
        }

        private async void LsvRemarksUnread_Refreshing(object sender, EventArgs args)
        {
            await RemarksManager.LoadRemarks();
            (sender as ListView)?.EndRefresh();
        }

        private async void ListView_OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (e.Item == null)
            {
                return;
            }

            if (sender is ListView listView)
            {
                listView.SelectedItem = null;
            }

            UnreadRemarkViewModel remark = (UnreadRemarkViewModel) e.Item;
            await Xamarin.Forms.Shell.Current.GoToAsync(Routes.RemarkDetailsRoute.GetRelativeRoute(new KeyValuePair<string, string>("remarkId", remark.RemarkId.ToString()), 
                                                                                     new KeyValuePair<string, string>("loadRemarkFromHistory", false.ToString()) 
                ));
        }

        private void ListView_OnItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            // RecycleElement reuses cells, so this fires again as items scroll back into view. The
            // flag is cleared first so each item is looked up and confirmed at most once per list
            // build.
            if (!(e.Item is UnreadRemarkViewModel viewModelItem) || !viewModelItem.NeedsConfirmationTypeUpdate)
            {
                return;
            }

            viewModelItem.NeedsConfirmationTypeUpdate = false;
            RemarkConfirmation confirmation;

            // The kind of fragment decides which confirmation is looked up. For a status update,
            // the confirmation must belong to the remark's current StatusUpdate.Id, so an older
            // update's confirmation is never the one marked.
            if (viewModelItem.IsStatusUpdate)
            {
                confirmation = DatabaseFactory.CurrentDatabase().Remarks.Confirmations.FirstOrDefault(confirmation =>
                    confirmation.Value.RemarkId == viewModelItem.RemarkId && 
                    confirmation.Value.FragmentType == RemarkFragmentType.StatusUpdate &&
                    DatabaseFactory.CurrentDatabase().Remarks.Items.TryGetValue(viewModelItem.RemarkId, out Remark currentRemark) &&
                    confirmation.Value.FragmentId == currentRemark.StatusUpdate.Id &&
                    confirmation.Value.Type < ConfirmationType.Displayed).Value;
            }
            else if (viewModelItem.IsResolveMessage)
            {
                confirmation = DatabaseFactory.CurrentDatabase().Remarks.Confirmations.FirstOrDefault(confirmation =>
                    confirmation.Value.RemarkId == viewModelItem.RemarkId &&
                    confirmation.Value.FragmentType == RemarkFragmentType.Resolve &&
                    confirmation.Value.Type < ConfirmationType.Displayed).Value;
            }
            else
            {
                confirmation = DatabaseFactory.CurrentDatabase().Remarks.Confirmations.FirstOrDefault(confirmation =>
                    confirmation.Value.RemarkId == viewModelItem.RemarkId &&
                    confirmation.Value.FragmentType == RemarkFragmentType.Remark &&
                    confirmation.Value.Type < ConfirmationType.Displayed).Value;
            }

            // ReSharper disable PossibleNullReferenceException
            if (confirmation != null)
            {
                confirmation.Type = ConfirmationType.Displayed;
                confirmation.State = ConfirmationState.Pending;
                confirmation.DisplayedTimestamp = DateTime.UtcNow;
            }
            // ReSharper restore PossibleNullReferenceException
        }

        private void GetRemarks()
        {
            // The old list's items are unsubscribed before RemarksList is replaced. Otherwise the
            // replaced view models would keep their event subscriptions.
            UnsubscribeRemarkListEventHandlers();

            IEnumerable<UnreadRemarkViewModel> remarks = DatabaseFactory.CurrentDatabase().Remarks.GetUnreadRemarks().Select(remark =>
            {
                Dictionary<string, string> reasons = new Dictionary<string, string>();
                Dictionary<string, string> messages = new Dictionary<string, string>();

                // Dictionary.Add throws on a duplicate key, so two localizations with the same
                // Culture on one remark would fail the whole list build.
                foreach (KeyValuePair<Guid, RemarkLocalization> localization in remark.Localizations)
                {
                    reasons.Add(localization.Value.Culture, localization.Value.Reason);
                    messages.Add(localization.Value.Culture, localization.Value.Message);
                }

                bool needsConfirmationTypeUpdate = false;

                // Only remarks that require a Displayed confirmation get one when their row
                // appears. All other remarks keep the flag false.
                if (remark.RequiredConfirmation.HasFlag(ConfirmationType.Displayed))
                {
                    if (remark.IsStatusUpdate && DatabaseFactory.CurrentDatabase().Remarks.Confirmations.Any(confirmation =>
                            confirmation.Value.RemarkId == remark.RemarkId
                            && confirmation.Value.FragmentType == RemarkFragmentType.StatusUpdate
                            && confirmation.Value.FragmentId == remark.StatusUpdate.Id
                            && confirmation.Value.Type < ConfirmationType.Displayed))
                    {
                        needsConfirmationTypeUpdate = true;
                    }
                    else if (remark.IsResolveMessage && DatabaseFactory.CurrentDatabase().Remarks.Confirmations.Any(confirmation =>
                            confirmation.Value.RemarkId == remark.RemarkId
                            && confirmation.Value.FragmentType == RemarkFragmentType.Resolve
                            && confirmation.Value.Type < ConfirmationType.Displayed))
                    {
                        needsConfirmationTypeUpdate = true;
                    }
                    else if (DatabaseFactory.CurrentDatabase().Remarks.Confirmations.Any(confirmation =>
                            confirmation.Value.RemarkId == remark.RemarkId
                            && confirmation.Value.FragmentType == RemarkFragmentType.Remark
                            && confirmation.Value.Type < ConfirmationType.Displayed))
                    {
                        needsConfirmationTypeUpdate = true;
                    }
                }

                // The unread flag combines the remark, its status update and its resolve message.
                // GetUnreadRemarks selects by the same three, so every row here is marked unread.
                return new UnreadRemarkViewModel(remark.RemarkId,
                    reasons,
                    messages,
                    remark.StartTime.IsVisible,
                    remark.StartTime.UtcValue,
                    remark.EndTime.IsVisible,
                    remark.CurrentEndTime.UtcValue,
                    remark.CategoryRestrictions.Keys,
                    remark.IsStatusUpdate,
                    remark.IsResolveMessage,
                    remark.IsUnread || remark.IsStatusUpdateUnread || remark.IsResolveMessageUnread,
                    needsConfirmationTypeUpdate,
                    remark.IsActiveResolveMessage);
            });
            // ToList in OrderRemarks runs the Select once, so each view model and its confirmation
            // queries are created once per refresh, not on every enumeration.
            ViewModel.RemarksList = OrderRemarks(remarks);

            // The filtered list is rebuilt from the new RemarksList. Without this, the visible
            // list would still show the previous remarks.
            FilterRemarks();
        }

        private List<UnreadRemarkViewModel> OrderRemarks(IEnumerable<UnreadRemarkViewModel> remarks)
        {
            // Newest StartTime comes first. OrderByDescending is stable, so remarks with equal
            // start times keep their database order.
            return remarks.OrderByDescending(remark => remark.StartTime).ToList();
        }

        private void FilterRemarks()
        {
            UnsubscribeFilteredRemarkListEventHandlers();
            // _selectedFilters is null until the filter page has been opened once. In that state
            // this call gets null for its filters.
            ViewModel.FilteredRemarksList = RemarksManager.FilterRemarks(ViewModel.RemarksList, _selectedFilters, OrderRemarks);
        }

        private void InitializeToolbar()
        {
            ToolbarItems.Add(ToolbarItemManager.More(ShowSubMenu));
        }

        private async void ShowSubMenu()
        {
            string refresh = Properties.Resources.Action_Refresh;
            string filter = Properties.Resources.Filter;

            string answer = await DisplayActionSheet(
                Properties.Resources.SelectAction,
                Properties.Resources.Cancel,
                null,
                refresh,
                filter);

            // DisplayActionSheet returns null when the sheet is dismissed without a choice.
            if (answer == null)
            {
                return;
            }

            // The choice is matched by comparing the localized button text, so refresh and filter
            // must keep different captions.
            if (answer == refresh)
            {
                await RemarksManager.LoadRemarks();
            }
            else if (answer == filter)
            {
                await InitializeFilterPage();
                NavigationPage navigationPage = new NavigationPage(_filterPage);
                
                await Navigation.PushModalAsync(navigationPage);
            }
        }

        private async Task InitializeFilterPage()
        {
            // Categories and the default "All" selection are built only the first time. Later
            // openings reuse them, so categories of remarks that arrive afterwards do not appear.
            if (_filterPage == null)
            {
                _categoryLocalizations = await GetCurrentCategories();

                CategorizationLocalization allFilter = FilterManager.CreateSystemCategorizationFilter(Properties.Resources.All, GlobalVariables.RemarksFilterAllId);
                // Both are inserted at index 0, Uncategorized first, so the final order is All,
                // Uncategorized, then the sorted categories.
                _categoryLocalizations.Insert(0, FilterManager.CreateSystemCategorizationFilter(Properties.Resources.Uncategorized, GlobalVariables.RemarksFilterUncategorizedId));
                _categoryLocalizations.Insert(0, allFilter);

                _selectedFilters = new SelectedFilters
                {
                    CategorizationLocalization = allFilter
                };
            }
            else
            {
                // A new filter page is built on each opening. The handler is detached from the old
                // one so a stale page cannot raise FilterChanged on this page.
                _filterPage.FilterChanged -= FilterUpdatedHandler;
            }

            _filterPage = new RemarksFilter.RemarksFilter
            {
                CategorizationLocalizations = _categoryLocalizations,
                SelectedFilters = _selectedFilters.Copy()
            };

            _filterPage.FilterChanged += FilterUpdatedHandler;
        }

        private async Task<List<CategorizationLocalization>> GetCurrentCategories()
        {
            // This runs on a worker thread while reading ViewModel.RemarksList. The list is
            // replaced, not edited in place, by GetRemarks.
            return await Task.Run(() =>
            {
                Dictionary<string, CategorizationLocalization> currentCats = new Dictionary<string, CategorizationLocalization>();

                foreach (UnreadRemarkViewModel remark in ViewModel.RemarksList)
                {
                    foreach (string id in remark.CategoryRestrictions)
                    {
                        // Each category id is added once, even when many remarks share it. Ids
                        // with no remark in the unread list are never offered.
                        if (!currentCats.ContainsKey(id))
                        {
                            currentCats.Add(id, new CategorizationLocalization
                            {
                                Id = id,
                                Localizations = DatabaseFactory.CurrentDatabase().Categorizations.GetCategories()[id]
                                                          .Localizations.ToDictionary(localization => localization.Value.Culture, localization => localization.Value.Caption)
                            });
                        }
                    }
                }

                // Sorted by the displayed caption, so the order follows the current culture.
                return currentCats.Values.OrderBy(localization => localization.CurrentLocalization).ToList();
            });
        }
    }
}
