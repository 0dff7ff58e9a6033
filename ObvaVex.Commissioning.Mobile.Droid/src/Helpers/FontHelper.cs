/*
 * Builds a font's asset file name from its family and Xamarin.Forms attributes. For example,
 * "Sans" with Bold and Italic gives "Sans-BoldItalic.ttf", and no flags gives "Sans-Regular.ttf".
 */
using Xamarin.Forms;

namespace ObvaVex.Commissioning.Mobile.Droid.Helpers
{
    public static class FontHelper
    {
        public static string GetFontName(string fontFamily, FontAttributes fontAttributes)
        {
            var main = "Regular";

            var isBold = fontAttributes.HasFlag(FontAttributes.Bold);
            var isItalic = fontAttributes.HasFlag(FontAttributes.Italic);

            if (isBold && isItalic)
            {
                main = "BoldItalic";
            }
            else if (isBold)
            {
                main = "Bold";
            }
            else if (isItalic)
            {
                main = "Italic";
            }

            // A null family gives just "-Regular.ttf" and the like.
            return $"{fontFamily}-{main}.ttf";
        }
    }
}
