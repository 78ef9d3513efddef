// Stand-in for Mono.Android (Android.Views, Android.Widget, Android.Graphics, Android.Content.Res):
// plain view objects that keep what is set on them; nothing is drawn. Not the real platform.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Text.Method;
using Java.Lang;

namespace Android.Graphics
{
    #region Color, PorterDuff

    public struct Color
    {
        private readonly int _argb;

        public Color(int argb)
        {
            _argb = argb;
        }

        public Color(int r, int g, int b) : this(r, g, b, 255)
        {
        }

        public Color(int r, int g, int b, int a)
        {
            _argb = (a & 0xFF) << 24 | (r & 0xFF) << 16 | (g & 0xFF) << 8 | (b & 0xFF);
        }

        public byte A => (byte)(_argb >> 24);

        public byte R => (byte)(_argb >> 16);

        public byte G => (byte)(_argb >> 8);

        public byte B => (byte)_argb;

        public int ToArgb() => _argb;

        public static implicit operator int(Color color) => color._argb;

        public override string ToString() => $"Color [A={A}, R={R}, G={G}, B={B}]";
    }

    public class PorterDuff : Java.Lang.Object
    {
        public sealed class Mode : Java.Lang.Object
        {
            private readonly string _name;

            private Mode(string name)
            {
                _name = name;
            }

            public static Mode SrcAtop { get; } = new Mode("SRC_ATOP");

            public override string ToString() => _name;
        }
    }

    #endregion
}

namespace Android.Graphics.Drawables
{
    #region Drawable

    public abstract class Drawable : Java.Lang.Object
    {
        public Color? FilterColor { get; private set; }

        public PorterDuff.Mode FilterMode { get; private set; }

        public void SetColorFilter(Color color, PorterDuff.Mode mode)
        {
            FilterColor = color;
            FilterMode = mode;
        }
    }

    public class ColorDrawable : Drawable
    {
        public ColorDrawable(Color color)
        {
            Color = color;
        }

        public Color Color { get; }
    }

    #endregion
}

namespace Android.Content.Res
{
    #region ColorStateList

    public class ColorStateList : Java.Lang.Object
    {
        private ColorStateList(Color color)
        {
            DefaultColor = color;
        }

        public Color DefaultColor { get; }

        public static ColorStateList ValueOf(Color color) => new ColorStateList(color);
    }

    #endregion
}

namespace Android.Views
{
    #region View, ViewGroup

    public partial class View : Java.Lang.Object
    {
        public View(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        public string ContentDescription { get; set; }

        public ColorStateList BackgroundTintList { get; set; }

        public Drawable Background { get; set; }
    }

    public partial class ViewGroup : View
    {
        private readonly List<View> _children = new List<View>();

        public ViewGroup(Context context) : base(context)
        {
        }

        public int ChildCount => _children.Count;

        public View GetChildAt(int index) => index >= 0 && index < _children.Count ? _children[index] : null;

        /// <summary>
        /// A child that already has a parent is added again without complaint in this stub, unlike
        /// Android, whose AddView throws an IllegalStateException when the child already has a
        /// parent.
        /// </summary>
        public virtual void AddView(View child) => _children.Add(child);

        public virtual void RemoveView(View view) => _children.Remove(view);

        public virtual void RemoveAllViews() => _children.Clear();
    }

    #endregion

    #region Window

    [Flags]
    public enum WindowManagerFlags
    {
        TranslucentStatus = 0x04000000,
        DrawsSystemBarBackgrounds = int.MinValue
    }

    public partial class Window : Java.Lang.Object
    {
        public WindowManagerFlags Flags { get; private set; }

        public Color StatusBarColor { get; private set; }

        public void AddFlags(WindowManagerFlags flags) => Flags |= flags;

        public void ClearFlags(WindowManagerFlags flags) => Flags &= ~flags;

        public void SetStatusBarColor(Color color) => StatusBarColor = color;
    }

    #endregion
}

namespace Android.Widget
{
    #region TextView, EditText

    public partial class TextView : Android.Views.View
    {
        public TextView(Context context) : base(context)
        {
        }

        public sealed class BufferType : Java.Lang.Object
        {
            private readonly string _name;

            private BufferType(string name)
            {
                _name = name;
            }

            public static BufferType Normal { get; } = new BufferType("NORMAL");

            public static BufferType Spannable { get; } = new BufferType("SPANNABLE");

            public static BufferType Editable { get; } = new BufferType("EDITABLE");

            public override string ToString() => _name;
        }

        public ICharSequence TextFormatted { get; set; }

        public string Text
        {
            get => TextFormatted?.ToString() ?? string.Empty;
            set => TextFormatted = new Android.Text.SpannableStringBuilder(value ?? string.Empty);
        }

        public IMovementMethod MovementMethod { get; set; }

        /// <summary>
        /// The buffer type is ignored here and the text is kept as given, unlike Android, which
        /// copies the text into a spannable or editable buffer as the type asks.
        /// </summary>
        public void SetText(ICharSequence text, BufferType type) => TextFormatted = text;
    }

    public partial class EditText : TextView
    {
        public EditText(Context context) : base(context)
        {
            // This stub gives EditText a transparent colour drawable as its background, where
            // Android's EditText takes a themed background drawable from its style.
            Background = new ColorDrawable(new Color(0));
        }
    }

    #endregion
}
