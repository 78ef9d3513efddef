/*
 * XAML markup extension that turns its FileName, settable as content, into an image source. It
 * does this by invoking the settable SVG factory delegate each time the value is provided.
 */
using PRIRADEX.bellatia.MobileClient.Svg;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PRIRADEX.bellatia.MobileClient.Extensions.Markup
{
    [ContentProperty("FileName")]
    public class EmbeddedSvgImageExtension : IMarkupExtension
    {
        public string FileName { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            return SvgImageResourceFactory.SvgImageSourceFromEmbeddedResource.Invoke(FileName);
        }
    }
}
