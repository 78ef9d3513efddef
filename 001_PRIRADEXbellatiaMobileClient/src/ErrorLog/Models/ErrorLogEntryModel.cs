/*
 * Holds one error log entry for display: the exception details, time and id are set once in the
 * constructor, and ShowItemOptions is the only property whose setter goes through NotifyIf.
 */
using PRIRADEX.bellatia.MobileClient.Models;
using System;

namespace PRIRADEX.bellatia.MobileClient.ErrorLog.Models
{
    public class ErrorLogEntryModel: NotifyProperty
    {
        public Guid Id { get; set; }
        public string ExceptionMessage { get; set; }
        public DateTime Time { get; set; }
        public string PriradexId { get; set; }
        public string ExceptionType { get; set; }

        private bool _showItemOptions = false;
        /// <summary>
        /// The backing field starts false, so every new entry begins with its options hidden.
        /// </summary>
        public bool ShowItemOptions {
            get
            {
                return _showItemOptions;
            }
            set
            {
                // The inequality test is passed to NotifyIf with the assignment, so setting the
                // value it already holds does not count as a change.
                NotifyIf(
                    _showItemOptions != value,
                    () => _showItemOptions = value);
            }
        }

        /// <summary>
        /// The constructor copies its arguments unchanged, with no null checks.
        /// </summary>
        public ErrorLogEntryModel(Guid id, string exceptionMessage, DateTime time, string priradexId, 
            string exceptionType)
        {
            Id = id;
            ExceptionMessage = exceptionMessage;
            Time = time;
            PriradexId = priradexId;
            ExceptionType = exceptionType;
        }
    }
}
