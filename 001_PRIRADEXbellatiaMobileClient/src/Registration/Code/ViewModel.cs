/*
 * Holds a code, a device description and an error message; each property setter hands NotifyIf an
 * inequality test and an assignment rather than writing its field itself.
 */
using PRIRADEX.bellatia.MobileClient.Models;

namespace PRIRADEX.bellatia.MobileClient.Registration.Code
{
    public class ViewModel : NotifyPropertyAndLoading
    {
        string _code;
        string _deviceDescription;
        string _errorMessage;

        public string Code
        {
            get { return _code; }
            set
            {
                // String != compares contents, so assigning an equal string passes false to
                // NotifyIf.
                NotifyIf(_code != value,
                         () => _code = value);
            }
        }

        public string DeviceDescription
        {
            get { return _deviceDescription; }
            set
            {
                NotifyIf(_deviceDescription != value,
                         () => _deviceDescription = value);
            }
        }

        public string ErrorMessage
        {
            get { return _errorMessage; }
            set
            {
                NotifyIf(_errorMessage != value,
                         () => _errorMessage = value);
            }
        }

        public ViewModel(string code, string deviceDescription)
        {
            // Fields are written directly, so construction does not go through NotifyIf;
            // ErrorMessage starts null.
            _code = code;
            _deviceDescription = deviceDescription;
        }
    }
}
