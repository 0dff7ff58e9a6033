using System;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Widget;
using Exception = System.Exception;

namespace ObvaVex.Commissioning.Mobile.Droid.CustomControls
{
    /// <summary>
    /// Custom text view with custom font support.
    /// </summary>
    /// <seealso cref="Android.Widget.TextView" />
    public class CustomFontTextView : TextView
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CustomFontTextView" /> class.
        /// </summary>
        /// <param name="javaReference">The java reference.</param>
        /// <param name="transfer">The transfer.</param>
        protected CustomFontTextView(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CustomFontTextView" /> class.
        /// </summary>
        /// <param name="context">The context.</param>
        public CustomFontTextView(Context context)
            : this(context, null)
        {

        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CustomFontTextView" /> class.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="attrs">The attributes.</param>
        public CustomFontTextView(Context context, IAttributeSet attrs)
            : this(context, attrs, 0)
        {

        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CustomFontTextView" /> class.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="attrs">The attrs.</param>
        /// <param name="defStyle">The definitions style.</param>
        public CustomFontTextView(Context context, IAttributeSet attrs, int defStyle)
            : base(context, attrs, defStyle)
        {
            var styledAttributes = context.ObtainStyledAttributes(attrs, Resource.Styleable.CustomFonts);
            var font = styledAttributes.GetString(Resource.Styleable.CustomFonts_customFont);
            this.SetCustomFont(font);
            styledAttributes.Recycle();

        }

        /// <summary>
        /// Gets or sets the font.
        /// </summary>
        public string MyFont { get; set; }

        /// <summary>
        /// Sets the custom font.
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
                // debug message
                Android.Util.Log.Error("_Xamdroid", $"Could not get Typeface: {asset} Error: {e}");
                return;
            }

            if (typeface == null)
                return;

            var typefaceStyle = TypefaceStyle.Normal;

            // check if it's not null first, otherwise, Typeface.Style will give a null pointer exception
            if (Typeface != null)
            {
                typefaceStyle = Typeface.Style;
            }

            SetTypeface(typeface, typefaceStyle);
        }
    }
}
