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
    }
}
