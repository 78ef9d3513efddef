// Stand-in for FFImageLoading.Forms and FFImageLoading.Svg.Forms: the cached image views and the
// SVG image source. Not the real library. The views are plain Xamarin.Forms views that draw
// nothing; they hold the properties the app sets.
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    public interface IVectorImageSource
    {
    }

    public class CachedImage : View
    {
        #region Bindable properties

        public static readonly BindableProperty SourceProperty =
            BindableProperty.Create(nameof(Source), typeof(ImageSource), typeof(CachedImage));

        public static readonly BindableProperty AspectProperty =
            BindableProperty.Create(nameof(Aspect), typeof(Aspect), typeof(CachedImage), Aspect.AspectFit);

        public static readonly BindableProperty DownsampleWidthProperty =
            BindableProperty.Create(nameof(DownsampleWidth), typeof(double), typeof(CachedImage), 0d);

        public static readonly BindableProperty DownsampleHeightProperty =
            BindableProperty.Create(nameof(DownsampleHeight), typeof(double), typeof(CachedImage), 0d);

        public static readonly BindableProperty DownsampleToViewSizeProperty =
            BindableProperty.Create(nameof(DownsampleToViewSize), typeof(bool), typeof(CachedImage), false);

        public static readonly BindableProperty DownsampleUseDipUnitsProperty =
            BindableProperty.Create(nameof(DownsampleUseDipUnits), typeof(bool), typeof(CachedImage), false);

        #endregion

        public ImageSource Source
        {
            get => (ImageSource)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        public Aspect Aspect
        {
            get => (Aspect)GetValue(AspectProperty);
            set => SetValue(AspectProperty, value);
        }

        public double DownsampleWidth
        {
            get => (double)GetValue(DownsampleWidthProperty);
            set => SetValue(DownsampleWidthProperty, value);
        }

        public double DownsampleHeight
        {
            get => (double)GetValue(DownsampleHeightProperty);
            set => SetValue(DownsampleHeightProperty, value);
        }

        public bool DownsampleToViewSize
        {
            get => (bool)GetValue(DownsampleToViewSizeProperty);
            set => SetValue(DownsampleToViewSizeProperty, value);
        }

        public bool DownsampleUseDipUnits
        {
            get => (bool)GetValue(DownsampleUseDipUnitsProperty);
            set => SetValue(DownsampleUseDipUnitsProperty, value);
        }
    }
}

namespace FFImageLoading.Forms.Platform
{
    public static class CachedImageRenderer
    {
        /// <summary>
        /// The views draw nothing, so there is no renderer to register.
        /// </summary>
        public static void Init(bool? enableFastRenderer)
        {
        }
    }
}

namespace FFImageLoading.Svg.Forms
{
    public class SvgCachedImage : FFImageLoading.Forms.CachedImage
    {
    }

    /// <summary>
    /// An SVG named by its file path; "resource://" followed by a resource name names an embedded
    /// resource.
    /// </summary>
    public class SvgImageSource : ImageSource, FFImageLoading.Forms.IVectorImageSource
    {
        public string File { get; private set; }

        public override bool IsEmpty => string.IsNullOrEmpty(File);

        public static new SvgImageSource FromFile(string file)
        {
            return new SvgImageSource { File = file };
        }
    }
}
