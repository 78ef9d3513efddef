/*
 * Stores an exception as a new entry in the local database's error log. Each entry holds the time,
 * the caller's id, the app version, the exception's type name and message, and a serialized form
 * of the exception. The two-argument overload uses the current UTC time and Error level, while
 * CloudLogger calls the full overload with Warning.
 */
using PRIRADEX.bellatia.MobileClient.Essentials;
using PRIRADEX.bellatia.MobileClient.ErrorLogging.Models;
using PRIRADEX.bellatia.MobileClient.PersistentStorage;
using PRIRADEX.bellatia.MobileClient.PersistentStorage.Models;
using Newtonsoft.Json;
using System;

namespace PRIRADEX.bellatia.MobileClient.ErrorLogging
{
    public static class LocalLogger
    {
        public static void LogError(Exception exception, string priradexId)
        {
            LogError(exception, DateTime.UtcNow, priradexId, LogLevel.Error);
        }

        public static void LogError(Exception exception, DateTime errorTime, string priradexId, LogLevel logLevel)
        {
            string exceptionSuffix;

            // If JSON serialization of the exception throws, its ToString text is stored instead,
            // so the entry is still written.
            try
            {
                exceptionSuffix = JsonConvert.SerializeObject(exception);
            }
            catch
            {
                exceptionSuffix = exception.ToString();
            }

            // Each call writes under a fresh key, so identical errors are kept as separate
            // entries.
            var id = Guid.NewGuid();

            DatabaseFactory.CurrentDatabase().ErrorLog.Items.AddOrUpdate(
                id,
                new ErrorLogEntry(
                        id,
                        logLevel,
                        errorTime,
                        priradexId,
                        EssentialsFactory.CurrentEssentials().ApplicationVersion,
                        exception.GetType().Name,
                        exception.Message,
                        exceptionSuffix));
        }
    }
}
