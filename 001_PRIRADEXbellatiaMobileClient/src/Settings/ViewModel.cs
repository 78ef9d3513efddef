/*
 * Holds one bool flag whose setter passes a change test, a store action and the property name to
 * the inherited NotifyIf.
 */
using PRIRADEX.bellatia.MobileClient.Models;

namespace PRIRADEX.bellatia.MobileClient.Settings
{
    public class ViewModel : NotifyPropertyAndLoading
    {
        private bool _hasCompletedRegistration;
        public bool HasCompletedRegistration { get => _hasCompletedRegistration;
            // Example: setting true while the field is already true passes false as the change
            // test.
            set => NotifyIf(_hasCompletedRegistration != value, () => _hasCompletedRegistration = value, nameof(HasCompletedRegistration));
        }
    }
}
