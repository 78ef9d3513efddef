/*
 * Plain data holder for one log line: level, time, caller id, app version, and the exception's
 * type, message and serialized text.
 */
using System;

namespace PRIRADEX.bellatia.MobileClient.ErrorLogging.Models
{
    public class LogEntry
    {
        public LogLevel Level { get; set; }
        public DateTime Time { get; set; }
        public string PriradexId { get; set; }
        public string AppVersion { get; set; }
        public string ExceptionType { get; set; }
        public string ExceptionMessage { get; set; }
        public string ExceptionObject { get; set; }
    }
}
