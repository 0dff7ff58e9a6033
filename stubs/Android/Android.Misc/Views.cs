// Stands in for Android.Views, Android.Graphics, Android.Widget and Android.Util of Mono.Android (not
// served): views hold their state and are never drawn (the phone stand-in shows the Forms pages as
// text); a toast is a line of that text.
using System;
using Android.Content;

namespace Android.Views
{
    /// <summary>A context with a theme.</summary>
    public class ContextThemeWrapper : ContextWrapper
    {
        public ContextThemeWrapper() { }

        public ContextThemeWrapper(Context context, int themeResId) => ThemeResId = themeResId;

        public int ThemeResId { get; }
    }

    /// <summary>The items of a menu.</summary>
    public interface IMenu
    {
        IMenuItem Add(string title);
    }

    /// <summary>An item of a menu.</summary>
    public interface IMenuItem
    {
        Java.Lang.ICharSequence TitleFormatted { get; }
    }

    internal class Menu : Java.Lang.Object, IMenu
    {
        private readonly System.Collections.Generic.List<Item> items = new System.Collections.Generic.List<Item>();

        public IMenuItem Add(string title)
        {
            var item = new Item(title);
            items.Add(item);
            return item;
        }

        public IMenuItem Find(string title) => items.Find(i => string.Equals(i.Title, title, StringComparison.OrdinalIgnoreCase));

        public override string ToString() => string.Join(" | ", items.ConvertAll(i => i.Title));

        private class Item : Java.Lang.Object, IMenuItem, Java.Lang.ICharSequence
        {
            public Item(string title) => Title = title;

            public string Title { get; }

            public Java.Lang.ICharSequence TitleFormatted => this;

            public override string ToString() => Title;
        }
    }

    /// <summary>How a view is drawn.</summary>
    public enum LayerType { None = 0, Software = 1, Hardware = 2 }

    /// <summary>A view.</summary>
    public class View : Java.Lang.Object
    {
        public View(Context context) => Context = context;

        protected View(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public Context Context { get; }

        public Graphics.Drawables.Drawable Background { get; set; }

        public ViewGroup.LayoutParams LayoutParameters { get; set; }

        public (int Left, int Top, int Right, int Bottom) Padding { get; private set; }

        public Graphics.Color BackgroundColor { get; private set; }

        public bool HasFocus { get; private set; }

        public event EventHandler Click;

        public event EventHandler<FocusChangeEventArgs> FocusChange;

        public void SetPadding(int left, int top, int right, int bottom) => Padding = (left, top, right, bottom);

        public void SetBackgroundColor(Graphics.Color color) => BackgroundColor = color;

        /// <summary>Taps the view.</summary>
        public bool PerformClick()
        {
            Click?.Invoke(this, EventArgs.Empty);
            return Click != null;
        }

        /// <summary>Gives the view the focus (or takes it).</summary>
        public void SetFocus(bool hasFocus)
        {
            HasFocus = hasFocus;
            FocusChange?.Invoke(this, new FocusChangeEventArgs(hasFocus));
        }

        protected virtual void OnAttachedToWindow() { }

        protected virtual void OnDetachedFromWindow() { }

        /// <summary>Event data of a focus change.</summary>
        public class FocusChangeEventArgs : EventArgs
        {
            public FocusChangeEventArgs(bool hasFocus) => HasFocus = hasFocus;

            public bool HasFocus { get; }
        }

        /// <summary>Told when a view is clicked.</summary>
        public interface IOnClickListener
        {
            void OnClick(View v);
        }

        public bool DrawingCacheEnabled { get; set; }

        public LayerType LayerType { get; private set; }

        public int Left { get; private set; }

        public int Top { get; private set; }

        public int Width { get; private set; }

        public int Height { get; private set; }

        public void SetLayerType(LayerType layerType, Graphics.Paint paint) => LayerType = layerType;

        public void Layout(int l, int t, int r, int b)
        {
            Left = l;
            Top = t;
            Width = r - l;
            Height = b - t;
        }
    }

    /// <summary>A view holding other views.</summary>
    public class ViewGroup : View
    {
        private readonly System.Collections.Generic.List<View> children = new System.Collections.Generic.List<View>();

        public ViewGroup(Context context) : base(context) { }

        public DescendantFocusability DescendantFocusability { get; set; }

        public int ChildCount => children.Count;

        public View GetChildAt(int index) => index < children.Count ? children[index] : null;

        public void AddView(View child) => children.Add(child);

        public void RemoveAllViews() => children.Clear();

        protected virtual void OnLayout(bool changed, int l, int t, int r, int b) { }

        /// <summary>How a view is laid out in its parent.</summary>
        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;

            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public int Width { get; set; }

            public int Height { get; set; }
        }

        /// <summary>Layout with margins.</summary>
        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(LayoutParams source) : base(source?.Width ?? WrapContent, source?.Height ?? WrapContent) { }

            public (int Left, int Top, int Right, int Bottom) Margins { get; private set; }

