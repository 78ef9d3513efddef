/*
 * Lets a Xamarin.Forms binding show a DateTime as text by formatting it with the
 * ToLiteralDateTimeString extension; converting back is not supported.
 */
using PRIRADEX.bellatia.MobileClient.Extensions;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace PRIRADEX.bellatia.MobileClient.ErrorLog.Converter
{
    public class LiteralDateTimeConverter: IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null, or a value of any other type, is not a DateTime and falls through to the empty
            // string.
            if (value is DateTime)
            {
                DateTime dateTime = (DateTime)value;
                return dateTime.ToLiteralDateTimeString();
            }
            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way only: a TwoWay binding that pushes text back through this converter throws
            // here.
            throw new NotSupportedException();
        }
    }
}
