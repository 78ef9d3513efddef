/*
 * Shows an ExtendedLabel as HTML when its IsHtmlText flag is set, and makes each link open through
 * the shared essentials service. On every property change the text is parsed again, and each
 * URLSpan is swapped for a MyClickableSpan over the same range. The result is written to the
 * native TextView together with a link movement method. Labels without the flag keep whatever the
 * base renderer drew.
 */
using System;
using System.ComponentModel;
using Android.Content;
using Android.OS;
using Android.Text;
using Android.Text.Style;
using Android.Views;
using Android.Widget;
using PRIRADEX.bellatia.MobileClient.Controls;
using PRIRADEX.bellatia.MobileClient.Droid.Service.CustomRenderer;
using PRIRADEX.bellatia.MobileClient.Essentials;
using Java.Lang;
using Xamarin.Forms.Platform.Android;

using Object = Java.Lang.Object;

[assembly: Xamarin.Forms.ExportRenderer(typeof(PRIRADEX.bellatia.MobileClient.Controls.ExtendedLabel), typeof(PRIRADEX.bellatia.MobileClient.Droid.Service.CustomRenderer.ExtendedLabelCustomRenderer))]
namespace PRIRADEX.bellatia.MobileClient.Droid.Service.CustomRenderer
{
    public class ExtendedLabelCustomRenderer : LabelRenderer
    {
        public ExtendedLabelCustomRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            var view = (ExtendedLabel)Element;
            var control = Control;
            
            UpdateUi(view, control);
        }

        private static void UpdateUi(ExtendedLabel view, TextView control)
        {
            if (view.IsHtmlText)
            {
                // Null text becomes empty, so parsing never sees null.
                var content = view.Text ?? string.Empty;
                // API 24 and later need the overload with flags, here using compact mode. Older
                // versions use the single-argument form.
                var htmlString = (int)Build.VERSION.SdkInt >= 24 ? Html.FromHtml(content, FromHtmlOptions.ModeCompact) : Html.FromHtml(content);
                
                var strBuilder = new SpannableStringBuilder(htmlString);
                var spans = strBuilder.GetSpans(0, htmlString.Length(), Class.FromType(typeof(URLSpan)));
                foreach (var o in spans)
                {
                    MakeLinkClickable(strBuilder, (URLSpan)o);
                }

                control.SetText(strBuilder, TextView.BufferType.Spannable);
                // Without LinkMovementMethod the clickable spans would be drawn but would ignore
                // taps.
                control.MovementMethod = Android.Text.Method.LinkMovementMethod.Instance;
            }
        }

        private static void MakeLinkClickable(ISpannable strBuilder, URLSpan span)
        {
            var start = strBuilder.GetSpanStart(span);
            var end = strBuilder.GetSpanEnd(span);
            var flags = strBuilder.GetSpanFlags(span);

            var clickable = new MyClickableSpan(span);
            
            // The new span takes the old span's start, end and flags, so a link covering
            // characters 5 to 12 still covers 5 to 12. Only after that is the URLSpan removed.
            strBuilder.SetSpan(clickable, start, end, flags);
            strBuilder.RemoveSpan(span);
        }

        private class MyClickableSpan : ClickableSpan
        {
            private readonly URLSpan _span;

            public MyClickableSpan(URLSpan span)
            {
                _span = span;
            }

            /// <summary>
            /// The override must return void, so the open call is awaited inside an async void
            /// handler using the URL kept from the replaced span.
            /// </summary>
            public override async void OnClick(View widget)
            {
                await EssentialsFactory.CurrentEssentials.Invoke().TryOpenUriAsync(_span.URL);
            }
        }
    }
}
