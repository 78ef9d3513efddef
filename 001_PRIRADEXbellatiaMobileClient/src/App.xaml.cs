/*
 * Starts the application and reacts to its lifecycle events. The constructor blocks on a
 * background task that picks the resource culture and applies the theme, then builds the shell as
 * the main page. OnStart and OnResume both mark the app as in the foreground, clear notifications
 * and parse the managed configuration, and both stop there unless a registration has been
 * completed. OnStart then hands a longer chain to a task it does not await: push registration
 * (skipped on iOS), categories, tag registration, remarks, version updates and reading
 * confirmations. OnResume reloads the database cache and the remarks, and can navigate once to the
 * unread remarks.
 */
using PRIRADEX.bellatia.MobileClient.Categories;
using PRIRADEX.bellatia.MobileClient.DependencyServices;
using PRIRADEX.bellatia.MobileClient.Essentials;
using PRIRADEX.bellatia.MobileClient.Extensions;
using PRIRADEX.bellatia.MobileClient.Factories;
using PRIRADEX.bellatia.MobileClient.Helpers;
using PRIRADEX.bellatia.MobileClient.Models;
using PRIRADEX.bellatia.MobileClient.Notifications;
using PRIRADEX.bellatia.MobileClient.PersistentStorage;
using PRIRADEX.bellatia.MobileClient.PersistentStorage.Enums;
using PRIRADEX.bellatia.MobileClient.Properties;
using PRIRADEX.bellatia.MobileClient.Registration;
using PRIRADEX.bellatia.MobileClient.Remarks;
using PRIRADEX.bellatia.MobileClient.Services;
using PRIRADEX.bellatia.MobileClient.Shell;
using PRIRADEX.bellatia.MobileClient.Themes;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

[assembly: XamlCompilation(XamlCompilationOptions.Compile)]
#pragma warning disable CS8773 // Feature ist in C# 8.0 und höher für Erstversion implizit
namespace PRIRADEX.bellatia.MobileClient
{
    public partial class App : Application
    {
        #region Instance API

        /// <summary>
        /// Wait() blocks the calling thread until the task has finished, so the culture and theme
        /// are set before AppShell is built. An exception thrown inside the task comes out of Wait
        /// wrapped in an AggregateException.
        /// </summary>
        public App()
        {
            InitializeComponent();

            //-------------------------------------------------------
            // Dispatch dependent actions to another thread
            //-------------------------------------------------------
            Task.Run(() =>
            {
                //-------------------------------------------------------
                // Application properties
                //-------------------------------------------------------
                SetUserProperties();

                //-------------------------------------------------------
                // Apply current theme
                //-------------------------------------------------------
                ThemeManager.Apply();

            }).Wait();

            //-------------------------------------------------------
            // Create application shell
            //-------------------------------------------------------
            MainPage = new AppShell();
        }

        #endregion

        #region Methods

        /// <summary>
        /// A stored language takes precedence. Only when the stored value is null, empty or
        /// whitespace is the device culture used and written back. For example, if CheckCulture
        /// returns a de-DE culture, "de" is stored and the culture itself is used for this run.
        /// </summary>
        private static void SetUserProperties()
        {
            //-----------------------------------------------------------
            // The first time application starts, device language will be
            // used to set resource culture.  This code is therefore called
            // before page is first shown.
            //-----------------------------------------------------------
            var currentCultureInfo = Localize.Instance.GetCurrentCultureInfo().CheckCulture();
            // The device culture is computed before the branch, even when the stored language
            // makes it unnecessary.
            var applicationLanguage = DatabaseFactory.CurrentDatabase().ApplicationSettings.ApplicationLanguage;

            //-----------------------------------------------------------
            // Set persistent property or obtain resource culture from settings
            // and load translated content for user interface.
            //-----------------------------------------------------------

            if (!string.IsNullOrWhiteSpace(applicationLanguage))
            {
                MobileClient.Properties.Resources.Culture = applicationLanguage.CheckCulture();
            }
            else
            {
                // Only the two-letter code is stored, so later starts take the first branch and
                // rebuild the culture from that code through CheckCulture.
                DatabaseFactory.CurrentDatabase().ApplicationSettings.ApplicationLanguage = currentCultureInfo.TwoLetterISOLanguageName;
                MobileClient.Properties.Resources.Culture = currentCultureInfo;
            }

            //-----------------------------------------------------------
            // Correct data file locations if required
            //-----------------------------------------------------------
            RemarksFileCompatibility.StartUpCheck();
        }
        
        #endregion

        #region Overrides

