/*
 * XAML markup extension that resolves its Source string, settable as content, to an image source
 * through ImageSourceFactory.FromResource.
 */
using PRIRADEX.bellatia.MobileClient.Factories;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PRIRADEX.bellatia.MobileClient.Extensions.Markup
{
    [ContentProperty("Source")]
    public class ImageResourceExtension : IMarkupExtension
    {
        public string Source { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            return ImageSourceFactory.FromResource(Source);
        }
    }
}
