/*
 * Holds one shared record of whether new, updated or deleted categories are pending, plus a
 * command that opens the category page. Initialize can only raise the three flags and Reset clears
 * them. HasChangedCategorization and the status text are computed from those flags on each read.
 * The DependsOnProperty attributes name the properties each computed value follows.
 */
using System.Windows.Input;
using PRIRADEX.bellatia.MobileClient.Attributes;
using PRIRADEX.bellatia.MobileClient.Factories;
using PRIRADEX.bellatia.MobileClient.Properties;
using static PRIRADEX.bellatia.MobileClient.Shell.Routes;
using Xamarin.Forms;

namespace PRIRADEX.bellatia.MobileClient.Models
{
    public class CategorizationState : NotifyPropertyAndLoading
    {
        private static readonly CategorizationState _instance = new CategorizationState();

        private bool _hasNewCategorization;

        private bool _hasUpdatedCategorization;

        private bool _hasDeletedCategorization;

        private CategorizationState()
        {
            // The command targets a static method, so its action does not depend on which instance
            // stores it.
            HasCategorizationActualizationCommand = new Command(HasCategorizationActualizationCommandAction);
        }

        public bool HasNewCategorization
        {
            get { return _hasNewCategorization; }
            set { NotifyIf(_hasNewCategorization != value, () => { _hasNewCategorization = value; }, nameof(HasNewCategorization)); }
        }

        public bool HasUpdatedCategorization
        {
            get { return _hasUpdatedCategorization; }
            set { NotifyIf(_hasUpdatedCategorization != value, () => { _hasUpdatedCategorization = value; }, nameof(HasUpdatedCategorization)); }
        }

        public bool HasDeletedCategorization
        {
            get { return _hasDeletedCategorization; }
            set { NotifyIf(_hasDeletedCategorization != value, () => { _hasDeletedCategorization = value; }, nameof(HasDeletedCategorization)); }
        }

        [DependsOnProperty(nameof(HasNewCategorization))]
        [DependsOnProperty(nameof(HasUpdatedCategorization))]
        [DependsOnProperty(nameof(HasDeletedCategorization))]
        public bool HasChangedCategorization => HasNewCategorization || HasUpdatedCategorization || HasDeletedCategorization;

        /// <summary>
        /// Only the new flag selects the first text. With new false and only deleted true, the
        /// result is still UpdatedCategoriesAvailable, and the same text is returned when no flag
        /// is set.
        /// </summary>
        [DependsOnProperty(nameof(HasNewCategorization))]
        [DependsOnProperty(nameof(HasUpdatedCategorization))]
        [DependsOnProperty(nameof(HasDeletedCategorization))]
        [DependsOnProperty("Translator")]
        public string ChangedCategorizationStatusText => HasNewCategorization
            ? Resources.NewCategoriesAvailable : Resources.UpdatedCategoriesAvailable;

        public ICommand HasCategorizationActualizationCommand { get; }

        public static void Initialize(bool hasNewCategorizations, bool hasUpdatedCategorizations, bool hasDeletedCategorizations)
        {
            // Each flag is ORed with its current value, so a call can set a flag but never clear
            // it. For example, with HasNewCategorization true, passing false leaves it true until
            // Reset.
            Instance.HasNewCategorization = Instance.HasNewCategorization || hasNewCategorizations;
            Instance.HasUpdatedCategorization = Instance.HasUpdatedCategorization || hasUpdatedCategorizations;
            Instance.HasDeletedCategorization = Instance.HasDeletedCategorization || hasDeletedCategorizations;
        }

        public static void Reset()
        {
            Instance.HasNewCategorization = false;
            Instance.HasUpdatedCategorization = false;
            Instance.HasDeletedCategorization = false;
        }

        private static void HasCategorizationActualizationCommandAction()
        {
            // The navigation task is discarded, so the command returns before navigation finishes
            // and nothing here awaits or observes its outcome.
            _ = ApplicationFactory.CurrentShell().GoToAsync(CategoryRoute.GetAbsoluteRoute());
        }

        public static CategorizationState Instance => _instance;
    }
}
