/*
 * Shows one remark as a tabbed page reached through Shell navigation with the query parameters
 * remarkId and loadRemarkFromHistory, which must be set before OnAppearing reads them. On first
 * appearance it loads the remark, either from the stored history or from the current items as a
 * new history copy, gathers its per-culture texts into a ViewModel, and adds a General tab plus,
 * when active, a Status tab. Switching tabs stamps the first view time on the history copy,
 * mirrors it to the stored remark and marks the matching confirmation as a pending read. On
 * leaving, the flyout setting saved in the constructor is restored, a remark not opened from
 * history is added to history, and the unread flag is recomputed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PRIRADEX.bellatia.MobileClient.Extensions;
using PRIRADEX.bellatia.MobileClient.Extensions.Markup;
using PRIRADEX.bellatia.MobileClient.Factories;
using PRIRADEX.bellatia.MobileClient.Helpers;
using PRIRADEX.bellatia.MobileClient.Models;
using PRIRADEX.bellatia.MobileClient.Models.Remark.Enums;
using PRIRADEX.bellatia.MobileClient.PersistentStorage;
using PRIRADEX.bellatia.MobileClient.PersistentStorage.Models;
using PRIRADEX.bellatia.MobileClient.Remarks;
using PRIRADEX.bellatia.MobileClient.Services;
using PRIRADEX.bellatia.MobileClient.Services.Models;
using PRIRADEX.bellatia.MobileClient.Toolbar;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PRIRADEX.bellatia.MobileClient.RemarkDetails
{
    [QueryProperty(nameof(RemarkIdString), "remarkId")]
    [QueryProperty(nameof(LoadRemarkFromHistoryString), "loadRemarkFromHistory")]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RemarkDetails : TabbedPage
    {
        private bool _isCalledFromHistory;
        private bool _pagesSetUp;
        private bool _viewModelSetUp;

        public RemarkDetails()
        {
            InitializeComponent();

            // XAML bindings resolve against the page itself, so they reach the data through the
            // ViewModel property.
            BindingContext = this;

            // The current flyout setting is saved before disabling it so OnDisappearing can
            // restore it.
            _flyoutBehavior = ApplicationFactory.CurrentShell().FlyoutBehavior;

            ApplicationFactory.CurrentShell().FlyoutBehavior = FlyoutBehavior.Disabled;
        }

        public static readonly BindableProperty ViewModelProperty =
            BindableProperty.Create("ViewModel", typeof(ViewModel), typeof(RemarkDetails), null, BindingMode.OneWay);

        private Guid _remarkId;
        private HistoryRemark _historyRemark;
        private readonly FlyoutBehavior _flyoutBehavior;

        public ViewModel ViewModel
        {
            get => (ViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

		#region Query Properties

		/// <summary>
		/// The query value is URL-unescaped and then parsed; Guid.Parse throws a FormatException on
		/// malformed text.
		/// </summary>
		public string RemarkIdString { set { _remarkId = Guid.Parse(Uri.UnescapeDataString(value)); } }

		/// <summary>
		/// bool.Parse accepts only "true" or "false" (any case) and throws on anything else.
		/// </summary>
		public string LoadRemarkFromHistoryString { set { _isCalledFromHistory = bool.Parse(Uri.UnescapeDataString(value)); } }

		#endregion

		#region Overrides of Page

		/// <summary>
		/// Tab switches drive the read tracking: each fragment is stamped only while its ViewedAt
		/// is empty, so later visits leave the first time intact.
		/// </summary>
		protected override void OnCurrentPageChanged()
		{
			base.OnCurrentPageChanged();

            var type = CurrentPage.GetType();

            if (type == typeof(Tabs.General))
            {
                // General tab
				if (!_historyRemark.ViewedAt.HasValue)
				{
					_historyRemark.ViewedAt = DateTime.UtcNow;
                    // The stored remark may no longer exist, so the stamp is mirrored only when
                    // the lookup finds it.
                    DatabaseFactory.CurrentDatabase().Remarks.Items.TryGetValue(_remarkId, out var remark);
                    if (remark != null)
                    {
                        remark.ViewedAt = _historyRemark.ViewedAt;
                    }              
             		UpdateRemarkConfirmation(_historyRemark.RemarkId, RemarkFragmentType.Remark, null, (DateTime)_historyRemark.ViewedAt);
				}
			}
			else if (type == typeof(Tabs.Status))
			{
				// Status tab
                DatabaseFactory.CurrentDatabase().Remarks.Items.TryGetValue(_remarkId, out var remark);
                // Because this is an else-if, one visit marks at most one fragment. If both are
                // unviewed, the first Status visit marks the status update and a later visit marks
                // the resolve message.
                if (_historyRemark.StatusUpdate != null && !_historyRemark.StatusUpdate.ViewedAt.HasValue)
				{
					_historyRemark.StatusUpdate.ViewedAt = DateTime.UtcNow;
                    // The stored remark may carry a newer status update; the time is copied only
                    // when its id equals the one this history copy came from.
                    if (remark != null && remark.StatusUpdate.Id == _historyRemark.StatusUpdate.OriginStatusUpdateId)
                    {
                        remark.StatusUpdate.ViewedAt = _historyRemark.StatusUpdate.ViewedAt;
                    }
					UpdateRemarkConfirmation(_historyRemark.RemarkId, RemarkFragmentType.StatusUpdate, _historyRemark.StatusUpdate.OriginStatusUpdateId, (DateTime)_historyRemark.StatusUpdate.ViewedAt);
				}
				else if (_historyRemark.ResolveMessage != null && !_historyRemark.ResolveMessage.ViewedAt.HasValue)
				{
					_historyRemark.ResolveMessage.ViewedAt = DateTime.UtcNow;
                    if (remark != null)
                    {
                        remark.ResolveMessage.ViewedAt = _historyRemark.ResolveMessage.ViewedAt;
                    }
					// A resolve message has no fragment id, so the confirmation lookup matches on
					// null.
					UpdateRemarkConfirmation(_historyRemark.RemarkId, RemarkFragmentType.Resolve, default(Guid?), (DateTime)_historyRemark.ResolveMessage.ViewedAt);
				}
			}
		}

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The flag is set before any lookup, so a remark that is not found is not looked up
            // again on a later appearance.
            if (!_viewModelSetUp)
            {
                _viewModelSetUp = true;

                Remark currentRemark;
                if (_isCalledFromHistory)
                {
                    // From history, the stored history entry is used as is; otherwise a history
                    // copy is built from the current remark.
                    if (!DatabaseFactory.CurrentDatabase().Remarks.History.TryGetValue(_remarkId, out _historyRemark))
                    {
                        return;
                    }
                }
                else
                {
                    if (!DatabaseFactory.CurrentDatabase().Remarks.Items.TryGetValue(_remarkId, out var remark))
                    {
                        return;
                    }

                    currentRemark = remark;
                    _historyRemark = currentRemark.CreateHistoryRemark();
                }

                var reasons = new Dictionary<string, string>();
                var messages = new Dictionary<string, string>();
                var statusUpdates = new Dictionary<string, string>();
                var resolveMessages = new Dictionary<string, string>();

                // Texts are keyed by culture; Dictionary.Add throws if two localizations share a
                // culture.
                foreach (var localization in _historyRemark.Localizations)
                {
                    reasons.Add(localization.Value.Culture, localization.Value.Reason);
                    messages.Add(localization.Value.Culture, localization.Value.Message);
                }

                if (_historyRemark.StatusUpdate != null)
                {
                    foreach (var localization in _historyRemark.StatusUpdate.Localizations)
                    {
                        statusUpdates.Add(localization.Value.Culture, localization.Value.Message);
                    }
                }

                if (_historyRemark.ResolveMessage != null)
                {
                    foreach (var localization in _historyRemark.ResolveMessage.Localizations)
                    {
                        resolveMessages.Add(localization.Value.Culture, localization.Value.Message);
                    }
                }

                // The second-to-last argument is true only when the resolve message ends after the
                // current end time. The last passes the resolve start time only when it differs
                // from the original end time, and null otherwise.
                ViewModel = new ViewModel(reasons, 
                    messages, 
                    _historyRemark.StartTime.IsVisible,
                    _historyRemark.StartTime.UtcValue,
                    _historyRemark.EndTime.IsVisible, 
                    _historyRemark.EndTime.UtcValue,
					true,
                    _historyRemark.ViewedAt, 
                    _historyRemark.Categories.Values, 
                    _historyRemark.StatusUpdate?.ViewedAt, 
                    _historyRemark.ResolveMessage?.ViewedAt, 
                    statusUpdates,
                    resolveMessages,
                    _historyRemark.StatusUpdate != null,
					 _historyRemark.ResolveMessage != null && _historyRemark.ResolveMessage.EndTime.UtcValue > _historyRemark.CurrentEndTime.UtcValue,
                    (_historyRemark.ResolveMessage != null && _historyRemark.ResolveMessage.StartTime.UtcValue != _historyRemark.EndTime.UtcValue)
                    ? _historyRemark.ResolveMessage.StartTime.UtcValue
                    : (DateTime?) null);

                // The language toolbar item and the event handler are added only with more than
                // one language; OnDisappearing unsubscribes under the same condition.
                if (ViewModel.AvailableDisplayLanguages.Count() > 1)
                {
                    ToolbarItems.Add(
                        ToolbarItemManager.ChangeRemarkLanguage(this, ViewModel.AvailableDisplayLanguages, 1));
                    UserDialog.RemarkDisplayLanguageChanged += UserDialogOnRemarkDisplayLanguageChanged;
                }
            }

            // Tabs are built once even if the page appears again; a remark that was not found
            // leaves ViewModel null and no tabs are added.
            if (_pagesSetUp || ViewModel == null)
            {
                return;
            }

            _pagesSetUp = true;

            ViewModel.ShowViewedAt = _historyRemark.ViewedAt != null;

            // ShowStatusFirst decides which tab is selected first; see SetPages.
            SetPages(_historyRemark.ShowStatusFirst);
        }

        /// <summary>
        /// async void: the base call and the unread update run only after the history write has
        /// completed.
        /// </summary>
        protected override async void OnDisappearing()
        {
            if (ViewModel?.AvailableDisplayLanguages.Count() > 1)
            {
                UserDialog.RemarkDisplayLanguageChanged -= UserDialogOnRemarkDisplayLanguageChanged;
            }

            ApplicationFactory.CurrentShell().FlyoutBehavior = _flyoutBehavior;

            if (!_isCalledFromHistory && _historyRemark != null)
            {
                // Only a remark opened from the current items is written to history; one opened
                // from history already lives there.
                await RemarkHistoryManager.AddRemarkToHistory(_historyRemark);

                // The send is wrapped in a task handed to StartAndForget and is not awaited, so
                // leaving the page does not wait for it.
                new Task<Task>(
                    async () =>
                    {
                        await CountService.SendReadingConfirmation();
                    }).StartAndForget();
            }

            // Runs after the tab visits have stamped ViewedAt, so the unread flag reflects them.
            UpdateHasUnreadRemarks();

            base.OnDisappearing();
        }

		#endregion

        private void UserDialogOnRemarkDisplayLanguageChanged(object sender, EventArgs e)
        {
            // The new display language is read back from the Reason texts.
            ViewModel.CurrentRemarkDisplayLanguage = ViewModel.Reason.GetDisplayLanguage();
        }

		private void SetPages(bool showStatusFirst)
		{
			// General is always the first tab.
			Children.Add(new Tabs.General
			{
				IconImageSource = ImageSourceFactory.GetImageSourceFromMaterialFont("\uF369")
			});

			if (ViewModel.IsStatusActive)
			{
				Children.Add(new Tabs.Status
				{
					IconImageSource = ImageSourceFactory.GetImageSourceFromMaterialFont("\uF362")
				});
			}

			// The Status tab is the second child when present, which is why Children[1] selects
			// it; without an active status the General tab stays current.
			if (showStatusFirst && ViewModel.IsStatusActive)
			{
				CurrentPage = Children[1];
			}
		}

        private void UpdateHasUnreadRemarks()
        {
            // Opening from history changes no unread state, so the flag is left as is.
            if (_isCalledFromHistory)
            {
                return;
            }

			RemarkState.Instance.HasUnreadMessages = DatabaseFactory.CurrentDatabase().Remarks.GetUnreadRemarks().Any();
        }

		private void UpdateRemarkConfirmation(Guid remarkId,
		                                RemarkFragmentType remarkFragmentType,
		                                Guid? fragmentId,
		                                DateTime viewedAtDateTime)
		{
            // Confirmations are key/value pairs; with no match, FirstOrDefault yields a default
            // pair whose Value is null. The fragment id is null for the remark itself, the origin
            // status update id for a status update, and null for a resolve message.
            var confirmation = DatabaseFactory.CurrentDatabase().Remarks.Confirmations.FirstOrDefault(
                currentConfirmation =>
                currentConfirmation.Value.RemarkId == remarkId
                && currentConfirmation.Value.FragmentType == remarkFragmentType
                && currentConfirmation.Value.FragmentId == fragmentId);

            if (confirmation.Value == null)
            {
                return;
            }

            // When any of these tests holds, the confirmation becomes a pending read.
            if (confirmation.Value.State == ConfirmationState.Enabled
                || confirmation.Value.State != default(ConfirmationState)
                || confirmation.Value.Type != ConfirmationType.Read)
            {
                confirmation.Value.State = ConfirmationState.Pending;
                confirmation.Value.Type = ConfirmationType.Read;
                // The ?? operators fill each timestamp only when it is empty, so an earlier
                // recorded time is kept.
                confirmation.Value.AffectedTimestamp = confirmation.Value.AffectedTimestamp ?? viewedAtDateTime;
                confirmation.Value.DisplayedTimestamp = confirmation.Value.DisplayedTimestamp ?? viewedAtDateTime;
                confirmation.Value.ReadTimestamp = confirmation.Value.ReadTimestamp ?? viewedAtDateTime;
            }
        }
	}
}
