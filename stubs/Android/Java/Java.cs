// Stands in for the Java.Lang, Java.IO and Java.Util types of Mono.Android (not served): plain .NET
// objects with no Java peer; a Java file is a path of this machine.
using System;
using System.Globalization;
using System.IO;
using Android.Runtime;

namespace Java.Lang
{
    /// <summary>Base of the Java-bound types.</summary>
    public class Object : IDisposable
    {
        public Object() { }

        public Object(IntPtr handle, JniHandleOwnership transfer) => Handle = handle;

        /// <summary>Gets the handle of the peer (zero: there is none here).</summary>
        public IntPtr Handle { get; }

        public void Dispose() => Dispose(true);

        protected virtual void Dispose(bool disposing) => IsDisposed = true;

        /// <summary>Gets whether the object was disposed.</summary>
        public bool IsDisposed { get; private set; }
    }

    /// <summary>A Java class: here the .NET type it binds.</summary>
    public sealed class Class : Object
    {
        private Class(Type type) => Type = type;

        public Type Type { get; }

        public static Class FromType(Type type) => new Class(type);
    }

    /// <summary>Text that Java code reads.</summary>
    public interface ICharSequence
    {
    }
}

namespace Java.IO
{
    /// <summary>A file path.</summary>
    public class File : Java.Lang.Object
    {
        public File(string path) => AbsolutePath = System.IO.Path.GetFullPath(path);

        public string AbsolutePath { get; }

        /// <summary>Makes the file readable; by everyone when <paramref name="ownerOnly"/> is false.</summary>
        public bool SetReadable(bool readable, bool ownerOnly)
        {
            if (!System.IO.File.Exists(AbsolutePath) || OperatingSystem.IsWindows())
                return false;
            var mode = System.IO.File.GetUnixFileMode(AbsolutePath);
            var bits = ownerOnly ? UnixFileMode.UserRead : UnixFileMode.UserRead | UnixFileMode.GroupRead | UnixFileMode.OtherRead;
            System.IO.File.SetUnixFileMode(AbsolutePath, readable ? mode | bits : mode & ~bits);
            return true;
        }

        /// <summary>Deletes the file (false: there was none).</summary>
        public bool Delete()
        {
            if (!System.IO.File.Exists(AbsolutePath))
                return false;
            System.IO.File.Delete(AbsolutePath);
            return true;
        }

        public override string ToString() => AbsolutePath;
    }

    /// <summary>Writes a file.</summary>
    public class FileOutputStream : Java.Lang.Object
    {
        private readonly FileStream stream;

        public FileOutputStream(File file) => stream = new FileStream(file.AbsolutePath, FileMode.Create, FileAccess.Write);

        public void Write(byte[] buffer, int offset, int count) => stream.Write(buffer, offset, count);

        protected override void Dispose(bool disposing)
        {
            stream.Dispose();
            base.Dispose(disposing);
        }
    }
}

namespace Java.Util
{
    /// <summary>The locale of the phone: the culture of the machine (LANG), which the app's own culture does not change.</summary>
    public class Locale : Java.Lang.Object
    {
        private readonly CultureInfo culture;

        private Locale(CultureInfo culture) => this.culture = culture;

        public static Locale Default => new Locale(CultureInfo.InstalledUICulture);

        public string Language => culture.TwoLetterISOLanguageName;

        public string Country => culture.Name.Contains('-') ? new RegionInfo(culture.Name).TwoLetterISORegionName : string.Empty;
    }
}

namespace Android.Runtime
{
    /// <summary>How a handle passed to a constructor is owned.</summary>
    public enum JniHandleOwnership { DoNotTransfer = 0, TransferLocalRef = 1, TransferGlobalRef = 2 }

    /// <summary>Marks an enum parameter bound from a Java int.</summary>
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }

    /// <summary>The Java native interface: there is no Java VM on this phone.</summary>
    public static class JNIEnv
    {
        public static IntPtr FindClass(Type type) => throw new NotSupportedException("no Java VM");

        public static IntPtr GetFieldID(IntPtr jclass, string name, string sig) => throw new NotSupportedException("no Java VM");

        public static void SetField(IntPtr jobject, IntPtr jfieldID, int val) => throw new NotSupportedException("no Java VM");
    }

    /// <summary>Resource ids of the app.</summary>
    public static class ResourceIdManager
    {
        /// <summary>Renumbers the resource ids of library projects; here all ids are the compiled constants, so there is nothing to renumber.</summary>
        public static void UpdateIdValues()
        {
        }
    }
}
