/*
 * Flattens text for one-line display in lists: IgnoreLineBreakConverter replaces each
 * Environment.NewLine with a space, and IgnoreFormattingConverter runs that step first and then
 * strips markdown through RemoveMarkdowns. Both treat null or non-string input as an empty string,
 * and both are one-way, since ConvertBack throws.
 */
using System;
using System.Globalization;
using PRIRADEX.bellatia.MobileClient.Extensions;
using Xamarin.Forms;

namespace PRIRADEX.bellatia.MobileClient.Converter
{
    /// <summary>
    /// Converter to ignore remark formatting to show simple descriptions in lists
    /// </summary>
    public class IgnoreFormattingConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The line-break converter keeps no state, so making a new one on each call changes
            // nothing in the result.
            var lineBreakConverter = new IgnoreLineBreakConverter();
            var title = value as string ?? string.Empty;
            // The markdown step receives the already flattened string, never the raw value.
            title = (string) lineBreakConverter.Convert(title, targetType, parameter, culture);
            return title.RemoveMarkdowns();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Converter to ignore new lines in text
    /// </summary>
    public class IgnoreLineBreakConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only the exact Environment.NewLine sequence is replaced; breaks written in another
            // convention stay in the text.
            return (value as string ?? string.Empty).Replace(Environment.NewLine," ");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
