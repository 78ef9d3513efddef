using System;
using System.Globalization;
using PRIRADEX.bellatia.MobileClient.Categories.Models;
using PRIRADEX.bellatia.MobileClient.Svg;
using Xamarin.Forms;

namespace PRIRADEX.bellatia.MobileClient.Categories.Converter
{
    /// <summary>
    /// Gives the status icon of a category row: "new" for a new categorization, "modified" for an
    /// updated one, none otherwise.
    /// </summary>
    public class CategoryStatusConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is Categorization categorization))
                return null;

            if (categorization.IsNew)
                return SvgImageResourceFactory.SvgImageSourceFromEmbeddedResource("new.svg");

            return categorization.IsUpdated ? SvgImageResourceFactory.SvgImageSourceFromEmbeddedResource("mod.svg") : null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
