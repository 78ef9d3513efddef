/*
 * Formats a DateTime as friendly local text: a word for today, yesterday or tomorrow plus the
 * short time, and otherwise the general short date and time. The parameterless overload reads the
 * stored application language and passes it on. The second overload turns that code into a culture
 * and hands each format string to GetLocalString, which falls back to the stored application
 * language when formatting fails.
 */
using System;
using System.Globalization;
using PRIRADEX.bellatia.MobileClient.PersistentStorage;
using PRIRADEX.bellatia.MobileClient.Properties;

namespace PRIRADEX.bellatia.MobileClient.Extensions
{
    public static class DateTimeExtensions
    {
        public static string ToLiteralDateTimeString(this DateTime dateTime)
        {
            var languageRegionCode = DatabaseFactory.CurrentDatabase().ApplicationSettings.ApplicationLanguage;

            return dateTime.ToLiteralDateTimeString(languageRegionCode);
        }

        public static string ToLiteralDateTimeString(this DateTime dateTime, string languageRegionCode)
        {
            CultureInfo cultureInfo = null;
            // The value "default", or any code CultureInfo rejects, leaves the culture null, so
            // ToString formats with the thread's current culture.
            if (languageRegionCode != "default")
                try
                {
                    cultureInfo = new CultureInfo(languageRegionCode);
                }
                catch
                {
                    // ignored
                }

            // Today, yesterday and tomorrow show a word plus the short time; other days use the
            // general date and short time. The day is compared after local-time conversion, as
            // is the time shown.
            var localDate = dateTime.ToLocalTime().Date;
            if (localDate == DateTime.Today.Date)
                return Resources.DateTime_Today + " " + GetLocalString(dateTime, "t", cultureInfo);

            if (localDate == DateTime.Today.AddDays(-1).Date)
                return Resources.DateTime_Yesterday + " " + GetLocalString(dateTime, "t", cultureInfo);

            if (localDate == DateTime.Today.AddDays(1).Date)
                return Resources.DateTime_Tomorrow + " " + GetLocalString(dateTime, "t", cultureInfo);

            return GetLocalString(dateTime, "g", cultureInfo);
        }

        /// <summary>
        /// Converts to local time before formatting. If ToString throws, it retries once with a
        /// culture built from the stored application language, and an exception there is not
        /// caught.
        /// </summary>
        private static string GetLocalString(DateTime dateTime, string format, IFormatProvider cultureInfo)
        {
            try
            {
                return dateTime.ToLocalTime().ToString(format, cultureInfo);
            }
            catch
            {
                var languageRegionCode =
                    new CultureInfo(DatabaseFactory.CurrentDatabase().ApplicationSettings.ApplicationLanguage);

                return dateTime.ToLocalTime().ToString(format, languageRegionCode);
            }
        }
    }
}
