/*
 * Shows the page of upcoming remarks. It reads those remarks from the current database, turns each
 * into an UpcomingRemarkViewModel, orders them by start time and narrows them through the selected
 * filters into the lists the page binds to. While the page is visible it listens to
 * RemarksManager.RemarksListChanged and rebuilds both lists on each change, releasing item events
 * before a list is replaced. Tapping an item opens its details route, and an item scrolling into
 * view marks its pending Displayed confirmation. The toolbar menu either reloads remarks or opens
 * a modal filter page, whose FilterChanged event feeds back into filtering.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PRIRADEX.bellatia.MobileClient.Categories.Models;
using PRIRADEX.bellatia.MobileClient.Models.Remark.Enums;
using PRIRADEX.bellatia.MobileClient.PersistentStorage;
using PRIRADEX.bellatia.MobileClient.PersistentStorage.Models;
using PRIRADEX.bellatia.MobileClient.Remarks;
using PRIRADEX.bellatia.MobileClient.RemarksFilter;
using PRIRADEX.bellatia.MobileClient.RemarksFilter.Manager;
using PRIRADEX.bellatia.MobileClient.Shell;
using PRIRADEX.bellatia.MobileClient.Toolbar;
using Xamarin.Forms;
using CategorizationLocalization = PRIRADEX.bellatia.MobileClient.Categories.Models.CategorizationLocalization;
using RemarkFragmentType = PRIRADEX.bellatia.MobileClient.Services.Models.RemarkFragmentType;

namespace PRIRADEX.bellatia.MobileClient.RemarksList.Upcoming
{
	public partial class RemarksUpcoming : ContentPage
	{
		/// <summary>
		/// Stays null until the filter page is first built, and FilterRemarks passes it on as it is
		/// until then.
		/// </summary>
		private SelectedFilters _selectedFilters;
		private RemarksFilter.RemarksFilter _filterPage;
		/// <summary>
		/// Holds the categories found on the current remarks, with "All" and "Uncategorized"
		/// entries inserted at the front. It is built only once, together with the first filter
		/// page.
		/// </summary>
		private List<CategorizationLocalization> _categoryLocalizations;

		/// <summary>
		/// Bindable in two-way mode, so bindings against this page see each replacement of
		/// ViewModel.
		/// </summary>
		public static readonly BindableProperty ViewModelProperty =
			BindableProperty.Create(nameof(ViewModel), typeof(RemarksListViewModel<UpcomingRemarkViewModel>), typeof(RemarksUpcoming), null, BindingMode.TwoWay);

		public RemarksListViewModel<UpcomingRemarkViewModel> ViewModel
		{
			get => (RemarksListViewModel<UpcomingRemarkViewModel>) GetValue(ViewModelProperty);
			set => SetValue(ViewModelProperty, value);
		}

		public RemarksUpcoming()
		{
			InitializeComponent();
			InitializeToolbar();

			// The page is its own binding context, so XAML paths reach the lists through
			// ViewModel.
			BindingContext = this;
			ViewModel = new RemarksListViewModel<UpcomingRemarkViewModel>();
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();

			// This subscription is paired with the removal in OnDisappearing, so a hidden page
			// does not rebuild its lists.
			RemarksManager.RemarksListChanged += RemarksManagerOnRemarksListChanged;
			GetRemarks();
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();

			RemarksManager.RemarksListChanged -= RemarksManagerOnRemarksListChanged;

			// Items are told to drop their event subscriptions when the page leaves.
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

		private void RemarksManagerOnRemarksListChanged(object sender, EventArgs e)
		{
			GetRemarks();
		}

		private void FilterUpdatedHandler(SelectedFilters selectedFilters)
		{
			// Uses SelectedFilters equality, so a selection equal to the current one skips
			// re-filtering.
			if (Equals(selectedFilters, _selectedFilters)) {
				return;
			}

			ViewModel.IsFiltered = selectedFilters.IsFilterActive;
			_selectedFilters = selectedFilters;

			FilterRemarks();
		}

		private async void LsvRemarksUpcoming_Refreshing(object sender, EventArgs args)
		{
			// The refresh indicator keeps spinning until the load completes.
			await RemarksManager.LoadRemarks();
			(sender as ListView)?.EndRefresh();
		}

		private async void ListView_OnItemTapped(object sender, ItemTappedEventArgs e)
		{
			if (e.Item == null) {
				return;
			}

			// Clearing the selection lets the same row be tapped again.
			if (sender is ListView lv) {
				lv.SelectedItem = null;
			}

			var remarkViewModel = (UpcomingRemarkViewModel) e.Item;

			// Passes the remark id and loadRemarkFromHistory as "False", the text of
			// false.ToString().
			await Xamarin.Forms.Shell.Current.GoToAsync(Routes.RemarkDetailsRoute.GetRelativeRoute(new KeyValuePair<string, string>("remarkId", remarkViewModel.RemarkId.ToString()),
				new KeyValuePair<string, string>("loadRemarkFromHistory", false.ToString())));
		}

		private void ListView_OnItemAppearing(object sender, ItemVisibilityEventArgs e)
		{
			var item = e.Item;

			if (item is UpcomingRemarkViewModel viewModelItem && viewModelItem.NeedsConfirmationTypeUpdate) {
				// The flag is reset first, so an item that appears again does not repeat the
				// lookup.
				viewModelItem.NeedsConfirmationTypeUpdate = false;

				RemarkConfirmation confirmation;

				// Picks the confirmation by case. A status update needs fragment type StatusUpdate
				// and the id of the remark's current status update. A resolve message needs type
				// Resolve. Any other remark uses the default fragment type. Only confirmations
				// whose Type is at or below Displayed count.
				if (viewModelItem.IsStatusUpdate) {
					confirmation =
						DatabaseFactory.CurrentDatabase().Remarks.Confirmations.FirstOrDefault(x =>
							x.Value.RemarkId == viewModelItem.RemarkId && x.Value.FragmentType == RemarkFragmentType.StatusUpdate &&
							DatabaseFactory.CurrentDatabase().Remarks.Items.TryGetValue(viewModelItem.RemarkId, out var remark) &&
							x.Value.FragmentId == remark.StatusUpdate.Id && x.Value.Type <= ConfirmationType.Displayed).Value;
				} else if (viewModelItem.IsResolveMessage) {
					confirmation =
						DatabaseFactory.CurrentDatabase().Remarks.Confirmations.FirstOrDefault(x =>
							x.Value.RemarkId == viewModelItem.RemarkId && x.Value.FragmentType == RemarkFragmentType.Resolve &&
							x.Value.Type <= ConfirmationType.Displayed).Value;
				} else {
					confirmation =
						DatabaseFactory.CurrentDatabase().Remarks.Confirmations.FirstOrDefault(x =>
							x.Value.RemarkId == viewModelItem.RemarkId && x.Value.FragmentType == default(RemarkFragmentType) &&
							x.Value.Type <= ConfirmationType.Displayed).Value;
				}

				if (confirmation != null) {
					// Changes the stored confirmation in place to Displayed and Pending, stamped
					// with the UTC time.
					confirmation.Type = ConfirmationType.Displayed;
					confirmation.State = ConfirmationState.Pending;
					confirmation.DisplayedTimestamp = DateTime.UtcNow;
				}
			}
		}

		private void GetRemarks()
		{
			// The old items release their events before RemarksList is replaced.
			UnsubscribeRemarkListEventHandlers();

			var upcomingRemarks = DatabaseFactory.CurrentDatabase().Remarks.GetUpcomingRemarks().Select(remark => {
				// This is true only if the remark requires Displayed and one of three checks finds
				// a confirmation at or below Displayed. The status-update check and the resolve
				// check apply only to their kinds of remark. The default-fragment check applies to
				// every remark, unlike the else branch in ListView_OnItemAppearing.
				var needsConfirmationTypeUpdate = remark.RequiredConfirmation.HasFlag(ConfirmationType.Displayed) &&
					(remark.IsStatusUpdate && DatabaseFactory.CurrentDatabase().Remarks.Confirmations.Any(confirmation =>
						 confirmation.Value.RemarkId == remark.RemarkId && confirmation.Value.FragmentType == RemarkFragmentType.StatusUpdate &&
						 confirmation.Value.FragmentId == remark.StatusUpdate.Id && confirmation.Value.Type <= ConfirmationType.Displayed) ||
					 remark.IsResolveMessage && DatabaseFactory.CurrentDatabase().Remarks.Confirmations.Any(confirmation =>
						 confirmation.Value.RemarkId == remark.RemarkId && confirmation.Value.FragmentType == RemarkFragmentType.Resolve &&
						 confirmation.Value.Type <= ConfirmationType.Displayed) ||
					 DatabaseFactory.CurrentDatabase().Remarks.Confirmations.Any(confirmation =>
						 confirmation.Value.RemarkId == remark.RemarkId && confirmation.Value.FragmentType == default(RemarkFragmentType) &&
						 confirmation.Value.Type <= ConfirmationType.Displayed));

				// Reasons and messages are keyed by culture, so two localizations with the same
				// culture make ToDictionary throw. The item counts as unread if any of its three
				// unread flags is set.
				return new UpcomingRemarkViewModel(remark.RemarkId,
					new Dictionary<string, string>(remark.Localizations.ToDictionary(x => x.Value.Culture, x => x.Value.Reason)),
					new Dictionary<string, string>(remark.Localizations.ToDictionary(x => x.Value.Culture, x => x.Value.Message)), remark.StartTime.IsVisible,
					remark.StartTime.UtcValue, remark.EndTime.IsVisible, remark.CurrentEndTime.UtcValue, remark.CategoryRestrictions.Keys,
					remark.IsStatusUpdate, remark.IsResolveMessage, remark.IsUnread || remark.IsStatusUpdateUnread || remark.IsResolveMessageUnread,
					needsConfirmationTypeUpdate, remark.IsActiveResolveMessage);
			});
			
			// Select is lazy, so the database queries run here, when OrderRemarks calls ToList.
			ViewModel.RemarksList = OrderRemarks(upcomingRemarks);
			FilterRemarks();
		}

		private List<UpcomingRemarkViewModel> OrderRemarks(IEnumerable<UpcomingRemarkViewModel> remarks)
		{
			// OrderBy is stable, so remarks with equal start times keep their database order.
			return remarks.OrderBy(remark => remark.StartTime).ToList();
		}

		private void FilterRemarks()
		{
			UnsubscribeFilteredRemarkListEventHandlers();
			// Passing OrderRemarks keeps the filtered list in the same start-time order.
			ViewModel.FilteredRemarksList = RemarksManager.FilterRemarks<UpcomingRemarkViewModel>(ViewModel.RemarksList, _selectedFilters, OrderRemarks);
		}

		private void InitializeToolbar()
		{
			ToolbarItems.Add(ToolbarItemManager.More(ShowSubMenu));
		}

		private async void ShowSubMenu()
		{
			string refresh = Properties.Resources.Action_Refresh;
			string filter = Properties.Resources.Filter;
			// The answer is compared with the localized option texts. A null answer returns early,
			// and the cancel text matches neither option, so it does nothing.
			string answer = await DisplayActionSheet(Properties.Resources.SelectAction, Properties.Resources.Cancel, null, refresh, filter);

			if (answer == null) {
				return;
			}

			if (answer == refresh) {
				await RemarksManager.LoadRemarks();
			} else if (answer == filter) {
				// A new filter page is built on each visit, seeded with the current selection.
				await InitializeFilterPage();

				var navPage = new NavigationPage(_filterPage);
				await Navigation.PushModalAsync(navPage, true);
			}
		}

		private async Task InitializeFilterPage()
		{
			// The first call collects the categories and sets the default selection to "All".
			if (_filterPage == null) {
				_categoryLocalizations = await GetCurrentCategories();

				var all = FilterManager.CreateSystemCategorizationFilter(Properties.Resources.All, GlobalVariables.RemarksFilterAllId);
				_categoryLocalizations.Insert(0, FilterManager.CreateSystemCategorizationFilter(Properties.Resources.Uncategorized, GlobalVariables.RemarksFilterUncategorizedId));
				_categoryLocalizations.Insert(0, all);

				_selectedFilters = new SelectedFilters {
					CategorizationLocalization = all
				};
			} else {
				// The handler is detached from the previous page, so only the new page can change
				// the filters.
				_filterPage.FilterChanged -= FilterUpdatedHandler;
			}


			// The page gets a copy of the selection, so edits there reach _selectedFilters only
			// through FilterChanged.
			_filterPage = new RemarksFilter.RemarksFilter {
				CategorizationLocalizations = _categoryLocalizations,
				SelectedFilters = _selectedFilters.Copy()
			};

			_filterPage.FilterChanged += FilterUpdatedHandler;
		}

		private async Task<List<CategorizationLocalization>> GetCurrentCategories()
		{
			// Runs on a worker thread and walks the unfiltered RemarksList, adding each distinct
			// category restriction once. A restriction key missing from the stored categorizations
			// makes the indexer throw.
			return await Task.Run(() => {
				var categories = new Dictionary<string, CategorizationLocalization>();

				foreach (var remark in ViewModel.RemarksList) {
					foreach (var category in remark.CategoryRestrictions) {
						if (!categories.ContainsKey(category)) {
							categories.Add(category, new CategorizationLocalization() {
								Id = category,
								Localizations = DatabaseFactory.CurrentDatabase()
									.Categorizations.GetCategories()[category]
									.Localizations.ToDictionary(localization => localization.Value.Culture, localization => localization.Value.Caption)
							});
						}
					}
				}

				// Sorted by CurrentLocalization, before the system entries are inserted at the
				// front.
				return categories.Values.OrderBy(localization => localization.CurrentLocalization).ToList();
			});
		}
	}
}
