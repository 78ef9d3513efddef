/*
 * Forwards FFImageLoading log calls to CloudLogger. Debug messages are dropped, plain error
 * messages are wrapped in SvgImageHandlerException, and other errors pass through.
 */
using FFImageLoading.Helpers;
using PRIRADEX.bellatia.MobileClient.ErrorLogging;
using System;

namespace PRIRADEX.bellatia.MobileClient.Svg
{
    public class SvgErrorLogger: IMiniLogger
    {
        public void Debug(string message)
        {
        }

        public void Error(string errorMessage)
        {
            CloudLogger.LogException(new SvgImageHandlerException(errorMessage), "EC0C");
        }

        public void Error(string errorMessage, Exception ex)
        {
            // Compares exact types, so only TaskCanceledException itself is silenced and a derived
            // type is still logged.
            if (ex.GetType() == typeof(System.Threading.Tasks.TaskCanceledException))
            {
                return;
            }

            CloudLogger.LogException(ex, "3FF6");
        }
    }
}
