/*
 * Shows the stored error log entries newest first and lets the user refresh, clear, share or
 * delete them. Entries are read from the current database's ErrorLog store and copied into
 * ErrorLogEntryModel objects held by the ViewModel. Every change to the store is followed by a
 * reload, so the list matches it. Sharing serializes the stored entries to JSON and passes the
 * text to the Share service, and swiping a row toggles that entry's options.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PRIRADEX.bellatia.MobileClient.DependencyServices;
using PRIRADEX.bellatia.MobileClient.ErrorLog.Models;
using PRIRADEX.bellatia.MobileClient.PersistentStorage;
using PRIRADEX.bellatia.MobileClient.Toolbar;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PRIRADEX.bellatia.MobileClient.ErrorLog
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ErrorLog : ContentPage
    {
        public static readonly BindableProperty ViewModelProperty = BindableProperty.Create(nameof(ViewModel),
            typeof(ViewModel), typeof(ErrorLog), null, BindingMode.TwoWay);

        public ViewModel ViewModel
        {
            get => (ViewModel) GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        public ErrorLog()
        {
            InitializeComponent();

            ToolbarItems.Add(ToolbarItemManager.ClearContent(ClearLogEntries, ToolbarItemOrder.Secondary));
            ToolbarItems.Add(ToolbarItemManager.Share(async () => await ShareLogEntries(), ToolbarItemOrder.Secondary));
            ToolbarItems.Add(ToolbarItemManager.Refresh(ReloadLogEntries));

            // The page is its own binding context, so XAML bindings reach the entries through the
            // ViewModel property.
            BindingContext = this;
        }

        protected override void OnAppearing()
        {
            // The ViewModel is built only on the first appearance; later appearances keep the
            // loaded list until a refresh, clear or delete reloads it.
            if (ViewModel == null)
            {
                ViewModel = new ViewModel
                {
                    LogEntries = GetErrorLog()
                };
            }

            base.OnAppearing();
        }

        private void LsvErrorLog_OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (e.Item == null) return;

            if (sender is ListView listView)
            {
                // Clearing the selection keeps the row from staying highlighted, and the same row
                // can be tapped again.
                listView.SelectedItem = null;
            }
        }

        private void LsvErrorLog_Refreshing(object sender, EventArgs e)
        {
            // The reload is synchronous, so EndRefresh runs after the new list is assigned and
            // stops the refresh indicator.
            ReloadLogEntries();
            (sender as ListView)?.EndRefresh();
        }

        private void ReloadLogEntries()
        {
            // Relies on OnAppearing having created the ViewModel, which is null before then.
            ViewModel.LogEntries = GetErrorLog();
        }

        private async void ClearLogEntries()
        {
            await DatabaseFactory.CurrentDatabase().ErrorLog.Items.ClearAsync(false);
            ReloadLogEntries();
        }

        private async Task ShareLogEntries(Guid? logEntryIds = null)
        {
            // With no id, every stored entry is shared; with an id, only entries whose Id equals
            // it. The stored values are serialized, not the view models.
            var errorLog = DatabaseFactory.CurrentDatabase().ErrorLog.Items
                .Where(logEntry => !logEntryIds.HasValue || logEntry.Value.Id == logEntryIds).Select(logEntry => logEntry.Value).ToList();
            await Share.Instance.ShareText(JsonConvert.SerializeObject(errorLog));
        }

        private IList<ErrorLogEntryModel> GetErrorLog()
        {
            // Sorting by Time descending puts the newest entry first.
            var logEntries = DatabaseFactory.CurrentDatabase().ErrorLog.Items
                .Select(errorLogEntry => new ErrorLogEntryModel(id: errorLogEntry.Value.Id,
                    exceptionMessage: errorLogEntry.Value.ExceptionMessage, time: errorLogEntry.Value.Time,
                    priradexId: errorLogEntry.Value.PriradexId, exceptionType: errorLogEntry.Value.ExceptionType)).OrderByDescending(logEntry => logEntry.Time).ToList();

            return logEntries;
        }

        private void grdLogEntry_OnSwiped(object sender, SwipedEventArgs e)
        {
            if (!(sender is Grid grid) || !(grid.BindingContext is ErrorLogEntryModel errorLogEntry)) return;

            // Each swipe flips the flag, so a second swipe hides the options again.
            errorLogEntry.ShowItemOptions = !errorLogEntry.ShowItemOptions;
        }

        private async void lblDeleteLogEntry_OnTapped(object sender, EventArgs e)
        {
            if (!(sender is Label label) || !(label.BindingContext is ErrorLogEntryModel errorLogEntry)) return;

            await DatabaseFactory.CurrentDatabase().ErrorLog.Items.TryRemoveAsync(errorLogEntry.Id, false);

            // The reload builds new model objects, so this flag is reset only on the tapped
            // instance.
            ReloadLogEntries();

            errorLogEntry.ShowItemOptions = false;
        }

        private async void lblShareLogEntry_OnTapped(object sender, EventArgs e)
        {
            if (!(sender is Label label) || !(label.BindingContext is ErrorLogEntryModel errorLogEntry)) return;

            await ShareLogEntries(errorLogEntry.Id);

            errorLogEntry.ShowItemOptions = false;
        }
    }
}
