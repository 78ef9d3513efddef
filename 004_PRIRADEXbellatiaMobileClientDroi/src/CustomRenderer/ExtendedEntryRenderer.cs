/*
 * Tints the underline of an ExtendedEntry's native Android text field with the element's
 * AccentColor, and reapplies it after every property change of the Forms element.
 */
using System.ComponentModel;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;
using PRIRADEX.bellatia.MobileClient.Controls;
using PRIRADEX.bellatia.MobileClient.Droid.Service.CustomRenderer;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(PRIRADEX.bellatia.MobileClient.Controls.ExtendedEntry), typeof(PRIRADEX.bellatia.MobileClient.Droid.Service.CustomRenderer.ExtendedEntryRenderer))]
namespace PRIRADEX.bellatia.MobileClient.Droid.Service.CustomRenderer
{
    public class ExtendedEntryRenderer : EntryRenderer
    {
        public ExtendedEntryRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The base renderer runs first so the native Control is up to date before the tint is
            // laid over it.
            base.OnElementPropertyChanged(sender, e);
            
            var view = (ExtendedEntry) Element;

            // API 21 and later take a tint list on the background. Older versions get a SrcAtop
            // color filter, which paints the accent over the drawable's own pixels.
            if ((int)Build.VERSION.SdkInt >= 21)
            {
                Control.BackgroundTintList = ColorStateList.ValueOf(view.AccentColor.ToAndroid());
                return;
            }

            Control.Background.SetColorFilter(view.AccentColor.ToAndroid(), PorterDuff.Mode.SrcAtop);
        }
    }
}
