/*
 * Inverts a bool in both directions for XAML bindings, so a two-way binding round-trips the value.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace PRIRADEX.bellatia.MobileClient.Converter
{
    /// <summary>
    /// Negates a bool value used for XAML bindings.
    /// </summary>
    public class NegateBoolConverter:IValueConverter
    {
        public object Convert(object value, Type targetType,object parameter, CultureInfo culture) 
        {
            // The unboxing cast throws for null or any value that is not a bool.
            return !(bool) value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Same inversion back, so true becomes false and then true again.
            return !(bool) value;
        }
    }
}
