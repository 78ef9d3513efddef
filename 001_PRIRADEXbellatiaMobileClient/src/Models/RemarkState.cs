/*
 * Holds app-wide remarks status in one shared instance that views bind to. Each plain flag raises
 * PropertyChanged only when its value actually changes. The read-only Show properties are linked
 * to their source flags by DependsOnProperty, so a change to a flag also notifies the derived
 * property. Finishing a load marks the file as loaded once, and this keeps the loading indicator
 * on until the first load ends. Reset restores most flags, and two commands expose the update hint
 * and the registrations page.
 */
using System.Windows.Input;
using Xamarin.Forms;
using PRIRADEX.bellatia.MobileClient.Attributes;
using PRIRADEX.bellatia.MobileClient.Extensions;
using PRIRADEX.bellatia.MobileClient.Factories;
using PRIRADEX.bellatia.MobileClient.Helpers;
using static PRIRADEX.bellatia.MobileClient.Shell.Routes;

namespace PRIRADEX.bellatia.MobileClient.Models
{
    public class RemarkState : NotifyProperty
    {
        #region Fields
        private bool _hasUnreadMessages;
        private bool _isRemarksFileNotFound;
        private bool _areNewInformationAvailable;
        private bool _isRemarksFileCompatible;
        private bool _isRemarksFileLoading;
        private bool _hasRemarksFileBeenLoadedOnce;
        private bool _isRemarkHistoryRestored;
        #endregion

        #region Properties
        /// <summary>
        /// NotifyIf runs the assignment and then raises PropertyChanged under the property's own
        /// name, which CallerMemberName supplies. It does both only when the new value differs, so
        /// setting the same value does nothing.
        /// </summary>
        public bool HasUnreadMessages
        {
            get => _hasUnreadMessages;
            set => NotifyIf(_hasUnreadMessages != value, () => _hasUnreadMessages = value);
        }
        public bool IsRemarksFileNotFound
        {
            get => _isRemarksFileNotFound;
            set => NotifyIf(_isRemarksFileNotFound != value, () => _isRemarksFileNotFound = value);
        }
        public bool AreNewInformationAvailable
        {
            get => _areNewInformationAvailable;
            set => NotifyIf(_areNewInformationAvailable != value, () => _areNewInformationAvailable = value);
        }
        public bool IsRemarksFileCompatible
        {
            get => _isRemarksFileCompatible;
            set => NotifyIf(_isRemarksFileCompatible != value, () => _isRemarksFileCompatible = value);
        }
        public bool IsRemarksFileLoading
        {
            get => _isRemarksFileLoading;
            // A change to false also sets HasRemarksFileBeenLoadedOnce inside the same action. Its
            // notification therefore fires before this property's own. A change to true leaves
            // that flag alone.
            set => NotifyIf(_isRemarksFileLoading != value, () =>
            {
                _isRemarksFileLoading = value;
                if (value == false)
                {
                    HasRemarksFileBeenLoadedOnce = true;
                }
            });
        }
        /// <summary>
        /// Nothing in this class sets it back to false, not even Reset, so once a load has ended it
        /// stays true.
        /// </summary>
        public bool HasRemarksFileBeenLoadedOnce
        {
            get => _hasRemarksFileBeenLoadedOnce;
            set => NotifyIf(_hasRemarksFileBeenLoadedOnce != value, () => _hasRemarksFileBeenLoadedOnce = value);
        }
        public bool IsRemarkHistoryRestored
        {
            get => _isRemarkHistoryRestored;
            set => NotifyIf(_isRemarkHistoryRestored != value, () => _isRemarkHistoryRestored = value);
        }

        [DependsOnProperty(nameof(IsRemarksFileNotFound))]
        public bool ShowIsRemarksFileNotFoundStatus => IsRemarksFileNotFound;

        /// <summary>
        /// Example: before any load, both flags are false, so this gives false || true = true and
        /// the indicator shows from the start. After the first load ends, it follows
        /// IsRemarksFileLoading alone.
        /// </summary>
        [DependsOnProperty(nameof(IsRemarksFileLoading))]
        [DependsOnProperty(nameof(HasRemarksFileBeenLoadedOnce))]
        public bool ShowRemarksFileLoadingIndicator => IsRemarksFileLoading || !HasRemarksFileBeenLoadedOnce;

        /// <summary>
        /// Starts true because the backing field defaults to false, so the history indicator shows
        /// until IsRemarkHistoryRestored is set.
        /// </summary>
        [DependsOnProperty(nameof(IsRemarkHistoryRestored))]
        public bool ShowRemarksHistoryLoadingIndicator => !IsRemarkHistoryRestored;
        public ICommand IsRemarksFileCompatibleCommand { get; }
        public ICommand IsRemarksFileNotFoundCommand { get; }

        #endregion
        #region Constructors
        /// <summary>
        /// Private, so Instance stays the only object. The base constructor has already registered
        /// the DependsOnProperty links before the commands are built here.
        /// </summary>
        private RemarkState()
        {
            IsRemarksFileCompatibleCommand = new Command(IsRemarksFileCompatibleCommandAction);
            IsRemarksFileNotFoundCommand = new Command(IsRemarksFileNotFoundCommandAction);
        }
        #endregion

        /// <summary>
        /// IsRemarksFileCompatible goes to true, although its field starts as false.
        /// HasRemarksFileBeenLoadedOnce and IsRemarkHistoryRestored are left as they are. If a load
        /// was in progress, clearing IsRemarksFileLoading also marks the file as loaded once.
        /// </summary>
        public static void Reset()
        {
            Instance.HasUnreadMessages = false;
            Instance.IsRemarksFileNotFound = false;
            Instance.AreNewInformationAvailable = false;
            Instance.IsRemarksFileCompatible = true;
            Instance.IsRemarksFileLoading = false;
        }

        #region Private Methods
        private static void IsRemarksFileCompatibleCommandAction()
        {
            Helper.ShowUpdateInfo();
        }

        /// <summary>
        /// Being async void, it cannot hand a failure back to the command. Navigation errors are
        /// therefore caught here and sent to the cloud logger with their code.
        /// </summary>
        private static async void IsRemarksFileNotFoundCommandAction()
        {
            try
            {
                await ApplicationFactory.CurrentShell().GoToAsync(RegistrationsRoute.GetAbsoluteRoute());
            }
            catch (System.Exception exception)
            {
                ErrorLogging.CloudLogger.LogException(exception, "5A4E");
            }
        }

        #endregion


        #region Static

        /// <summary>
        /// Built once by the static initializer; all callers, Reset included, work on this single
        /// object.
        /// </summary>
        public static RemarkState Instance { get; } = new RemarkState();
        #endregion
    }
}
