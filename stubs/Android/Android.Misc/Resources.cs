// Stands in for Android.Content.Res.Resources and the bitmap drawables of Mono.Android (not served):
// resource ids are the constants of the app's Resource classes, and a drawable is the PNG file
// Resources/drawable/{name}.png beside the app.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.Graphics;
using Android.Graphics.Drawables;

namespace Android.Content.Res
{
    /// <summary>The app's resources.</summary>
    public class Resources : Java.Lang.Object
    {
        /// <summary>Gets the id of the resource named <paramref name="name"/> of type <paramref name="defType"/> (0: none).</summary>
        public int GetIdentifier(string name, string defType, string defPackage) =>
            Ids(defType).Where(f => f.Name == name).Select(f => (int)f.GetValue(null)).FirstOrDefault();

        internal static string NameOf(int id, string type) =>
            Ids(type).FirstOrDefault(f => (int)f.GetValue(null) == id)?.Name ?? throw new NotFoundException("Resource ID #0x" + id.ToString("x"));

        private static FieldInfo[] Ids(string type) => AppDomain.CurrentDomain.GetAssemblies()
            .Where(a => !a.IsDynamic)
            .SelectMany(a => a.GetTypes().Where(t => t.DeclaringType?.Name == "Resource" && string.Equals(t.Name, type, StringComparison.OrdinalIgnoreCase)))
            .SelectMany(t => t.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(int)))
            .ToArray();

        /// <summary>No resource has the id.</summary>
        public class NotFoundException : Exception
        {
            public NotFoundException(string message) : base(message) { }
        }
    }
}

namespace Android.Content
{
    public abstract partial class Context
    {
        public virtual Res.Resources Resources { get; } = new Res.Resources();

        /// <summary>Gets the drawable with the id: its PNG file.</summary>
        public Drawable GetDrawable(int id)
        {
            string file = System.IO.Path.Combine(AppContext.BaseDirectory, "Resources", "drawable", Res.Resources.NameOf(id, "drawable") + ".png");
            return File.Exists(file) ? new BitmapDrawable(new Bitmap(File.ReadAllBytes(file))) : throw new Res.Resources.NotFoundException(file);
        }

        /// <summary>Gets the ARGB value of the colour with the id (the platform's holo blue is the one colour known).</summary>
        public int GetColor(int id) => id == Android.Resource.Color.HoloBlueBright ? unchecked((int)0xff00ddff) : throw new Res.Resources.NotFoundException("Resource ID #0x" + id.ToString("x"));
    }
}

namespace Android.Graphics
{
    /// <summary>An image (held as its PNG bytes).</summary>
    public class Bitmap : Java.Lang.Object
    {
        private readonly byte[] png;

        internal Bitmap(byte[] png) => this.png = png;

        /// <summary>Writes the image in the format (only PNG: the image is PNG already).</summary>
        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            if (format != CompressFormat.Png)
                throw new NotSupportedException(format + " images");
            stream.Write(png, 0, png.Length);
            return true;
        }

        /// <summary>Image formats.</summary>
        public sealed class CompressFormat : Java.Lang.Object
        {
            private readonly string name;

            private CompressFormat(string name) => this.name = name;

            public static CompressFormat Png { get; } = new CompressFormat("PNG");

            public static CompressFormat Jpeg { get; } = new CompressFormat("JPEG");

            public override string ToString() => name;
        }
    }
}

namespace Android.Graphics.Drawables
{
    /// <summary>A drawable image.</summary>
    public class BitmapDrawable : Drawable
    {
        public BitmapDrawable(Bitmap bitmap) => Bitmap = bitmap;

        public Bitmap Bitmap { get; }
    }
}
