/*
 * Creates SVG image sources through two static, replaceable delegates. By default, an embedded
 * file name is resolved to a resource path by ImageSourceFactory and passed to
 * SvgImageSource.FromFile. The empty source passes an empty string to FromFile instead.
 */
using FFImageLoading.Svg.Forms;
using FFImageLoading.Forms;
using System;
using PRIRADEX.bellatia.MobileClient.Factories;

namespace PRIRADEX.bellatia.MobileClient.Svg
{
    public static partial class SvgImageResourceFactory
    {
        #region Factory Methods

        private static IVectorImageSource CreateSvgImageSourceFromEmbeddedImage(string filename)
        {
            return ConvertToSvgImageSource(ImageSourceFactory.GetEmbeddedImagePath(filename, true));
        }

        private static IVectorImageSource CreateEmptySvgImageResource()
        {
            return ConvertToSvgImageSource(string.Empty);
        }

        /// <summary>
        /// Wraps the path (an embedded resource with the resource:// prefix) in a vector image source.
        /// </summary>
        private static IVectorImageSource ConvertToSvgImageSource(string path)
        {
            return SvgImageSource.FromFile(path);
        }

        #endregion

        #region Delegates
        /// <summary>
        /// Settable. Because the property is static, any assignment changes how every caller in the
        /// process builds sources until it is set again.
        /// </summary>
        public static Func<string, IVectorImageSource> SvgImageSourceFromEmbeddedResource { get; set; } = CreateSvgImageSourceFromEmbeddedImage;

        /// <summary>
        /// Same replaceable pattern as above. The default yields a source built from an empty path
        /// rather than null.
        /// </summary>
        public static Func<IVectorImageSource> EmptySvgImageSource { get; set; } = CreateEmptySvgImageResource;
        #endregion
    }
}
