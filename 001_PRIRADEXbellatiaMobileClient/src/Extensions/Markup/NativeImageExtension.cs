/*
 * XAML markup extension whose value comes from passing FileName to
 * ImageSourceFactory.GetNativeImagePath. Because of ContentProperty, the file name can be given in
 * XAML without naming the property.
 */
using PRIRADEX.bellatia.MobileClient.Factories;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PRIRADEX.bellatia.MobileClient.Extensions.Markup
{
    [ContentProperty(nameof(FileName))]
    public class NativeImageExtension : IMarkupExtension
    {
        public string FileName { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            // A null FileName is passed on unchanged, with no check here.
            return ImageSourceFactory.GetNativeImagePath(FileName);
        }
    }
}
