/*
 * Shows the locally stored remark history as a list, which can be filtered by category. GetRemarks
 * turns every database history entry into a RemarkHistoryViewModel, sorts the list by view time
 * with the newest first, and then applies the current SelectedFilters through RemarksManager. The
 * page listens for RemarkHistoryManager change events only while it is visible. On hiding, it also
 * unsubscribes every remark view model. The toolbar's "more" item opens an action sheet for
 * refresh or filter. The filter page is rebuilt on each opening from a category list that is built
 * once, and its FilterChanged callback feeds new selections back into FilterRemarks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PRIRADEX.bellatia.MobileClient.AppStatusBar;
using PRIRADEX.bellatia.MobileClient.Categories.Models;
using PRIRADEX.bellatia.MobileClient.Helpers;
using PRIRADEX.bellatia.MobileClient.PersistentStorage;
using PRIRADEX.bellatia.MobileClient.PersistentStorage.Models;
using PRIRADEX.bellatia.MobileClient.Remarks;
using PRIRADEX.bellatia.MobileClient.RemarksFilter;
using PRIRADEX.bellatia.MobileClient.RemarksFilter.Manager;
using PRIRADEX.bellatia.MobileClient.Shell;
using PRIRADEX.bellatia.MobileClient.Toolbar;
using Xamarin.Forms;
using CategorizationLocalization = PRIRADEX.bellatia.MobileClient.Categories.Models.CategorizationLocalization;
using Xamarin.Forms.Xaml;

namespace PRIRADEX.bellatia.MobileClient.RemarksList.History
{
    public partial class RemarksHistory : ContentPage
    {
        /// <summary>
        /// Two-way bindable property with a null default; the constructor replaces the null with an
        /// empty list view model.
        /// </summary>
        public static readonly BindableProperty ViewModelProperty =
            BindableProperty.Create(nameof(ViewModel), typeof(RemarksListViewModel<RemarkHistoryViewModel>), typeof(RemarksHistory), null, BindingMode.TwoWay);

        /// <summary>
        /// Stays null until the filter page is first opened, so FilterRemarks passes null filters
        /// to RemarksManager before then.
        /// </summary>
        private SelectedFilters _selectedFilters;
        private RemarksFilter.RemarksFilter _filterPage;
        /// <summary>
        /// Built once on the first filter opening and reused afterwards, so categories that enter
        /// the history later are not added.
        /// </summary>
        private List<CategorizationLocalization> _categoryLocalizations;

        public RemarksListViewModel<RemarkHistoryViewModel> ViewModel
        {
            get => (RemarksListViewModel<RemarkHistoryViewModel>) GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        public RemarksHistory()
        {
            InitializeComponent();
            InitializeToolbar();

            // The page is its own binding context, so the XAML reaches the lists through the
            // ViewModel property.
            BindingContext = this;

            ViewModel = new RemarksListViewModel<RemarkHistoryViewModel>();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Paired with the removal in OnDisappearing, so a hidden page does not rebuild its
            // list. Because GetRemarks runs on every appearance, changes made while the page was
            // away are still picked up.
            RemarkHistoryManager.RemarksHistoryListChanged += RemarkHistoryManagerOnRemarksHistoryListChanged;

            GetRemarks();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            RemarkHistoryManager.RemarksHistoryListChanged -= RemarkHistoryManagerOnRemarksHistoryListChanged;
            // Both lists are walked because the filtered list is built separately and may hold
            // view models that are not in RemarksList.
            UnsubscribeRemarkListEventHandlers();
            UnsubscribeFilteredRemarkListEventHandlers();
        }

        private void UnsubscribeRemarkListEventHandlers()
        {
            foreach (var remark in ViewModel.RemarksList)
            {
                remark.UnsubscribeEvents();
            }
        }

        private void UnsubscribeFilteredRemarkListEventHandlers()
        {
            foreach (var remark in ViewModel.FilteredRemarksList)
            {
                remark.UnsubscribeEvents();
            }
        }

        private void RemarkHistoryManagerOnRemarksHistoryListChanged(object sender, EventArgs e)
        {
            GetRemarks();
        }

        private void FilterUpdatedHandler(SelectedFilters selectedFilters)
        {
            // Skips the work when the incoming filters equal the current ones under
            // SelectedFilters' Equals, so confirming an unchanged selection does not refilter.
            if (Equals(selectedFilters, _selectedFilters)) return;

            ViewModel.IsFiltered = selectedFilters.IsFilterActive;
            _selectedFilters = selectedFilters;
            FilterRemarks();
        }

        private async void ListView_OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (e.Item == null) return;

            if (sender is ListView listView)
            {
                // Clears the selection so the tapped row does not stay highlighted after returning
                // from the details page.
                listView.SelectedItem = null;
            }

            var vm = (RemarkHistoryViewModel)e.Item;
            // The route carries HistoryId rather than RemarkId, and the flag is sent as the string
            // "True", so the details page loads this exact history entry.
            await Xamarin.Forms.Shell.Current.GoToAsync(Routes.RemarkDetailsRoute.GetRelativeRoute(new KeyValuePair<string, string>("remarkId", vm.HistoryId.ToString()),
                                                                                                   new KeyValuePair<string, string>("loadRemarkFromHistory", true.ToString())));
        }

        private void GetRemarks()
        {
            // Old view models are unsubscribed before the list is replaced, so discarded items
            // keep no event handlers.
            UnsubscribeRemarkListEventHandlers();

            var remarks = DatabaseFactory.CurrentDatabase().Remarks.History.Select(remark =>
            {
                // Each dictionary is keyed by culture. Add throws if an entry has two
                // localizations with the same culture.
                var localizedReason = new Dictionary<string, string>();
                var localizedMessage = new Dictionary<string, string>();
                var localizedStatusUpdateMessages = new Dictionary<string, string>();
                var localizedResolveMessageMessages = new Dictionary<string, string>();

                foreach (var localization in remark.Value.Localizations)
                {
                    localizedReason.Add(localization.Value.Culture, localization.Value.Reason);
                    localizedMessage.Add(localization.Value.Culture, localization.Value.Message);
                }

                // Status updates and resolve messages are optional. When one is missing, its
                // dictionary stays empty and its ViewedAt is passed as null.
                if (remark.Value.StatusUpdate != null)
                {
                    foreach (var statusUpdateLocalization in remark.Value.StatusUpdate.Localizations)
                    {
                        localizedStatusUpdateMessages.Add(statusUpdateLocalization.Value.Culture, statusUpdateLocalization.Value.Message);
                    }
                }

                if (remark.Value.ResolveMessage != null)
                {
                    foreach (var resolveMessageLocalization in remark.Value.ResolveMessage.Localizations)
                    {
                        localizedResolveMessageMessages.Add(resolveMessageLocalization.Value.Culture, resolveMessageLocalization.Value.Message);
                    }
                }

                // The two computed flags are true only when ShowStatusFirst is set, the status
                // update or resolve message has been viewed, and Helper reports its view time as
                // differing from the remark's own ViewedAt.
                return new RemarkHistoryViewModel(remark.Value.HistoryId,
                                                  remark.Value.RemarkId,
                                                  localizedReason,
                                                  localizedMessage,
                                                  localizedStatusUpdateMessages,
                                                  localizedResolveMessageMessages,
                                                  remark.Value.StartTime.IsVisible,
                                                  remark.Value.StartTime.UtcValue,
                                                  remark.Value.EndTime.IsVisible,
                                                  remark.Value.CurrentEndTime.UtcValue,
                                                  remark.Value.ViewedAt,
                                                  remark.Value.StatusUpdate?.ViewedAt,
                                                  remark.Value.ResolveMessage?.ViewedAt,
                                                  remark.Value.Categories.Keys,
                                                  remark.Value.ShowStatusFirst && remark.Value.StatusUpdate?.ViewedAt != null &&
                                                  Helper.AreNullableDateTimeNotEqual(remark.Value.ViewedAt, remark.Value.StatusUpdate?.ViewedAt),
                                                  remark.Value.ShowStatusFirst && remark.Value.ResolveMessage?.ViewedAt != null &&
                                                  Helper.AreNullableDateTimeNotEqual(remark.Value.ViewedAt, remark.Value.ResolveMessage?.ViewedAt),
                                                  false,
                                                  remark.Value.IsActiveResolveMessage);
            });

            // Select is lazy, so the database entries are only mapped when OrderRemarks calls
            // ToList. Filtering then works on the materialized list.
            ViewModel.RemarksList = OrderRemarks(remarks);
            FilterRemarks();
        }

        private List<RemarkHistoryViewModel> OrderRemarks(IEnumerable<RemarkHistoryViewModel> remarks)
        {
            // ViewedAt values that are null count as smallest, so unviewed remarks come last. For
            // example, times 10:00, null and 12:00 sort to 12:00, 10:00, null.
            return remarks.OrderByDescending(remark => remark.ViewedAt).ToList();
        }

        private void FilterRemarks()
        {
            UnsubscribeFilteredRemarkListEventHandlers();
            // OrderRemarks is passed in so the filtered result uses the same newest-viewed-first
            // order as the full list.
            ViewModel.FilteredRemarksList = RemarksManager.FilterRemarks(ViewModel.RemarksList, _selectedFilters, OrderRemarks);
        }

        private void InitializeToolbar()
        {
            ToolbarItems.Add(ToolbarItemManager.More(ShowSubMenu));
        }

        private async void ShowSubMenu()
        {
            var refreshButton  = Properties.Resources.Action_Refresh;
            var filterButton   = Properties.Resources.Filter;

            // Cancel, or any result other than the two buttons, matches neither branch and does
            // nothing.
            var action = await DisplayActionSheet(Properties.Resources.SelectAction, Properties.Resources.Cancel, null, refreshButton, filterButton);
            if (action == null) return;

            if (action == refreshButton)
            {
                // Refresh does not rebuild this list directly. It only reloads through
                // RemarksManager.
                await RemarksManager.LoadRemarks();
            }
            else if (action == filterButton)
            {
                await InitializeFilterPage();
                var page = new NavigationPage(_filterPage);
                await Navigation.PushModalAsync(page);
            }
        }

        private async Task InitializeFilterPage()
        {
            // On first use, the categories are collected and two system entries are inserted at
            // index 0. Uncategorized goes in first and All goes in on top of it, so the order is
            // All, Uncategorized, then the sorted categories. The initial selection is All.
            if (_filterPage == null)
            {
                _categoryLocalizations = await GetCurrentCategories();

                var allDefinition = FilterManager.CreateSystemCategorizationFilter(Properties.Resources.All, GlobalVariables.RemarksFilterAllId);
                _categoryLocalizations.Insert(0, FilterManager.CreateSystemCategorizationFilter(Properties.Resources.Uncategorized, GlobalVariables.RemarksFilterUncategorizedId));
                _categoryLocalizations.Insert(0, allDefinition);

                _selectedFilters = new SelectedFilters
                {
                    CategorizationLocalization = allDefinition
                };
            }
            else
            {
                // Detaches the previous filter page before it is replaced, so only the newest
                // instance can update this page.
                _filterPage.FilterChanged -= FilterUpdatedHandler;
            }

            _filterPage = new RemarksFilter.RemarksFilter
            {
                CategorizationLocalizations = _categoryLocalizations,
                SelectedFilters             = _selectedFilters.Copy()
            };
            _filterPage.FilterChanged += FilterUpdatedHandler;
        }

        private async Task<List<CategorizationLocalization>> GetCurrentCategories()
        {
            // Builds the category list on a worker thread from the remarks currently shown.
            return await Task.Run(() =>
            {
                var categoryDictionary = new Dictionary<string, CategorizationLocalization>();
                foreach (var remark in ViewModel.RemarksList)
                {
                    foreach (var categoryRestriction in remark.CategoryRestrictions)
                    {
                        // Only the first remark that carries a category id creates its entry. Its
                        // localized captions are read again from the database history entry
                        // matching the remark's HistoryId, and ids missing there are skipped.
                        if (!categoryDictionary.ContainsKey(categoryRestriction) && DatabaseFactory.CurrentDatabase().Remarks.History.TryGetValue(remark.HistoryId, out var historyRemark) &&
                            historyRemark.Categories.TryGetValue(categoryRestriction, out var category))
                        {
                            categoryDictionary.Add(categoryRestriction, new CategorizationLocalization
                            {
                                Id = categoryRestriction,
                                Localizations = category.Localizations.ToDictionary(localization => localization.Value.Culture, localization => localization.Value.Caption)
                            });
                        }
                    }
                }

                // Sorted by the caption in the current localization, so the order depends on the
                // active culture.
                return categoryDictionary.Values.OrderBy(localization => localization.CurrentLocalization).ToList();
            });
        }
    }
}
