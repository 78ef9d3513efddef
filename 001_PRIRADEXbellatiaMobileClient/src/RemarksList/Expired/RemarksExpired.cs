/*
 * Shows the expired remarks from the current database as a list that can be filtered by category,
 * and marks remark confirmations as displayed when their rows scroll into view. OnAppearing
 * subscribes to RemarksManager.RemarksListChanged and builds the list through GetRemarks.
 * OnDisappearing drops that subscription and detaches the events of every item view model.
 * GetRemarks builds the item view models, orders them by end time and hands them to FilterRemarks,
 * which applies _selectedFilters. The toolbar menu either reloads remarks or opens a modal filter
 * page, whose FilterChanged event comes back through FilterUpdatedHandler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PRIRADEX.bellatia.MobileClient.Categories.Models;
using PRIRADEX.bellatia.MobileClient.Extensions.Markup;
using PRIRADEX.bellatia.MobileClient.Models;
using PRIRADEX.bellatia.MobileClient.PersistentStorage;
using PRIRADEX.bellatia.MobileClient.Remarks;
using PRIRADEX.bellatia.MobileClient.RemarksFilter;
using PRIRADEX.bellatia.MobileClient.RemarksFilter.Manager;
using PRIRADEX.bellatia.MobileClient.Toolbar;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PRIRADEX.bellatia.MobileClient.RemarksList.Expired
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RemarksExpired : ContentPage
    {
        /// <summary>
        /// Bindable, so XAML bindings that go through the page's ViewModel property are notified if
        /// the instance is replaced.
        /// </summary>
        public static readonly BindableProperty ViewModelProperty = BindableProperty.Create(
            propertyName: "ViewModel",
            returnType: typeof(RemarksListViewModel<ExpiredRemarkViewModel>),
            declaringType: typeof(RemarksExpired));

        public RemarksListViewModel<ExpiredRemarkViewModel> ViewModel
        {
            get => (RemarksListViewModel<ExpiredRemarkViewModel>) GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        /// <summary>
        /// Stays null until the filter page is first opened, and is passed to
        /// RemarksManager.FilterRemarks as it is.
        /// </summary>
        private SelectedFilters _selectedFilters;
        /// <summary>
        /// Rebuilt every time the filter menu entry is chosen; the field is kept so the handler can
        /// be detached from the previous instance.
        /// </summary>
        private RemarksFilter.RemarksFilter _filterPage;
        /// <summary>
        /// Built only on the first opening of the filter page, from the remarks loaded at that
        /// moment, and reused on later openings.
        /// </summary>
        private List<CategorizationLocalization> _categoryLocalizations;

        public RemarksExpired()
        {
            InitializeComponent();
            InitializeToolbar();

            // The page is its own binding context, so XAML reaches the list data through the
            // ViewModel property.
            BindingContext = this;
            ViewModel = new RemarksListViewModel<ExpiredRemarkViewModel>();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Removed again in OnDisappearing, so list changes rebuild this page only while it is
            // shown.
            RemarksManager.RemarksListChanged += RemarksManagerOnRemarksListChanged;

            GetRemarks();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            RemarksManager.RemarksListChanged -= RemarksManagerOnRemarksListChanged;

            // Both lists are walked because FilterRemarks replaces the filtered list with its own
            // collection.
            UnsubscribeRemarkListEventHandlers();
            UnsubscribeFilteredRemarkListEventHandlers();
        }

        private void UnsubscribeRemarkListEventHandlers()
        {
            foreach (var viewModel in ViewModel.RemarksList)
                viewModel.UnsubscribeEvents();
        }

        private void UnsubscribeFilteredRemarkListEventHandlers()
        {
            foreach (var viewModel in ViewModel.FilteredRemarksList)
                viewModel.UnsubscribeEvents();
        }

        private void RemarksManagerOnRemarksListChanged(object sender, EventArgs e)
        {
            GetRemarks();
        }

        private void FilterUpdatedHandler(SelectedFilters selectedFilters)
        {
            // Uses SelectedFilters' own Equals if that type overrides it; otherwise only the very
            // same instance counts as unchanged and skips refiltering.
            if (Equals(selectedFilters, _selectedFilters))
                return;
            
            ViewModel.IsFiltered = selectedFilters.IsFilterActive;
            _selectedFilters = selectedFilters;
            FilterRemarks();
        }

        /// <summary>
        /// Only the pull-to-refresh spinner is stopped here; the list itself is rebuilt only when
        /// RemarksListChanged fires.
        /// </summary>
        private async void LsvRemarksExpired_Refreshing(object sender, EventArgs args)
        {
            await RemarksManager.LoadRemarks();
            (sender as ListView)?.EndRefresh();
        }

        private async void ListView_OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (e.Item == null)
                return;

            // Clearing the selection removes the highlight and lets the same row be tapped again.
            var listView = sender as ListView;
            if (listView != null)
                listView.SelectedItem = null;

            var viewModel = (ExpiredRemarkViewModel)e.Item;
            // bool.ToString yields "False", so the details route gets remarkId and
            // loadRemarkFromHistory=False as text.
            KeyValuePair<string, string>[] queryParams =
            {
                new KeyValuePair<string, string>("remarkId", viewModel.RemarkId.ToString()),
                new KeyValuePair<string, string>("loadRemarkFromHistory", false.ToString())
            };
            await Xamarin.Forms.Shell.Current.GoToAsync(Shell.Routes.RemarkDetailsRoute.GetRelativeRoute(queryParams));
        }

        private void ListView_OnItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            // Only rows flagged for a confirmation update are handled. The flag is cleared before
            // the lookup, so scrolling the row back into view does not search again.
            if (!(e.Item is ExpiredRemarkViewModel viewModelItem) ||
                !viewModelItem.NeedsConfirmationTypeUpdate)
                return;

            viewModelItem.NeedsConfirmationTypeUpdate = false;

            PersistentStorage.Models.RemarkConfirmation remarkConfirmation;
            // The fragment on show decides which confirmation is updated: the current status
            // update, whose FragmentId must equal the stored remark's StatusUpdate.Id, or the
            // resolve message, or else the remark fragment itself. Only confirmations whose Type
            // is still below Displayed qualify. When none match, FirstOrDefault returns a default
            // pair whose Value is null.
            if (viewModelItem.IsStatusUpdate)
                remarkConfirmation = DatabaseFactory.CurrentDatabase()
                    .Remarks.Confirmations
                    .FirstOrDefault(confirmation =>
                        confirmation.Value.RemarkId == viewModelItem.RemarkId &&
                        confirmation.Value.FragmentType == Services.Models.RemarkFragmentType.StatusUpdate &&
                        DatabaseFactory.CurrentDatabase().Remarks.Items.TryGetValue(viewModelItem.RemarkId,
                            out var remark) &&
                        confirmation.Value.FragmentId == remark.StatusUpdate.Id &&
                        (int) confirmation.Value.Type < (int) Models.Remark.Enums.ConfirmationType.Displayed
                    ).Value;
            else if (viewModelItem.IsResolveMessage)
                remarkConfirmation = DatabaseFactory.CurrentDatabase()
                    .Remarks.Confirmations
                    .FirstOrDefault(confirmation =>
                        confirmation.Value.RemarkId == viewModelItem.RemarkId &&
                        confirmation.Value.FragmentType == Services.Models.RemarkFragmentType.Resolve &&
                        (int) confirmation.Value.Type < (int) Models.Remark.Enums.ConfirmationType.Displayed).Value;
            else
                remarkConfirmation = DatabaseFactory.CurrentDatabase()
                    .Remarks.Confirmations
                    .FirstOrDefault(confirmation =>
                        confirmation.Value.RemarkId == viewModelItem.RemarkId &&
                        (int) confirmation.Value.FragmentType == (int) Services.Models.RemarkFragmentType.Remark &&
                        (int) confirmation.Value.Type < (int) Models.Remark.Enums.ConfirmationType.Displayed).Value;

            // The matched confirmation object is changed in place: it is set to Displayed, its
            // state to Pending, and it gets a UTC timestamp.
            if (remarkConfirmation != null)
            {
                remarkConfirmation.Type = Models.Remark.Enums.ConfirmationType.Displayed;
                remarkConfirmation.State = Models.Remark.Enums.ConfirmationState.Pending;
                remarkConfirmation.DisplayedTimestamp = DateTime.UtcNow;
            }
        }

        private void GetRemarks()
        {
            // The old items' events are detached before RemarksList is replaced.
            UnsubscribeRemarkListEventHandlers();

            // Reasons and messages are each keyed by culture; ToDictionary throws
            // ArgumentException if two localizations share a Culture. The flag built below is true
            // only when the remark requires Displayed confirmation and an unconfirmed entry
            // exists. Because && binds tighter than ||, that entry can be for the status update
            // (if IsStatusUpdate), for the resolve message (if IsResolveMessage), or for the
            // remark fragment in any case.
            var remarkViewModels = DatabaseFactory.CurrentDatabase().Remarks.GetExpiredRemarks()
                .Select(remark => new
                {
                    Remark = remark,
                    Localizations = remark.Localizations.ToDictionary(localization => localization.Value.Culture,
                        localization => localization.Value.Reason),
                    Messages = remark.Localizations.ToDictionary(localization => localization.Value.Culture,
                        localization => localization.Value.Message),
                })
                .Select(x => new ExpiredRemarkViewModel(
                    x.Remark.RemarkId,
                    x.Localizations,
                    x.Messages,
                    x.Remark.StartTime.IsVisible,
                    x.Remark.StartTime.UtcValue,
                    x.Remark.EndTime.IsVisible,
                    x.Remark.CurrentEndTime.UtcValue,
                    x.Remark.CategoryRestrictions.Keys,
                    x.Remark.IsStatusUpdate,
                    x.Remark.IsResolveMessage,
                    x.Remark.IsUnread || x.Remark.IsStatusUpdateUnread || x.Remark.IsResolveMessageUnread,
                    x.Remark.RequiredConfirmation.HasFlag(Models.Remark.Enums.ConfirmationType
                        .Displayed) && (
                        x.Remark.IsStatusUpdate && DatabaseFactory.CurrentDatabase().Remarks.Confirmations.Any(
                            confirmation =>
                                confirmation.Value.RemarkId == x.Remark.RemarkId && confirmation.Value.FragmentType ==
                                Services.Models.RemarkFragmentType.StatusUpdate &&
                                confirmation.Value.FragmentId == x.Remark.StatusUpdate.Id &&
                                (int) confirmation.Value.Type < (int) Models.Remark.Enums.ConfirmationType.Displayed)
                        ||
                        x.Remark.IsResolveMessage && DatabaseFactory.CurrentDatabase().Remarks.Confirmations.Any(
                            confirmation =>
                                confirmation.Value.RemarkId == x.Remark.RemarkId && confirmation.Value.FragmentType ==
                                Services.Models.RemarkFragmentType.Resolve &&
                                (int) confirmation.Value.Type < (int) Models.Remark.Enums.ConfirmationType.Displayed)
                        ||
                        DatabaseFactory.CurrentDatabase().Remarks.Confirmations.Any(
                            confirmation =>
                                confirmation.Value.RemarkId == x.Remark.RemarkId && (int) confirmation.Value.FragmentType ==
                                (int) Services.Models.RemarkFragmentType.Remark &&
                                (int) confirmation.Value.Type <
                                (int) Models.Remark.Enums.ConfirmationType.Displayed)),
                    x.Remark.IsActiveResolveMessage));

            // Earliest end time comes first; for example, end times of 10:00 and 09:00 are listed
            // as 09:00, then 10:00.
            ViewModel.RemarksList = OrderRemarks(remarkViewModels);

            FilterRemarks();
        }

        /// <summary>
        /// Also passed to RemarksManager.FilterRemarks as a delegate, so the filtered list can use
        /// the same end-time order.
        /// </summary>
        private List<ExpiredRemarkViewModel> OrderRemarks(IEnumerable<ExpiredRemarkViewModel> remarks)
        {
            var orderedRemarks = remarks.OrderBy(remark => remark.EndTime).ToList();
            return orderedRemarks;
        }

        private void FilterRemarks()
        {
            UnsubscribeFilteredRemarkListEventHandlers();
            // The filtered items' events are detached before that list is replaced.
            ViewModel.FilteredRemarksList = RemarksManager.FilterRemarks(ViewModel.RemarksList, _selectedFilters, OrderRemarks);
        }

        private void InitializeToolbar()
        {
            ToolbarItems.Add(ToolbarItemManager.More(ShowSubMenu));
        }

        private async void ShowSubMenu()
        {
            string buttonRefresh = Properties.Resources.Action_Refresh;
            string buttonFilter = Properties.Resources.Filter;

            string buttonNavigation = await DisplayActionSheet(
                Properties.Resources.SelectAction,
                Properties.Resources.Cancel,
                null,
                buttonRefresh,
                buttonFilter);

            // Null means the sheet was dismissed. Pressing Cancel returns its caption, which
            // matches neither option and also ends up doing nothing.
            if (buttonNavigation == null)
                return;

            if (buttonNavigation == buttonRefresh)
                await RemarksManager.LoadRemarks();
            else if (buttonNavigation == buttonFilter)
            {
                // Each time, the filter page gets a copy of the selection, so edits there reach
                // _selectedFilters only through FilterChanged.
                await InitializeFilterPage();
                var modalNavigationPage = new NavigationPage(_filterPage);
                await Navigation.PushModalAsync(modalNavigationPage);
            }
        }

        private async Task InitializeFilterPage()
        {
            // On the first call, "Uncategorized" and then "All" are inserted at index 0, which
            // gives the order All, Uncategorized, sorted categories, with All selected. On later
            // calls, the handler is only detached from the old page before a new page is built.
            if (_filterPage == null)
            {
                _categoryLocalizations = await GetCurrentCategories();

                var systemCategorizationFilterLocalization =
                    FilterManager.CreateSystemCategorizationFilter(Properties.Resources.All,
                        GlobalVariables.RemarksFilterAllId);
                _categoryLocalizations.Insert(0,
                    FilterManager.CreateSystemCategorizationFilter(Properties.Resources.Uncategorized,
                        GlobalVariables.RemarksFilterUncategorizedId));
                _categoryLocalizations.Insert(0, systemCategorizationFilterLocalization);

                _selectedFilters = new SelectedFilters
                {
                    CategorizationLocalization = systemCategorizationFilterLocalization
                };
            }
            else
                _filterPage.FilterChanged -= FilterUpdatedHandler;

            _filterPage = new RemarksFilter.RemarksFilter
            {
                CategorizationLocalizations = _categoryLocalizations,
                SelectedFilters = _selectedFilters.Copy()
            };
            _filterPage.FilterChanged += FilterUpdatedHandler;
        }

        private async Task<List<CategorizationLocalization>> GetCurrentCategories()
        {
            // Runs on a worker thread. The dictionary keeps each category id once, however many
            // remarks name it. The captions are looked up by id in the categorizations store and
            // keyed by culture.
            return await Task.Run(() =>
            {
                var categorizationLocalizations = new Dictionary<string, CategorizationLocalization>();

                foreach (var remarkViewModel in ViewModel.RemarksList)
                {
                    foreach (var categoryRestrictionId in remarkViewModel.CategoryRestrictions)
                    {
                        if (!categorizationLocalizations.ContainsKey(categoryRestrictionId))
                            categorizationLocalizations.Add(categoryRestrictionId, new CategorizationLocalization
                            {
                                Id = categoryRestrictionId,
                                Localizations = DatabaseFactory.CurrentDatabase().Categorizations.GetCategories()[
                                        categoryRestrictionId].Localizations
                                    .ToDictionary(
                                        localization => localization.Value.Culture,
                                        localization => localization.Value.Caption)
                            });
                    }
                }

                // Sorted by each category's CurrentLocalization value.
                return categorizationLocalizations.Values.OrderBy(localization => localization.CurrentLocalization)
                    .ToList();
            });
        }
    }
}
