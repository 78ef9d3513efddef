/*
 * Maps an int count to a bool for bindings: true when the value is the int 0, inverted when any
 * converter parameter is given; ConvertBack maps the bool back to 0 or 1 under the same rule.
 */
using System;
using System.Globalization;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace PRIRADEX.bellatia.MobileClient.Converter
{
    /// <summary>
    /// Converts the specified value to true if it is 0, otherwise false.
    /// </summary>
    public class IsCountZeroConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null or any non-int value, such as a boxed long, counts as non-zero.
            var isZero = value is int i && i == 0;
            return parameter == null ? isZero : !isZero;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (parameter == null)
            {
                // Only 0 or 1 comes back, so a count such as 5 is not restored.
                return (bool) value ? 0 : 1;    
            }
            else
            {
                return (bool) value ? 1 : 0;
            }
        }
    }
}
