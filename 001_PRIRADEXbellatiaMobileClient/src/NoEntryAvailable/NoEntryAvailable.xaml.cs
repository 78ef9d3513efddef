/*
 * A view built around an inner ListView that holds a single dummy item, exposing bindable text, a
 * pull-to-refresh flag and an entry type. Pulling that list reloads remarks when the type is
 * Remark and then ends the refresh. Tapping the row clears the selection.
 */
using System;
using PRIRADEX.bellatia.MobileClient.Remarks;
using Xamarin.Forms;

namespace PRIRADEX.bellatia.MobileClient.NoEntryAvailable
{
    public partial class NoEntryAvailable : ContentView
    {
        public static readonly BindableProperty TextValueProperty = BindableProperty.Create(
            "TextValue",
            typeof(string),
            typeof(NoEntryAvailable),
            string.Empty,
            BindingMode.OneWay);

        public static readonly BindableProperty EnablePullToRefreshProperty = BindableProperty.Create(
            "EnablePullToRefresh",
            typeof(bool),
            typeof(NoEntryAvailable),
            true,
            BindingMode.OneWay);

        public static readonly BindableProperty EntryTypeProperty = BindableProperty.Create(
            "EntryType",
            typeof(NoEntryAvailableType),
            typeof(NoEntryAvailable),
            NoEntryAvailableType.Nothing,
            BindingMode.OneWay);

        public string TextValue
        {
            get { return (string) GetValue(TextValueProperty); }
            set { SetValue(TextValueProperty, value); }
        }

        public bool EnablePullToRefresh
        {
            get { return (bool) GetValue(EnablePullToRefreshProperty); }
            set { SetValue(EnablePullToRefreshProperty, value); }
        }

        public NoEntryAvailableType EntryType
        {
            get { return (NoEntryAvailableType) GetValue(EntryTypeProperty); }
            set { SetValue(EntryTypeProperty, value); }
        }

        public NoEntryAvailable()
        {
            InitializeComponent();

            // One placeholder element gives the list exactly one row to render.
            lsvNoEntryAvailable.ItemsSource = new[] { 0 };
        }

        /// <summary>
        /// The handler is async void, so an exception from LoadRemarks is not returned to any
        /// caller, and the EndRefresh call below runs only if the load completes.
        /// </summary>
        private async void Refreshing(object sender, EventArgs args)
        {
            // Only Remark triggers a reload; Nothing, Category and any other value fall through
            // with no work before the refresh indicator is stopped.
            switch (EntryType)
            {
                case NoEntryAvailableType.Nothing:
                    break;
                case NoEntryAvailableType.Remark:
                    await RemarksManager.LoadRemarks();
                    break;
                case NoEntryAvailableType.Category:
                    break;
            }

            (sender as ListView)?.EndRefresh();
        }

        private void LsvNoEntryAvailable_OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (e.Item == null)
                return;

            var listView = sender as ListView;
            if (listView != null)
            {
                // Clearing the selection keeps the tapped row from staying selected.
                listView.SelectedItem = null;
            }
        }
    }
}
