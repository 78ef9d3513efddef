/*
 * Shows a stack of status rows at the top of a page, one per condition such as loading, offline or
 * unread messages, each with its own text and colour and, for some, a tap command. Every bindable
 * property is registered through Create, whose change callback reruns UpdateVisibility, so
 * changing any state, text, command or Show flag recomputes which rows show. The constructor
 * builds the rows once, each wrapped in an EntryState that records which state property and which
 * optional Show property govern it. UpdateVisibility walks those wrappers, sets each one's
 * visibility, and hides the whole bar when none shows unless KeepInLayout is true.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace PRIRADEX.bellatia.MobileClient.AppStatusBar
{
    /// <summary>
    /// Bar at the top of a page with one <see cref="AppStatusBarEntry"/> per active state (loading,
    /// offline, new information, changed categories, unread messages, incompatible or missing
    /// remarks file). An entry shows while its state is true and its Show flag is not false; a
    /// tap runs the entry's command. The bar takes no room when no entry shows, unless KeepInLayout.
    /// </summary>
    public class AppStatusBar : ContentView
    {
        #region Bindable Properties

        /// <summary>
        /// A state (bool), a Text (string) and sometimes a Command (ICommand) make up each row; all
        /// are bound by property name from the row's own controls in AddEntry.
        /// </summary>
        public static readonly BindableProperty IsLoadingProperty = Create(nameof(IsLoading), false);
        public static readonly BindableProperty IsLoadingTextProperty = Create(nameof(IsLoadingText), string.Empty);
        public static readonly BindableProperty IsOfflineProperty = Create(nameof(IsOffline), false);
        public static readonly BindableProperty IsOfflineTextProperty = Create(nameof(IsOfflineText), string.Empty);
        public static readonly BindableProperty AreNewInformationAvailableProperty = Create(nameof(AreNewInformationAvailable), false);
        public static readonly BindableProperty AreNewInformationAvailableTextProperty = Create(nameof(AreNewInformationAvailableText), string.Empty);
        public static readonly BindableProperty HasCategorizationActualizationProperty = Create(nameof(HasCategorizationActualization), false);
        public static readonly BindableProperty HasCategorizationActualizationCommandProperty = Create<ICommand>(nameof(HasCategorizationActualizationCommand), null);
        public static readonly BindableProperty HasCategorizationActualizationTextProperty = Create(nameof(HasCategorizationActualizationText), string.Empty);
        public static readonly BindableProperty HasUnreadMessagesProperty = Create(nameof(HasUnreadMessages), false);
        public static readonly BindableProperty HasUnreadMessagesTextProperty = Create(nameof(HasUnreadMessagesText), string.Empty);
        public static readonly BindableProperty IsRemarksFileIncompatibleProperty = Create(nameof(IsRemarksFileIncompatible), false);
        public static readonly BindableProperty IsRemarksFileIncompatibleCommandProperty = Create<ICommand>(nameof(IsRemarksFileIncompatibleCommand), null);
        public static readonly BindableProperty IsRemarksFileIncompatibleTextProperty = Create(nameof(IsRemarksFileIncompatibleText), string.Empty);
        public static readonly BindableProperty IsRemarksFileNotFoundProperty = Create(nameof(IsRemarksFileNotFound), false);
        public static readonly BindableProperty IsRemarksFileNotFoundCommandProperty = Create<ICommand>(nameof(IsRemarksFileNotFoundCommand), null);
        public static readonly BindableProperty IsRemarksFileNotFoundTextProperty = Create(nameof(IsRemarksFileNotFoundText), string.Empty);
        public static readonly BindableProperty KeepInLayoutProperty = Create(nameof(KeepInLayout), false);
        /// <summary>
        /// Show flags default to true, so a row appears as soon as its state turns true unless the
        /// page sets its flag to false; IsLoading and IsOffline have no Show flag and show whenever
        /// they are true.
        /// </summary>
        public static readonly BindableProperty ShowAreNewInformationAvailableProperty = Create(nameof(ShowAreNewInformationAvailable), true);
        public static readonly BindableProperty ShowCategorizationActualizationProperty = Create(nameof(ShowCategorizationActualization), true);
        public static readonly BindableProperty ShowIsRemarksFileIncompatibleEntryProperty = Create(nameof(ShowIsRemarksFileIncompatibleEntry), true);
        public static readonly BindableProperty ShowIsRemarksFileNotFoundProperty = Create(nameof(ShowIsRemarksFileNotFound), true);
        public static readonly BindableProperty ShowUnreadMessageProperty = Create(nameof(ShowUnreadMessage), true);

        #endregion

        #region Properties

        public bool IsLoading { get => (bool)GetValue(IsLoadingProperty); set => SetValue(IsLoadingProperty, value); }
        public string IsLoadingText { get => (string)GetValue(IsLoadingTextProperty); set => SetValue(IsLoadingTextProperty, value); }
        public bool IsOffline { get => (bool)GetValue(IsOfflineProperty); set => SetValue(IsOfflineProperty, value); }
        public string IsOfflineText { get => (string)GetValue(IsOfflineTextProperty); set => SetValue(IsOfflineTextProperty, value); }
        public bool AreNewInformationAvailable { get => (bool)GetValue(AreNewInformationAvailableProperty); set => SetValue(AreNewInformationAvailableProperty, value); }
        public string AreNewInformationAvailableText { get => (string)GetValue(AreNewInformationAvailableTextProperty); set => SetValue(AreNewInformationAvailableTextProperty, value); }
        public bool HasCategorizationActualization { get => (bool)GetValue(HasCategorizationActualizationProperty); set => SetValue(HasCategorizationActualizationProperty, value); }
        public ICommand HasCategorizationActualizationCommand { get => (ICommand)GetValue(HasCategorizationActualizationCommandProperty); set => SetValue(HasCategorizationActualizationCommandProperty, value); }
        public string HasCategorizationActualizationText { get => (string)GetValue(HasCategorizationActualizationTextProperty); set => SetValue(HasCategorizationActualizationTextProperty, value); }
        public bool HasUnreadMessages { get => (bool)GetValue(HasUnreadMessagesProperty); set => SetValue(HasUnreadMessagesProperty, value); }
        public string HasUnreadMessagesText { get => (string)GetValue(HasUnreadMessagesTextProperty); set => SetValue(HasUnreadMessagesTextProperty, value); }
        public bool IsRemarksFileIncompatible { get => (bool)GetValue(IsRemarksFileIncompatibleProperty); set => SetValue(IsRemarksFileIncompatibleProperty, value); }
        public ICommand IsRemarksFileIncompatibleCommand { get => (ICommand)GetValue(IsRemarksFileIncompatibleCommandProperty); set => SetValue(IsRemarksFileIncompatibleCommandProperty, value); }
        public string IsRemarksFileIncompatibleText { get => (string)GetValue(IsRemarksFileIncompatibleTextProperty); set => SetValue(IsRemarksFileIncompatibleTextProperty, value); }
        public bool IsRemarksFileNotFound { get => (bool)GetValue(IsRemarksFileNotFoundProperty); set => SetValue(IsRemarksFileNotFoundProperty, value); }
        public ICommand IsRemarksFileNotFoundCommand { get => (ICommand)GetValue(IsRemarksFileNotFoundCommandProperty); set => SetValue(IsRemarksFileNotFoundCommandProperty, value); }
        public string IsRemarksFileNotFoundText { get => (string)GetValue(IsRemarksFileNotFoundTextProperty); set => SetValue(IsRemarksFileNotFoundTextProperty, value); }
        public bool KeepInLayout { get => (bool)GetValue(KeepInLayoutProperty); set => SetValue(KeepInLayoutProperty, value); }
        public bool ShowAreNewInformationAvailable { get => (bool)GetValue(ShowAreNewInformationAvailableProperty); set => SetValue(ShowAreNewInformationAvailableProperty, value); }
        public bool ShowCategorizationActualization { get => (bool)GetValue(ShowCategorizationActualizationProperty); set => SetValue(ShowCategorizationActualizationProperty, value); }
        public bool ShowIsRemarksFileIncompatibleEntry { get => (bool)GetValue(ShowIsRemarksFileIncompatibleEntryProperty); set => SetValue(ShowIsRemarksFileIncompatibleEntryProperty, value); }
        public bool ShowIsRemarksFileNotFound { get => (bool)GetValue(ShowIsRemarksFileNotFoundProperty); set => SetValue(ShowIsRemarksFileNotFoundProperty, value); }
        public bool ShowUnreadMessage { get => (bool)GetValue(ShowUnreadMessageProperty); set => SetValue(ShowUnreadMessageProperty, value); }

        #endregion

        /// <summary>
        /// Spacing 0 keeps visible rows flush against each other; its children are all EntryState
        /// wrappers, which UpdateVisibility relies on when it casts them.
        /// </summary>
        private readonly StackLayout _entries = new StackLayout { Spacing = 0 };

        public AppStatusBar()
        {
            // The order of these calls is the top-to-bottom order of the rows, so a loading row
            // always sits above an offline row when both show.
            AddEntry(IsLoadingProperty, null, IsLoadingTextProperty, null, "InformationTextColor");
            AddEntry(IsOfflineProperty, null, IsOfflineTextProperty, null, "WarningTextColor");
            AddEntry(AreNewInformationAvailableProperty, ShowAreNewInformationAvailableProperty, AreNewInformationAvailableTextProperty, null, "InformationTextColor");
            AddEntry(HasCategorizationActualizationProperty, ShowCategorizationActualizationProperty, HasCategorizationActualizationTextProperty, HasCategorizationActualizationCommandProperty, "InformationTextColor");
            AddEntry(HasUnreadMessagesProperty, ShowUnreadMessageProperty, HasUnreadMessagesTextProperty, null, "InformationTextColor");
            AddEntry(IsRemarksFileIncompatibleProperty, ShowIsRemarksFileIncompatibleEntryProperty, IsRemarksFileIncompatibleTextProperty, IsRemarksFileIncompatibleCommandProperty, "WarningTextColor");
            AddEntry(IsRemarksFileNotFoundProperty, ShowIsRemarksFileNotFoundProperty, IsRemarksFileNotFoundTextProperty, IsRemarksFileNotFoundCommandProperty, "WarningTextColor");
            // The bar's background uses one theme resource for every row, while each row's text
            // colour comes from its own key passed to AddEntry.
            SetDynamicResource(BackgroundColorProperty, "WarningBackgroundColor");
            Content = _entries;
            // Change callbacks do not fire for default values, so this call sets the starting
            // visibility: with every state at false the bar is hidden unless KeepInLayout is true.
            UpdateVisibility();
        }

        /// <summary>
        /// The property type is taken from T. false gives bool and string.Empty gives string, but a
        /// null default has no type, so the command properties call Create&lt;ICommand&gt;
        /// explicitly.
        /// </summary>
        private static BindableProperty Create<T>(string name, T defaultValue)
        {
            // Any change to any property registered here, including text and command changes,
            // reruns UpdateVisibility for all rows.
            return BindableProperty.Create(name, typeof(T), typeof(AppStatusBar), defaultValue, propertyChanged: (bindable, oldValue, newValue) => ((AppStatusBar)bindable).UpdateVisibility());
        }

        private void AddEntry(BindableProperty state, BindableProperty show, BindableProperty text, BindableProperty command, string textColorKey)
        {
            // The row's binding context is the bar itself, so the property names below resolve
            // against the bar's properties.
            var entry = new AppStatusBarEntry { BindingContext = this };
            entry.SetBinding(AppStatusBarEntry.TextValueProperty, text.PropertyName);
            // Only the remarks-file and categorization rows pass a command; the other rows have no
            // tap command bound.
            if (command != null)
                entry.SetBinding(AppStatusBarEntry.CloseCommandProperty, command.PropertyName);
            // A dynamic resource, so the text colour follows theme changes without rebuilding the
            // row.
            entry.SetDynamicResource(AppStatusBarEntry.TextColorValueProperty, textColorKey);
            // The EntryState constructor sets the entry back to visible, so whether a row shows is
            // decided by the wrapper's IsVisible in UpdateVisibility.
            entry.IsVisible = false;
            _entries.Children.Add(new EntryState(entry, state, show));
        }

        private void UpdateVisibility()
        {
            var anyVisible = false;
            // Worked case: HasUnreadMessages true with ShowUnreadMessage false hides that row,
            // while IsOffline true shows its row because it has no Show property.
            foreach (EntryState entryState in _entries.Children)
            {
                // A null Show means the row has no flag and depends only on its state.
                entryState.IsVisible = (bool)GetValue(entryState.State) && (entryState.Show == null || (bool)GetValue(entryState.Show));
                anyVisible |= entryState.IsVisible;
            }
            // KeepInLayout keeps the bar visible even when it has no visible row.
            IsVisible = anyVisible || KeepInLayout;
        }

        /// <summary>
        /// Holds one entry with the properties that decide whether it shows.
        /// </summary>
        private class EntryState : ContentView
        {
            /// <summary>
            /// The bar property whose bool value decides whether this row may show.
            /// </summary>
            public BindableProperty State { get; }
            /// <summary>
            /// The bar's optional Show flag property; it is null for rows without one.
            /// </summary>
            public BindableProperty Show { get; }

            public EntryState(AppStatusBarEntry entry, BindableProperty state, BindableProperty show)
            {
                Content = entry;
                entry.IsVisible = true;
                State = state;
                Show = show;
            }
        }
    }
}
