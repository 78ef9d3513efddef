// Stand-in for Mono.Android (Java.Util): Locale from the current UI culture and a Calendar in local
// time. Not the real platform.
using System;
using System.Globalization;

namespace Java.Util
{
    #region Locale

    public sealed class Locale : Lang.Object
    {
        private Locale(string language, string country)
        {
            Language = language;
            Country = country;
        }

        /// <summary>The device's locale: CultureInfo.CurrentUICulture (the invariant culture counts as English).</summary>
        public static Locale Default
        {
            get
            {
                var culture = CultureInfo.CurrentUICulture;
                if (string.IsNullOrEmpty(culture.Name))
                {
                    return new Locale("en", string.Empty);
                }

                var parts = culture.Name.Split('-');
                var country = parts.Length > 1 && parts[parts.Length - 1].Length == 2 ? parts[parts.Length - 1].ToUpperInvariant() : string.Empty;
                return new Locale(culture.TwoLetterISOLanguageName, country);
            }
        }

        public string Language { get; }

        public string Country { get; }

        /// <summary>"ll_CC", or "ll" without a country.</summary>
        public override string ToString() => Country.Length == 0 ? Language : Language + "_" + Country;
    }

    #endregion

    #region Calendar

    /// <summary>A point in time read and set through local-time fields (month 0-based, as in Java).</summary>
    public class Calendar : Lang.Object
    {
        private long _millis = Lang.JavaSystem.CurrentTimeMillis();

        private Calendar()
        {
        }

        public static Calendar Instance => new Calendar();

        public long TimeInMillis
        {
            get => _millis;
            set => _millis = value;
        }

        /// <summary>Sets the local date and time fields; the milliseconds are kept.</summary>
        public void Set(int year, int month, int date, int hourOfDay, int minute, int second)
        {
            var local = DateTimeOffset.FromUnixTimeMilliseconds(_millis).ToLocalTime();
            var fields = new DateTime(year, 1, 1, 0, 0, 0, DateTimeKind.Unspecified)
                .AddMonths(month).AddDays(date - 1).AddHours(hourOfDay).AddMinutes(minute).AddSeconds(second)
                .AddMilliseconds(local.Millisecond);
            _millis = new DateTimeOffset(fields, TimeZoneInfo.Local.GetUtcOffset(fields)).ToUnixTimeMilliseconds();
        }
    }

    #endregion
}
