/*
 * Holds the mail address and device description for the email registration step. Each setter
 * raises a change notification through NotifyIf only when the value actually differs.
 */
using PRIRADEX.bellatia.MobileClient.Models;

namespace PRIRADEX.bellatia.MobileClient.Registration.Email
{
    public class EnterEmailViewModel : NotifyPropertyAndLoading
    {
        private string _mailAddress;
        public string MailAddress
        {
            get => _mailAddress;
            set => NotifyIf(_mailAddress != value, () => _mailAddress = value);
        }

        private string _deviceDescription;
        public string DeviceDescription
        {
            get => _deviceDescription;
            set => NotifyIf(_deviceDescription != value, () => _deviceDescription = value);
        }

        /// <summary>
        /// Assigns the backing fields directly, so the initial values raise no change notification.
        /// </summary>
        public EnterEmailViewModel(string mailAddress, string deviceDescription)
        {
            this._mailAddress = mailAddress;
            this._deviceDescription = deviceDescription;
        }
    }
}