            public void SetMargins(int left, int top, int right, int bottom) => Margins = (left, top, right, bottom);
        }
    }

    /// <summary>Whether a group or its children take the focus.</summary>
    public enum DescendantFocusability { BeforeDescendants = 131072, AfterDescendants = 262144, BlockDescendants = 393216 }

    /// <summary>Gravity of a view.</summary>
    [Flags]
    public enum GravityFlags { Left = 3, End = 8388613 }
}

namespace Android.Graphics
{
    /// <summary>Drawing settings.</summary>
    public class Paint : Java.Lang.Object
    {
    }

    /// <summary>An ARGB color.</summary>
    public readonly struct Color
    {
        private readonly int argb;

        public Color(int argb) => this.argb = argb;

        public Color(byte r, byte g, byte b, byte a) => argb = a << 24 | r << 16 | g << 8 | b;

        public static Color Transparent => new Color(0);

        /// <summary>Reads #RRGGBB or #AARRGGBB.</summary>
        public static Color ParseColor(string colorString)
        {
            uint value = Convert.ToUInt32(colorString.TrimStart('#'), 16);
            return new Color((int)(colorString.Length == 7 ? 0xFF000000 | value : value));
        }

        public static implicit operator int(Color color) => color.argb;
    }

    /// <summary>Style of a typeface.</summary>
    public enum TypefaceStyle { Normal = 0, Bold = 1, Italic = 2, BoldItalic = 3 }

    /// <summary>A font, read from the app's assets.</summary>
    public class Typeface : Java.Lang.Object
    {
        private Typeface(string path, TypefaceStyle style)
        {
            Path = path;
            Style = style;
        }

        public string Path { get; }

        public TypefaceStyle Style { get; }

        /// <summary>Gets the font file of the assets; an error when there is none.</summary>
        public static Typeface CreateFromAsset(Content.Res.AssetManager mgr, string path)
        {
            string file = mgr.PathOf(path);
            return System.IO.File.Exists(file) ? new Typeface(file, TypefaceStyle.Normal) : throw new System.IO.FileNotFoundException("Font asset not found " + path);
        }

        internal Typeface WithStyle(TypefaceStyle style) => new Typeface(Path, style);
    }

    /// <summary>Blending modes.</summary>
    public static class PorterDuff
    {
        public enum Mode { SrcIn = 5 }
    }

    /// <summary>Changes the colors a view draws.</summary>
    public class ColorFilter : Java.Lang.Object
    {
    }

    /// <summary>Tints with a color.</summary>
    public class PorterDuffColorFilter : ColorFilter
    {
        public PorterDuffColorFilter(Color color, PorterDuff.Mode mode)
        {
            Color = color;
            Mode = mode;
        }

        public Color Color { get; }

        public PorterDuff.Mode Mode { get; }
    }
}

namespace Android.Graphics.Drawables
{
    /// <summary>Something that can be drawn.</summary>
    public class Drawable : Java.Lang.Object
    {
    }

    /// <summary>An icon: a resource of the app.</summary>
    public sealed class Icon : Java.Lang.Object
    {
        private Icon(int resId) => ResId = resId;

        public int ResId { get; }

        public static Icon CreateWithResource(Content.Context context, int resId) => new Icon(resId);
    }
}

namespace Android.Content.Res
{
    /// <summary>Colors by view state.</summary>
    public class ColorStateList : Java.Lang.Object
    {
        public ColorStateList(int[][] states, int[] colors)
        {
            States = states;
            Colors = colors;
        }

        public int[][] States { get; }

        public int[] Colors { get; }
    }

    /// <summary>The app's assets: the Assets folder beside the app.</summary>
    public class AssetManager : Java.Lang.Object
    {
        internal string PathOf(string asset) => System.IO.Path.Combine(AppContext.BaseDirectory, "Assets", asset);
    }

    /// <summary>Attribute values of a view read from its layout.</summary>
    public class TypedArray : Java.Lang.Object
    {
        private readonly string[] values;

        internal TypedArray(string[] values) => this.values = values;

        public string GetString(int index) => index < values.Length ? values[index] : null;

        public void Recycle() => Dispose();
    }
}

namespace Android.Text.Method
{
    /// <summary>Turns keys into text.</summary>
    public interface IKeyListener
    {
    }
}

namespace Android.Widget
{
    /// <summary>A view showing text.</summary>
    public class TextView : Views.View
    {
        public TextView(Context context) : base(context) { }

        protected TextView(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public TextView(Context context, Util.IAttributeSet attrs, int defStyle) : base(context) { }

        public string Text { get; set; }

        public Graphics.Typeface Typeface { get; private set; }

        public Text.Method.IKeyListener KeyListener { get; set; }

        public Java.Lang.Object TextColors { get; private set; }

        public Java.Lang.Object HintTextColors { get; private set; }

        public int TextCursorDrawable { get; private set; }

        public void SetTypeface(Graphics.Typeface tf, Graphics.TypefaceStyle style) => Typeface = tf.WithStyle(style);

        public void SetTextColor(Content.Res.ColorStateList colors) => TextColors = colors;

        public void SetTextColor(Graphics.Color color) => TextColors = new Content.Res.ColorStateList(new[] { new int[0] }, new int[] { color });

        public void SetHintTextColor(Content.Res.ColorStateList colors) => HintTextColors = colors;

        public void SetHintTextColor(Graphics.Color color) => HintTextColors = new Content.Res.ColorStateList(new[] { new int[0] }, new int[] { color });

        public void SetTextCursorDrawable(int drawable) => TextCursorDrawable = drawable;
    }

