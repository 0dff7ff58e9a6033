/*
 * Loads a drawable by resource name from the app package and returns it as PNG bytes.
 */
using Android.Graphics;
using Android.Graphics.Drawables;
using ObvaVex.Commissioning.Mobile.Services.Contracts;
using System.IO;
using System.Linq;
using Xamarin.Essentials;

namespace ObvaVex.Commissioning.Mobile.Droid.Services
{
    class DroidResourceStreamer : IResourceStreamer
    {
        public byte[] GetResourceBuffer(string resName)
        {
            // The name is resolved to an id in the "drawable" type of the app's own package.
            var resource = Android.App.Application.Context.GetDrawable(Android.App.Application.Context.Resources.GetIdentifier(resName, "drawable", Android.App.Application.Context.PackageName)) as BitmapDrawable;
            Bitmap bitmap = resource.Bitmap;
            if (bitmap != null)
            {
                using (MemoryStream mss = new MemoryStream())
                {
                    // PNG is lossless, so the quality argument does not change the output.
                    bitmap.Compress(Bitmap.CompressFormat.Png, 100, mss);
                    return mss.ToArray();
                }
            }

            return null;
        }
    }
}
