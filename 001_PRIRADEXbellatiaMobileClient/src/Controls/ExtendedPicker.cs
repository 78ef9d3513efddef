/*
 * Adds a bindable AccentColor property to the Xamarin.Forms Picker, defaulting to Color.Accent;
 * the class only stores the value and applies no color itself.
 */
using Xamarin.Forms;

namespace PRIRADEX.bellatia.MobileClient.Controls
{
    public class ExtendedPicker : Picker
    {
        /// <summary>
        /// Registered with ExtendedPicker as declaring type, so XAML, styles and bindings can set
        /// it.
        /// </summary>
        public static readonly BindableProperty AccentColorProperty = BindableProperty.Create(
          propertyName: "AccentColor",
          returnType: typeof(Color),
          defaultValue:Color.Accent,
          declaringType: typeof(ExtendedPicker));

        public Color AccentColor
        {
            get { return (Color)GetValue(AccentColorProperty); }
            set { SetValue(AccentColorProperty, value); }
        }
    }
}
