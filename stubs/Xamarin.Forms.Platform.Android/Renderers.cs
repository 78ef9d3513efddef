// Stand-in for Xamarin.Forms.Platform.Android: the renderer bases (VisualElementRenderer,
// ViewRenderer, EntryRenderer, LabelRenderer, the legacy PickerRenderer), ElementChangedEventArgs and
// ColorExtensions. Not the real library: a renderer keeps its Android stand-in control in step with
// its element; nothing is drawn.
using System;
using System.ComponentModel;
using System.Linq;
using Android.Content;
using Android.Views;
using Android.Widget;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using AColor = Android.Graphics.Color;
using AView = Android.Views.View;

[assembly: ExportRenderer(typeof(Entry), typeof(EntryRenderer))]
[assembly: ExportRenderer(typeof(Label), typeof(LabelRenderer))]
[assembly: ExportRenderer(typeof(Picker), typeof(PickerRenderer))]

namespace Xamarin.Forms.Platform.Android
{
    #region Renderer bases

    /// <summary>
    /// Only these three members are declared here; the real interface also has others, such as
    /// GetDesiredSize, UpdateLayout, Tracker and the ElementChanged event, which the renderers in
    /// this stub do not provide.
    /// </summary>
    public interface IVisualElementRenderer
    {
        VisualElement Element { get; }

        AView View { get; }

        void SetElement(VisualElement element);
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }

        public TElement NewElement { get; }
    }

    /// <summary>The native side of an element: told of the element it shows and of each change to it.</summary>
    public abstract class VisualElementRenderer<TElement> : ViewGroup, IVisualElementRenderer where TElement : VisualElement
    {
        protected VisualElementRenderer(Context context) : base(context)
        {
        }

        public TElement Element { get; private set; }

        VisualElement IVisualElementRenderer.Element => Element;

        AView IVisualElementRenderer.View => this;

        void IVisualElementRenderer.SetElement(VisualElement element) => SetElement((TElement)element);

        public void SetElement(TElement element)
        {
            var oldElement = Element;
            if (oldElement != null)
            {
                oldElement.PropertyChanged -= OnElementPropertyChanged;
            }

            Element = element;
            if (element != null)
            {
                element.IsPlatformEnabled = true;
                element.PropertyChanged += OnElementPropertyChanged;
            }

            OnElementChanged(new ElementChangedEventArgs<TElement>(oldElement, element));
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e)
        {
        }

        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }
    }

    /// <summary>The renderer of elements that have no renderer of their own.</summary>
    internal sealed class DefaultRenderer : VisualElementRenderer<VisualElement>
    {
        public DefaultRenderer(Context context) : base(context)
        {
        }
    }

    public abstract class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView> where TView : View where TNativeView : AView
    {
        protected ViewRenderer(Context context) : base(context)
        {
        }

        public TNativeView Control { get; private set; }

        protected void SetNativeControl(TNativeView control)
        {
            RemoveAllViews();
            AddView(Control = control);
        }
    }

    #endregion

    #region Entry, Label, Picker

    /// <summary>A renderer whose control is a text view showing a text of the element.</summary>
    public abstract class TextViewRenderer<TView, TNativeView> : ViewRenderer<TView, TNativeView> where TView : View where TNativeView : TextView
    {
        private readonly string[] _textProperties;

        protected TextViewRenderer(Context context, params BindableProperty[] textProperties) : base(context)
        {
            _textProperties = textProperties.Select(p => p.PropertyName).ToArray();
        }

        protected abstract TNativeView CreateNativeControl();

        protected abstract string TextOf(TView element);

        protected override void OnElementChanged(ElementChangedEventArgs<TView> e)
        {
            if (Control == null)
            {
                SetNativeControl(CreateNativeControl());
            }

            Control.Text = e.NewElement == null ? null : TextOf(e.NewElement);
            base.OnElementChanged(e);
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (_textProperties.Contains(e.PropertyName))
            {
                Control.Text = TextOf(Element);
            }
        }
    }

    public class FormsEditText : EditText
    {
        public FormsEditText(Context context) : base(context)
        {
        }
    }

    public class EntryRenderer : TextViewRenderer<Entry, FormsEditText>
    {
        public EntryRenderer(Context context) : base(context, Entry.TextProperty)
        {
        }

        protected override FormsEditText CreateNativeControl() => new FormsEditText(Context);

        protected override string TextOf(Entry element) => element.Text;
    }

    public class LabelRenderer : TextViewRenderer<Label, TextView>
    {
        public LabelRenderer(Context context) : base(context, Label.TextProperty, Label.FormattedTextProperty)
        {
        }

        protected override TextView CreateNativeControl() => new TextView(Context);

        /// <summary>
        /// Only the plain text of the spans reaches the control. The real LabelRenderer turns a
        /// FormattedText into styled text that keeps each span's font and colours.
        /// </summary>
        protected override string TextOf(Label element) => element.FormattedText?.ToString() ?? element.Text;
    }

    /// <summary>The legacy picker: an EditText showing the selected item, else the title.</summary>
    public class PickerRenderer : TextViewRenderer<Picker, EditText>
    {
        public PickerRenderer(Context context) : base(context, Picker.SelectedIndexProperty, Picker.TitleProperty)
        {
        }

        protected override EditText CreateNativeControl() => new EditText(Context);

        /// <summary>
        /// With no valid selection, this stub puts the title into the control's text. The real
        /// picker leaves the text empty and shows the title as the EditText's hint. An index past
        /// the last item also gives the title here.
        /// </summary>
        protected override string TextOf(Picker element) => element.SelectedIndex >= 0 && element.SelectedIndex < element.Items.Count ? element.Items[element.SelectedIndex] : element.Title;
    }

    #endregion

    #region ColorExtensions

    public static class ColorExtensions
    {
        /// <summary>Color.Default (negative components) becomes transparent.</summary>
        public static AColor ToAndroid(this Color self)
        {
            static int Channel(double value) => (int)Math.Round(Math.Clamp(value, 0, 1) * 255);

            return new AColor(Channel(self.R), Channel(self.G), Channel(self.B), Channel(self.A));
        }
    }

    #endregion
}
