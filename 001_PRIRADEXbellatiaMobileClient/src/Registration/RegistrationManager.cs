/*
 * Manages remark group registrations stored in the current database: automatic registration of
 * managed-configuration entries, completion, removal and reporting of invalid registrations.
 * ExecuteAutomaticRegistrations picks the pending Code and Mail entries and sends each one through
 * RegisterManagedDevice, which calls the mobile service and, on success, CompleteRegistration.
 * CompleteRegistration marks the entry Completed, hands notification, category and remark loading
 * to a background task, and raises OnRegister. RemoveRegistration clears local state and raises
 * OnUnregister. ShowRegistrationInvalidInfo marks entries Removed, tells the user, then removes
 * each one on the server and locally. The ViewModel class at the end holds bindable registration
 * form fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using PRIRADEX.bellatia.MobileClient.DependencyServices;
using PRIRADEX.bellatia.MobileClient.Extensions;
using PRIRADEX.bellatia.MobileClient.Factories;
using PRIRADEX.bellatia.MobileClient.LoadingIndicator;
using PRIRADEX.bellatia.MobileClient.Models;
using PRIRADEX.bellatia.MobileClient.Notifications;
using PRIRADEX.bellatia.MobileClient.PersistentStorage;
using PRIRADEX.bellatia.MobileClient.PersistentStorage.Models;
using PRIRADEX.bellatia.MobileClient.Registration.Enums;
using PRIRADEX.bellatia.MobileClient.Registration.Interfaces;
using PRIRADEX.bellatia.MobileClient.Services;
using PRIRADEX.bellatia.MobileClient.Properties;
using PRIRADEX.bellatia.MobileClient.Remarks;
using PRIRADEX.bellatia.MobileClient.Categories;

namespace PRIRADEX.bellatia.MobileClient.Registration
{
    public static class RegistrationManager
    {
        #region --------- delegates ---------

        /// <summary>
        /// Both events are raised with a null sender because the class is static; OnUnregister
        /// carries the id of the removed registration.
        /// </summary>
        public static event EventHandler OnRegister;
        public static event EventHandler<Guid> OnUnregister;

        #endregion --------- delegates ---------

        /// <summary>
        /// By default this delegate queries the database on every call, so its answer follows the
        /// stored statuses until another delegate is assigned.
        /// </summary>
        public static Func<bool> HasAnyCompletedRegistration { get; set; } = HasCompletedRegistration;

        /// <summary>
        /// Puts the database-backed check back after HasAnyCompletedRegistration has been replaced
        /// by another delegate.
        /// </summary>
        public static void RedetermineIsRegistered()
        {
            HasAnyCompletedRegistration = HasCompletedRegistration;
        }

        public static async Task ExecuteAutomaticRegistrations()
        {
            // The loading page is pushed at most once, and only if a shell exists, so the single
            // pop at the end matches it.
            var loadingPageSet = false;

            foreach (var remarkGroupRegistration in DatabaseFactory.CurrentDatabase().RemarkGroupRegistrations.Items)
            {
                // Only managed-configuration entries that are neither Removed nor Completed
                // qualify, and Mail entries also need a RemarkGroupId because
                // RegisterManagedDevice cannot register them without it. Entries whose server call
                // failed stay pending and match again on the next run.
                if (remarkGroupRegistration.Value.RegistrationStatus != RegistrationStatus.Removed
                    && remarkGroupRegistration.Value.RegistrationSource == RegistrationSource.ManagedConfiguration
                    && remarkGroupRegistration.Value.RegistrationStatus != RegistrationStatus.Completed
                    && (remarkGroupRegistration.Value.RegistrationMethod == RegistrationMethod.Code
                        || (remarkGroupRegistration.Value.RegistrationMethod == RegistrationMethod.Mail && remarkGroupRegistration.Value.RemarkGroupId != null)))
                {
                    if (loadingPageSet == false && ApplicationFactory.CurrentShell() != null)
                    {
                        loadingPageSet = true;

                        await ApplicationFactory.CurrentShell().Navigation.PushModalAsync(new LoadingPage() { LoadingText = Resources.RegistrationInProgress });
                    }

                    // Registrations run one after another, and each awaited call finishes before
                    // the next entry is handled.
                    await RegisterManagedDevice(remarkGroupRegistration.Value.RegistrationId);
                }
            }

            // The modal stack check skips the pop when the loading page has already been closed
            // elsewhere.
            if (loadingPageSet && ApplicationFactory.CurrentShell().Navigation.ModalStack.Any())
            {
                await ApplicationFactory.CurrentShell().Navigation.PopModalAsync();
            }
        }

        public static async Task CompleteRegistration(Guid remarkGroupId, Guid registrationId)
        {
            // Make sure that there is a RemarkGroup with the registrationId in the DB
            if (DatabaseFactory.CurrentDatabase().RemarkGroups.Items.ContainsKey(registrationId) == false)
            {
                // The placeholder, keyed by registrationId and holding remarkGroupId with empty
                // strings otherwise, makes later lookups by registrationId find a group.
                await DatabaseFactory.CurrentDatabase().RemarkGroups.Items.AddOrUpdateAsync(registrationId, new RemarkGroup(registrationId, remarkGroupId, string.Empty, string.Empty), false);
            }

            // Expects a registration entry for registrationId to exist already; nothing here
            // creates one.
            DatabaseFactory.CurrentDatabase().RemarkGroupRegistrations.Items[registrationId].RegistrationStatus = RegistrationStatus.Completed;
            DatabaseFactory.CurrentDatabase().RemarkGroupRegistrations.Items[registrationId].RegisteredOn = DateTime.UtcNow;

            // This work is not awaited, so OnRegister below can fire before categories and remarks
            // are loaded. Inside, the order is push registration, then categories, then the tag
            // service switch, then remarks.
            new Task<Task>(async () =>
           {
               await PushNotificationsManager.Register(true);

               await CategorizationManager.LoadCategories(registrationId, false);

               PushNotificationsManager.UpdateTagRegistrationService(PushNotificationTagRegistrationService.PriradexBellatiaMobileService);

               await RemarksManager.LoadRemarks(registrationId, false, false);
           }).StartAndForget();

            RaiseOnRegister();
        }

        public static async Task RemoveRegistration(Guid registrationId)
        {
            // Intune registrations also sign out of Azure AD. An unknown id skips this step but
            // still runs the rest of the cleanup.
            if (DatabaseFactory.CurrentDatabase().RemarkGroupRegistrations.Items.TryGetValue(registrationId, out var registration))
            {
                if (registration.RegistrationMethod == RegistrationMethod.Intune)
                {
                    DependencyService.Get<IAzureAdRegistration>().Logout();
                }
            }

            // This method deletes no database entries; callers set the status to Removed. Managed
            // configuration is parsed again only after OnUnregister listeners have run.
            await LocalNotificationsManager.RemoveScheduledNotificationsByRegistrationId(registrationId);

            ApplicationState.Reset();

            RaiseOnUnregister(registrationId);

            await ManagedConfiguration.Instance.Parse();
        }

        public static void ShowRegistrationInvalidInfo(List<Guid> registrationIds, string text)
        {
            // Nothing is shown for an empty list, without a shell, or while any modal page is
            // open, such as the loading page pushed by this class.
            if (registrationIds.Any() == false) return;

            var shell = ApplicationFactory.CurrentShell();

            if (shell == null || shell.Navigation.ModalStack.Any()) return;

            var invalidRegistrationsText = new StringBuilder();
            invalidRegistrationsText.Append(text);
            invalidRegistrationsText.Append(Environment.NewLine);

            var language = DatabaseFactory.CurrentDatabase().ApplicationSettings.ApplicationLanguage;

            // Every id adds a line break, but only entries that exist and are not yet Removed add
            // text, and they are marked Removed before the dialog appears. Example: one fresh id
            // whose licencee is set gives the text, a blank line, then " - <first fragment> |
            // <licencee> | <registered date>".
            foreach (var registrationId in registrationIds)
            {
                invalidRegistrationsText.Append(Environment.NewLine);

                if (DatabaseFactory.CurrentDatabase().RemarkGroupRegistrations.Items.TryGetValue(registrationId, out var remarkGroupRegistration))
                {
                    if (remarkGroupRegistration.RegistrationStatus != RegistrationStatus.Removed)
                    {
                        remarkGroupRegistration.RegistrationStatus = RegistrationStatus.Removed;

                        invalidRegistrationsText.Append(" - " + remarkGroupRegistration.RegistrationId.GetFirstFragment());

                        if (DatabaseFactory.CurrentDatabase().RemarkGroups.Items.TryGetValue(registrationId, out var remarkGroup))
                        {
                            if (string.IsNullOrWhiteSpace(remarkGroup.Licencee) == false)
                            {
                                invalidRegistrationsText.Append(" | " + remarkGroup.Licencee);
                            }
                        }

                        invalidRegistrationsText.Append(" | " + remarkGroupRegistration.RegisteredOn.ToLiteralDateTimeString(language));
                    }
                }
            }

            // Runs on the UI thread after this method has returned: the alert comes first, then a
            // loading page stays up while each id is removed on the server and locally, in list
            // order.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await ApplicationFactory.CurrentShell().DisplayAlert(Resources.Settings_Info, invalidRegistrationsText.ToString(), Resources.OK);

                await ApplicationFactory.CurrentShell().Navigation.PushModalAsync(new LoadingPage() { LoadingText = Resources.RemovingRegistrations });

                foreach (var registrationId in registrationIds)
                {
                    await MobileService.RemoveRegistration(registrationId);

                    // Unlike the text loop above, this uses the indexer and so expects every id to
                    // exist in the database.
                    DatabaseFactory.CurrentDatabase().RemarkGroupRegistrations.Items[registrationId].RegistrationStatus = RegistrationStatus.Removed;
                    await RemoveRegistration(registrationId);
                }

                if (ApplicationFactory.CurrentShell().Navigation.ModalStack.Any())
                {
                    await ApplicationFactory.CurrentShell().Navigation.PopModalAsync();
                }
            });
        }

        public static void ShowRegistrationInvalidInfo(Guid registrationId, string text)
        {
            ShowRegistrationInvalidInfo(new List<Guid>() { registrationId }, text);
        }

        #region --------- private methods ---------

        private static bool HasCompletedRegistration()
        {
            // True if at least one stored registration is Completed; false for an empty table.
            return DatabaseFactory.CurrentDatabase().RemarkGroupRegistrations.Items.Any(item => item.Value.RegistrationStatus == RegistrationStatus.Completed);
        }

        private static async Task RegisterManagedDevice(Guid registrationId)
        {
            var pendingRegistration = DatabaseFactory.CurrentDatabase().RemarkGroupRegistrations.Items[registrationId];

            // After the server call succeeds, Code registrations read the group id from the
            // RemarkGroup stored under registrationId. A server error returns early and leaves the
            // entry pending.
            if (pendingRegistration.RegistrationMethod == RegistrationMethod.Code)
            {
                if ((await MobileService.RegisterWithCode(registrationId)).HasError)
                {
                    return;
                }

                await CompleteRegistration(DatabaseFactory.CurrentDatabase().RemarkGroups.Items[registrationId].Id, registrationId);
            }
            else if (pendingRegistration.RegistrationMethod == RegistrationMethod.Mail)
            {
                // A Mail entry without a RemarkGroupId does nothing, and any other method matches
                // neither branch.
                if (pendingRegistration.RemarkGroupId.HasValue)
                {
                    if ((await MobileService.RegisterManagedDeviceForRemarkgroup(pendingRegistration.RemarkGroupId.Value, registrationId)).HasError)
                    {
                        return;
                    }

                    await CompleteRegistration(pendingRegistration.RemarkGroupId.Value, registrationId);
                }
            }
        }

        #endregion --------- private methods ---------

        #region --------- public methods ---------

        public static void RaiseOnUnregister(Guid registrationId)
        {
            OnUnregister?.Invoke(null, registrationId);
        }

        public static void RaiseOnRegister()
        {
            OnRegister?.Invoke(null, EventArgs.Empty);
        }

        #endregion --------- public methods ---------
    }

    /// <summary>
    /// Only DeviceDescription, Regions and DeviceId go through NotifyIf, which receives a
    /// changed-value test and the assignment. MailAddress and VerificationToken are plain
    /// auto-properties.
    /// </summary>
    public class ViewModel : NotifyPropertyAndLoading
    {
        public string MailAddress { get; set; }
        public string VerificationToken { get; set; }

        private string _deviceDescription;
        public string DeviceDescription
        {
            get => _deviceDescription;
            set => NotifyIf(_deviceDescription != value, () => _deviceDescription = value);
        }

        private IEnumerable<Models.Region> _regions = new List<Models.Region>();
        public IEnumerable<Models.Region> Regions
        {
            get => _regions;
            // For a List, Equals compares references, so assigning a new list with the same
            // regions still counts as a change.
            set => NotifyIf(!Equals(_regions, value), () => _regions = value);
        }

        private string _deviceId;
        public string DeviceId
        {
            get => _deviceId;
            set => NotifyIf(_deviceId != value, () => _deviceId = value);
        }
    }
}
