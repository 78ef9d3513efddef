using System.Collections.Generic;
using PRIRADEX.bellatia.MobileClient.Models;

namespace PRIRADEX.bellatia.MobileClient.Registration.List
{
    public class ViewModel : NotifyPropertyAndLoading
    {
        /// <summary>
        /// Starts as an empty list so bindings never see null before the first assignment.
        /// </summary>
        private IList<RegistrationViewModel> _registrations = new List<RegistrationViewModel>();
        public IList<RegistrationViewModel> Registrations
        {
            get => _registrations;
            // Equals compares list references, so only assigning a different list notifies; adding
            // or removing items in the same list does not.
            set => NotifyIf(!Equals(_registrations, value), () => _registrations = value);
        }

        /// <summary>
        /// Shows the "Add registration" button; it starts as true, the state the page had while no
        /// view model held this value.
        /// </summary>
        private bool _allowLogout = true;
        public bool AllowLogout
        {
            get => _allowLogout;
            set => NotifyIf(_allowLogout != value, () => _allowLogout = value);
        }
    }
}
