/*
 * Sends an exception to the App Center crash service, tagged with the caller's id as CustomID, but
 * only when the app is online and the stored SendErrorLogs setting is on. The local log gets a
 * warning-level entry whatever the connectivity or setting. SetLoggerStatus switches the crash
 * service and that setting together.
 */
using PRIRADEX.bellatia.MobileClient.Models;
using PRIRADEX.bellatia.MobileClient.PersistentStorage;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AppCenter.Crashes;

namespace PRIRADEX.bellatia.MobileClient.ErrorLogging
{
    public static class CloudLogger
    {
        public static void LogException(Exception exception, string priradexId)
        {
            if (!ApplicationState.Instance.IsOffline)
            {
                if (DatabaseFactory.CurrentDatabase().ApplicationSettings.SendErrorLogs)
                {
                    Crashes.TrackError(exception, new Dictionary<string, string> { { "CustomID", priradexId } });
                }
            }

            LocalLogger.LogError(exception, DateTime.UtcNow, priradexId, Models.LogLevel.Warning);
        }

        public static async Task SetLoggerStatus(bool status)
        {
            await Crashes.SetEnabledAsync(status);

            DatabaseFactory.CurrentDatabase().ApplicationSettings.SendErrorLogs = status;
        }
    }
}