    /// <summary>An editable text view.</summary>
    public class EditText : TextView
    {
        public EditText(Context context) : base(context) { }

        protected EditText(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public EditText(Context context, Util.IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { }
    }

    /// <summary>A button.</summary>
    public class Button : TextView
    {
        public Button(Context context) : base(context) { }

        protected Button(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public Button(Context context, Util.IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { }
    }

    /// <summary>A view showing an image.</summary>
    public class ImageView : Views.View
    {
        public ImageView(Context context) : base(context) { }

        public Graphics.ColorFilter ColorFilter { get; private set; }

        public void SetColorFilter(Graphics.Color color) => ColorFilter = new Graphics.PorterDuffColorFilter(color, Graphics.PorterDuff.Mode.SrcIn);

        public void SetColorFilter(Graphics.ColorFilter cf) => ColorFilter = cf;
    }

    /// <summary>A button showing an image.</summary>
    public class ImageButton : ImageView
    {
        public ImageButton(Context context) : base(context) { }
    }

    /// <summary>A menu over a view: the phone stand-in shows its items, and tapping one picks it.</summary>
    public class PopupMenu : Java.Lang.Object
    {
        public PopupMenu(Context context, Views.View anchor, Views.GravityFlags gravity, int popupStyleAttr, int popupStyleRes) { }

        public Views.IMenu Menu { get; } = new Views.Menu();

        public event EventHandler<MenuItemClickEventArgs> MenuItemClick;

        public event EventHandler<DismissEventArgs> DismissEvent;

        public void Show() => AndroidHost.Phone.ShowMenu(this);

        /// <summary>Picks the item titled <paramref name="title"/> (null: none, the menu is dismissed).</summary>
        internal void Pick(string title)
        {
            Views.IMenuItem item = ((Views.Menu)Menu).Find(title);
            if (item != null)
                MenuItemClick?.Invoke(this, new MenuItemClickEventArgs(item));
            DismissEvent?.Invoke(this, new DismissEventArgs());
        }

        /// <summary>Event data of a picked item.</summary>
        public class MenuItemClickEventArgs : EventArgs
        {
            public MenuItemClickEventArgs(Views.IMenuItem item) => Item = item;

            public Views.IMenuItem Item { get; }
        }

        /// <summary>Event data of a dismissed menu.</summary>
        public class DismissEventArgs : EventArgs
        {
        }
    }

    /// <summary>Orientation of a layout.</summary>
    public enum Orientation { Horizontal = 0, Vertical = 1 }

    /// <summary>Views in a row or a column.</summary>
    public class LinearLayout : Views.ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }

        public Orientation Orientation { get; set; }
    }

    /// <summary>Views placed relative to each other.</summary>
    public static class RelativeLayout
    {
        /// <summary>Layout in a relative layout.</summary>
        public class LayoutParams : Views.ViewGroup.MarginLayoutParams
        {
            public LayoutParams(int w, int h) : base(new Views.ViewGroup.LayoutParams(w, h)) { }
        }
    }

    /// <summary>Picks a number (or one of the values shown for the numbers).</summary>
    public class NumberPicker : Views.ViewGroup
    {
        public NumberPicker(Context context) : base(context) { }

        public int MinValue { get; set; }
        public int MaxValue { get; set; }
        public int Value { get; set; }
        public bool WrapSelectorWheel { get; set; }
        public string[] DisplayedValues { get; private set; }

        public void SetDisplayedValues(string[] displayedValues) => DisplayedValues = displayedValues;
    }

    /// <summary>A time picker view.</summary>
    public class TimePicker : Views.View
    {
        public TimePicker(Context context) : base(context) { }
    }

    /// <summary>How long a toast shows.</summary>
    public enum ToastLength { Short = 0, Long = 1 }

    /// <summary>A short message over the screen.</summary>
    public class Toast : Java.Lang.Object
    {
        private readonly string text;

        private Toast(string text) => this.text = text;

        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);

        public void Show() => AndroidHost.Phone.Show("toast: " + text);
    }
}

namespace Android.Util
{
    /// <summary>Attributes of a view in a layout.</summary>
    public interface IAttributeSet
    {
    }

    /// <summary>Base64 options.</summary>
    [Flags]
    public enum Base64Flags { Default = 0, NoPadding = 1, NoWrap = 2 }

    /// <summary>Base64 text.</summary>
    public static class Base64
    {
        public static string EncodeToString(byte[] input, Base64Flags flags)
        {
            string text = Convert.ToBase64String(input);
            return flags.HasFlag(Base64Flags.NoPadding) ? text.TrimEnd('=') : text;
        }
    }

    /// <summary>The system log (the standard error here).</summary>
    public static class Log
    {
        public static int Error(string tag, string msg)
        {
            Console.Error.WriteLine("E/" + tag + ": " + msg);
            return 0;
        }
    }
}
