using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Widget;
using Java.Lang;
using Exception = System.Exception;

namespace ObvaVex.Commissioning.Mobile.Droid.CustomControls
{
    /// <summary>
    /// Custom button control with an individual font.
    /// </summary>
    /// <seealso cref="Button" />
    public class CustomFontButton : Button
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CustomFontButton" /> class.
        /// </summary>
        /// <param name="javaReference">The java reference.</param>
        /// <param name="transfer">The transfer.</param>
        protected CustomFontButton(nint javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CustomFontButton" /> class.
        /// </summary>
        /// <param name="context">The context.</param>
        public CustomFontButton(Context context)
            : this(context, null)
        {

        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CustomFontButton" /> class.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="attrs">The attributes.</param>
        public CustomFontButton(Context context, IAttributeSet attrs)
            : this(context, attrs, 0)
        {

        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CustomFontButton" /> class.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="attrs">The attrs.</param>
        /// <param name="defStyle">The definitions style.</param>
        public CustomFontButton(Context context, IAttributeSet attrs, int defStyle)
            : base(context, attrs, defStyle)
        {
            var styledAttributes = context.ObtainStyledAttributes(attrs, Resource.Styleable.CustomFonts);
            var font = styledAttributes.GetString(Resource.Styleable.CustomFonts_customFont);
            styledAttributes.Recycle();
            MyFont = font;
            if (!string.IsNullOrEmpty(font))
                SetCustomFont(font);
        }

        /// <summary>
        /// Gets or sets the font.
        /// </summary>
        public string MyFont { get; set; }

        /// <summary>
        /// Sets the individual font.
        /// </summary>
        /// <param name="asset">The font asset.</param>
        public void SetCustomFont(string asset)
        {
            Typeface typeface;
            try
            {
                typeface = Typeface.CreateFromAsset(Context.Assets, asset);
            }
            catch (Exception e)
            {
                Log.Error("_Xamdroid", $"Could not get Typeface: {asset} Error: {e}");
                return;
            }

            if (typeface == null)
                return;

            var typefaceStyle = TypefaceStyle.Normal;
            if (Typeface != null)
            {
                typefaceStyle = Typeface.Style;
            }

            SetTypeface(typeface, typefaceStyle);
        }
    }
}
