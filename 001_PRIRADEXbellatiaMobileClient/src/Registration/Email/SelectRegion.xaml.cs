/*
 * Runs a page where the user picks a region for a pending registration and then completes that
 * registration. The registration id and the region list arrive as URL-escaped query values, the
 * regions as JSON, and OnAppearing turns them into the view model and the picker entries. The
 * confirm handler maps the picked name back to a region and refuses remark groups that are already
 * stored locally. It then calls either the managed-device service or the mail completion service,
 * depending on the stored registration method. Errors appear in a label, optionally with a
 * countdown timer that refreshes the label once per second.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Timers;
using PRIRADEX.bellatia.MobileClient.Controls;
using PRIRADEX.bellatia.MobileClient.Extensions;
using PRIRADEX.bellatia.MobileClient.Helpers;
using PRIRADEX.bellatia.MobileClient.PersistentStorage;
using PRIRADEX.bellatia.MobileClient.Properties;
using PRIRADEX.bellatia.MobileClient.Registration.Enums;
using PRIRADEX.bellatia.MobileClient.Registration.Models;
using PRIRADEX.bellatia.MobileClient.Services;
using PRIRADEX.bellatia.MobileClient.Services.Models;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Region = PRIRADEX.bellatia.MobileClient.Registration.Models.Region;

namespace PRIRADEX.bellatia.MobileClient.Registration.Email
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [QueryProperty("RegistrationIdString", "registrationId")]
    [QueryProperty("RegionsString", "regions")]
    public partial class SelectRegion : ContentPage
    {
        #region States

        Guid _registrationId;
        IEnumerable<Region> _regions;
        /// <summary>
        /// The running countdown for a blocked offset. ShowRegionError stops and replaces it, and
        /// its own Elapsed handler clears it once the offset has run below zero.
        /// </summary>
        Timer _blockedOffsetTimer;
        #endregion

        #region Binded Properties

        public static readonly BindableProperty ViewModelProperty =
           BindableProperty.Create("ViewModel",
               typeof(SelectRegionViewModel),
               typeof(SelectRegion),
            defaultValue: null);

        public SelectRegionViewModel ViewModel
        {
            get { return (SelectRegionViewModel)GetValue(ViewModelProperty); }
            set { SetValue(ViewModelProperty, value); }
        }

        public string RegistrationIdString
        {
            // The value arrives URL-escaped, so it is unescaped before parsing, and Guid.Parse
            // throws on text that is not a GUID.
            set => _registrationId = Guid.Parse(Uri.UnescapeDataString(value));
        }

        public string RegionsString
        {
            // _regions is read only in OnAppearing, so this query value must be set before the
            // page appears.
            set => _regions = JsonConvert.DeserializeObject<IEnumerable<Region>>(Uri.UnescapeDataString(value));
        }
        #endregion

        public SelectRegion()
        {
            InitializeComponent();
            ToolbarItems.Add(Toolbar.ToolbarItemManager.DeleteRegistration(async() =>
            {
                // Ignores taps while a request is running, so a removal cannot start while another
                // request is in progress.
                if (ViewModel.IsLoading) return;

                // If the user declines the dialog, nothing on the server or in the database
                // changes.
                if (!await UserDialog.RemoveRegistration(this, DatabaseFactory.CurrentDatabase().RemarkGroupRegistrations.Items[_registrationId].RegistrationMethod)) return;

                ViewModel.IsLoading = true;

                await MobileService.RemoveRegistration(_registrationId);

                // The local status changes only after the server removal call has returned.
                DatabaseFactory.CurrentDatabase().RemarkGroupRegistrations.Items[_registrationId].RegistrationStatus = RegistrationStatus.Removed;

                await RegistrationManager.RemoveRegistration(_registrationId);
            }));
            BindingContext = this;
        }

        void FillPickerWithRegions()
        {
            // The picker holds only names, and the confirm handler maps the chosen name back with
            // FirstOrDefault, so duplicate names resolve to the first matching region.
            var sortedRegions = ViewModel.Regions.OrderBy(x => x.Name);

            picRegion.Items.Clear();
            foreach (var region in sortedRegions) picRegion.Items.Add(region.Name);
        }

        protected override async void OnAppearing()
        {
            //Scale in
            await lblRegionDescription.ScaleTo(1, Constants.AnimationSpeed, Easing.SinIn);
            // Not awaited, so the header animation starts after the description's and runs
            // alongside the picker's.
            lblRegionHeader.ScaleTo(1, Constants.AnimationSpeed, Easing.SinIn);
            await picRegion.ScaleTo(1, Constants.AnimationSpeed, Easing.SinIn);
            await btnConfirmRegion.ScaleTo(1, Constants.AnimationSpeed, Easing.SinIn);

            //Add regions to viewmodel
            ViewModel = new SelectRegionViewModel(_regions);
            
            //Fill the picker with the regions
            FillPickerWithRegions();

            base.OnAppearing();
        }

        async Task ShowRegionError(string errorMessage, TimeSpan? offset = null)
        {
            TimeSpan currentOffset;
            var errorMessageBuilder = new StringBuilder();
            errorMessageBuilder.Append(errorMessage);

            //Stop running timers
            if (_blockedOffsetTimer != null)
            {
                _blockedOffsetTimer?.Stop();
                _blockedOffsetTimer?.Close();
                _blockedOffsetTimer = null;
            }

            //If supplied, add a registration offset message
            if (offset != null)
            {
                errorMessageBuilder.Append($" ({offset.Value:g})");
                currentOffset = (TimeSpan)offset;

                // Elapsed fires on a thread-pool thread, which is why the label update below goes
                // through InvokeOnMainThreadAsync.
                _blockedOffsetTimer = new Timer(1000);
                _blockedOffsetTimer.Elapsed += async (sender, args) =>
                {
                    // Example: with an offset of 2 seconds, the first tick shows (0:00:01) and the
                    // second shows (0:00:00). The third tick reaches -1 second, so it shows the
                    // bare message and stops the timer.
                    currentOffset = currentOffset.Subtract(TimeSpan.FromSeconds(1));
                    bool isCurrentOffsetExpired = currentOffset.Ticks < 0;

                    await Device.InvokeOnMainThreadAsync(() => lblRegionError.Text = errorMessage + (isCurrentOffsetExpired ? string.Empty : $" ({currentOffset:g})"));

                    if (!isCurrentOffsetExpired) return;

                    _blockedOffsetTimer?.Stop();
                    _blockedOffsetTimer?.Close();
                    _blockedOffsetTimer = null;
                };
                _blockedOffsetTimer.AutoReset = true;
                _blockedOffsetTimer.Enabled = true;
            }

            //Save error message and show error
            lblRegionError.Text = errorMessageBuilder.ToString();
            await lblRegionError.ScaleTo(1, Constants.AnimationSpeed, Easing.SinIn);
        }

        async void btnConfirmRegion_OnClicked(object sender, EventArgs e)
        {
            //check if a region was selected
            if (picRegion.SelectedIndex == -1)
            {
                await ShowRegionError(Properties.Resources.Region_Select);
                return;
            }
            // SelectedIndex indexes into the picker items, which are region names.
            var selectedRegionName = picRegion.Items.ToArray()[picRegion.SelectedIndex];
            ViewModel.IsLoading = true;

            // IsLoading is already set here, so every early return below must reset it.
            var selectedRegion = ViewModel.Regions.FirstOrDefault(x => x.Name == selectedRegionName);
            if (selectedRegion == null)
            {
                await ShowRegionError(Properties.Resources.Region_Select);
                ViewModel.IsLoading = false;

                return;
            }

            //check if another remarkgroup with same id is already registered
            if (DatabaseFactory.CurrentDatabase().RemarkGroups.Items.Any(remarkGroup => remarkGroup.Value.Id == selectedRegion.RemarkGroupGuid))
            {
                await ShowRegionError(Properties.Resources.RemarkGroupAlreadyRegistered);
                ViewModel.IsLoading = false;
                return;
            }
            // The chosen region is saved on the email registration before the server call, so it
            // stays set even if the call fails.
            // An Intune registration has no e-mail record to hold it.
            if (DatabaseFactory.CurrentDatabase().RemarkGroupRegistrations.EmailRegistrations.TryGetValue(_registrationId, out var emailRegistration))
                emailRegistration.Region = selectedRegion.Name;

            //get webservice result
            WebserviceResult result;
            //If this was a Intune generated registration, use Intune to register the device for the remark group
            if (DatabaseFactory.CurrentDatabase().RemarkGroupRegistrations.Items[_registrationId].RegistrationMethod == RegistrationMethod.Intune)
            {
                // Picks the call from the method stored for the registration. A registration id
                // missing from Items makes the indexer throw.
                result = await MobileService.RegisterManagedDeviceForRemarkgroup(selectedRegion.RemarkGroupGuid, _registrationId);
            }
            //Otherwise, complete the mail registration
            else
            {
                result = await MobileService.CompleteMailRegistration(selectedRegion.RemarkGroupGuid, _registrationId);
            }
            
            
            // On error, IsLoading is reset so the user can choose again. If the result carries a
            // BlockedOffset, ShowRegionError starts the countdown.
            if (result.HasError)
            {
                await ShowRegionError(result.ErrorMessage, result.BlockedOffset);
                ViewModel.IsLoading = false;
                return;
            }

            // Reached only when the service call returned no error.
            await RegistrationManager.CompleteRegistration(selectedRegion.RemarkGroupGuid, _registrationId);
        }
    }
}