        /// <summary>
        /// Because this is async void, the framework regains control at the first await, and
        /// exceptions after that point do not reach any caller.
        /// </summary>
        protected override async void OnStart()
        {
            GlobalVariables.IsInForeground = true;
            Notification.Instance.Clear();
            await ManagedConfiguration.Instance.Parse();
            // Without a completed registration, all of the network and remark work below is
            // skipped.
            if (!RegistrationManager.HasAnyCompletedRegistration())
                return;

            // The async lambda is wrapped in a Task whose result is the inner task, and OnStart
            // does not wait for any of it. The steps inside still run in order, each awaited
            // before the next.
            new Task<Task>(async () =>
            {
                if (!DeviceFactory.IsIos)
                    await PushNotificationsManager.Register(false);

                // Categories are loaded before remarks and before the version loop. That loop
                // calls UpdateVersion only for registrations whose stored app version is outdated
                // and whose RegistrationId is also a key in RemarkGroups.
                await CategorizationManager.LoadCategories();
                //---------------------------------------------------------------
                // Update tag registrations to ensure notifications are sent
                //---------------------------------------------------------------
                PushNotificationsManager.UpdateTagRegistrationService(PushNotificationTagRegistrationService.PriradexBellatiaMobileService);
                //---------------------------------------------------------------
                // Load remarks for all registered devices
                //---------------------------------------------------------------
                await RemarksManager.LoadRemarks(false, false);
                //---------------------------------------------------------------
                // Update registrations stored with an outdated app version
                //---------------------------------------------------------------
                foreach (var item in DatabaseFactory.CurrentDatabase().WebServiceSettings.Items)
                    if (item.Value.StoredAppVersion.IsOutdated(EssentialsFactory.CurrentEssentials().ApplicationVersion)
                        && DatabaseFactory.CurrentDatabase().RemarkGroups.Items.ContainsKey(item.Value.RegistrationId))
                        await MobileService.UpdateVersion(item.Value.RegistrationId);

                // Confirmation status is recomputed after the remarks and version updates and
                // before SendReadingConfirmation, so the count service receives the refreshed
                // state.
                DatabaseFactory.CurrentDatabase().Remarks.UpdateRemarksConfirmationStatus();
                //---------------------------------------------------------------
                // Send confirmations to count service
                //---------------------------------------------------------------
                await CountService.SendReadingConfirmation();
            }).StartAndForget();
        }

        protected override void OnSleep()
        {
            // Only the foreground flag changes. No data is saved here.
            GlobalVariables.IsInForeground = false;
        }

        /// <summary>
        /// Like OnStart this is async void, and the awaited steps below run strictly in sequence.
        /// </summary>
        protected override async void OnResume()
        {
            //-----------------------------------------------------------------------
            // Reload application settings to ensure
            // cross platform setting values are properly set.
            //-----------------------------------------------------------------------
            await DatabaseFactory.CurrentDatabase().InitializeCache(false);
            // The cache is reinitialised before anything else runs, so the flags and registrations
            // read later reflect the persisted values.
            GlobalVariables.IsInForeground = true;
            Notification.Instance.Clear();
            await ManagedConfiguration.Instance.Parse();
            // Offline state is refreshed on every resume, even when no registration exists.
            ApplicationState.Instance.IsOffline = !EssentialsFactory.CurrentEssentials().IsOnline();
            //-----------------------------------------------------------------------
            // Do nothing if the user has no complete registration
            //-----------------------------------------------------------------------
            if (!RegistrationManager.HasAnyCompletedRegistration())
                return;
            
            // File locations are checked before LoadRemarks reads the remark data.
            RemarksFileCompatibility.StartUpCheck();
            //-----------------------------------------------------------------------
            // (Re)load data from persistent storage into cache
            //-----------------------------------------------------------------------
            await RemarksManager.LoadRemarks();
            //-----------------------------------------------------------------------
            // Open unread messages if requested
            //-----------------------------------------------------------------------
            if ((DatabaseFactory.CurrentDatabase().ApplicationSettings.Flags & ApplicationSettingsFlags.OpenUnreadMessages) != ApplicationSettingsFlags.OpenUnreadMessages)
                return;

            // Runs only when the OpenUnreadMessages bit was set. Clearing it first makes the
            // navigation a one-shot: Flags = OpenUnreadMessages | X becomes X, so the next resume
            // returns at the check above.
            DatabaseFactory.CurrentDatabase().ApplicationSettings.Flags &= ~ApplicationSettingsFlags.OpenUnreadMessages;
            // With no current shell, the null-conditional skips navigation, and GoToAsync is not
            // awaited.
            ApplicationFactory.CurrentShell()?.GoToAsync(Routes.UnreadRemarksRoute.GetAbsoluteRoute());
        }

        #endregion
    }
}
#pragma warning restore CS8773 // Feature ist in C# 8.0 und höher für Erstversion implizit
