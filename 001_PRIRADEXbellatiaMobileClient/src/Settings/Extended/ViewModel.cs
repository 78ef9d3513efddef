using PRIRADEX.bellatia.MobileClient.Models;

namespace PRIRADEX.bellatia.MobileClient.Settings.Extended
{

    /// <summary>
    /// Screen model for crash-report consent; both flags start false, so reporting and changing it
    /// are off until set.
    /// </summary>
    public class ViewModel : NotifyProperty
    {

        #region Properties

        // flag indicates to report crashes to App Center
        bool _allowSendingCrashReports;

        // flag indicates to user can change flag of report crashes to App Center
        bool _allowChangeSendingCrashReports;

        // flag indicates to report crashes to App Center
        public bool AllowSendingCrashReports
        {
            get { return _allowSendingCrashReports; }
            // The backing field is assigned only when the value differs, so assigning the current
            // value raises no change notification.
            set { NotifyIf(!Equals(_allowSendingCrashReports, value), () => _allowSendingCrashReports = value); }
        }
            
        // flag indicates to user can change flag of report crashes to App Center
        public bool AllowChangeSendingCrashReports
        {
            get { return _allowChangeSendingCrashReports; }
            // Same rule as above: repeated assignment of an equal value is ignored by NotifyIf.
            set { NotifyIf(!Equals(_allowChangeSendingCrashReports, value), () => _allowChangeSendingCrashReports = value); }
        }

        #endregion

    }

}
