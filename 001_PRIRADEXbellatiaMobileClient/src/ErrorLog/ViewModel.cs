/*
 * Exposes the list of error log entries for binding, starting from an empty list and changed by
 * replacing the whole list.
 */
using PRIRADEX.bellatia.MobileClient.ErrorLog.Models;
using PRIRADEX.bellatia.MobileClient.Models;
using System.Collections.Generic;

namespace PRIRADEX.bellatia.MobileClient.ErrorLog
{
    public class ViewModel : NotifyProperty
    {
        private IList<ErrorLogEntryModel> _logEntries = new List<ErrorLogEntryModel>();
        public IList<ErrorLogEntryModel> LogEntries
        {
            get
            {
                return _logEntries;
            }
            set
            {
                // List does not override Equals, so this compares references: adding to or
                // removing from the current list does not pass through this setter.
                NotifyIf(
                    !Equals(_logEntries, value),
                    () => _logEntries = value);
            }
        }
    }
}
