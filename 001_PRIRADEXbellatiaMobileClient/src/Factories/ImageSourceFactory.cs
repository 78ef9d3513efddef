/*
 * Builds image paths and ImageSource objects. Embedded images are addressed under the shared
 * resource base path in this assembly, and native images by bare file name. Icons are glyphs of
 * the Material font family.
 */
using System.Linq;
using System.Reflection;
using Xamarin.Forms;

namespace PRIRADEX.bellatia.MobileClient.Factories
{
    public static class ImageSourceFactory
    {
        private static readonly Assembly ExecutingAssembly = typeof(ImageSourceFactory).GetTypeInfo().Assembly;

        /// <summary>
        /// Computed once, at type initialization, from the OnPlatform entry whose first platform
        /// name equals Device.RuntimePlatform. It is null when no application exists yet, when the
        /// resource is not OnPlatform&lt;string&gt;, or when no platform matches.
        /// </summary>
        public static string MaterialFontFamily { get; } = 
            (ApplicationFactory.CurrentApplication()?.Resources["MaterialFontFamily"] as OnPlatform<string>)?.Platforms
                .FirstOrDefault(p => p.Platform[0] == Device.RuntimePlatform)?.Value as string;

        public static ImageSource FromResource(string imagename)
        {
            return ImageSource.FromResource(Constants.EmbeddedResourceBasePath + imagename, ExecutingAssembly);
        }

        /// <summary>
        /// For example, "a.svg" yields the base path plus "a.svg"; with addResourcesPrefix true,
        /// the SVG resource prefix goes in front.
        /// </summary>
        public static string GetEmbeddedImagePath(string fileName, bool addResourcesPrefix)
        {
            var complete = Constants.EmbeddedResourceBasePath + fileName;

            if (!addResourcesPrefix)
                return complete;

            return Constants.SvgEmbeddedResourcePrefix + complete;
        }

        /// <summary>
        /// An image of the platform's own resources is found by its file name.
        /// </summary>
        public static string GetNativeImagePath(string fileName)
        {
            return fileName;
        }

        public static ImageSource GetImageSourceFromMaterialFont(string glyph)
        {
            return GetImageSourceFromMaterialFont(glyph, Color.Transparent);
        }

        public static ImageSource GetImageSourceFromMaterialFont(string glyph, Color color)
        {
            var fontImageSource = new FontImageSource
            {
                FontFamily = MaterialFontFamily,
                Glyph = glyph
            };

            // Transparent means no colour is set, so the font image keeps its default colour.
            if (color != Color.Transparent)
                fontImageSource.Color = color;

            return fontImageSource;
        }
    }
}
