/*
 * Adds a bindable IsHtmlText flag to the Xamarin.Forms Label, false by default; this class only
 * stores the flag and does not parse or render text.
 */
using Xamarin.Forms;

namespace PRIRADEX.bellatia.MobileClient.Controls
{
    public class ExtendedLabel : Label
    {
        /// <summary>
        /// Registered with ExtendedLabel as declaring type, so XAML, styles and bindings can set
        /// it.
        /// </summary>
        public static readonly BindableProperty IsHtmlTextProperty = BindableProperty.Create(
          propertyName: "IsHtmlText",
          returnType: typeof(bool),
          defaultValue: false,
          declaringType: typeof(ExtendedLabel));

        public bool IsHtmlText
        {
            get { return (bool)GetValue(IsHtmlTextProperty); }
            set { SetValue(IsHtmlTextProperty, value); }
        }
    }
}
