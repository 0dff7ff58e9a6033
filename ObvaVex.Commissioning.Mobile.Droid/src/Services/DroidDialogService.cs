/*
 * Implements file and folder picking on Android over the system content chooser. A GET_CONTENT
 * intent is built from the requested file name and extension, then launched on the foreground
 * through the current activity, which returns the chosen intent. The first BrowseFile returns a
 * real file path when the picked URI resolves to an existing file. Otherwise it copies the content
 * into the app's external files directory, after checking that the target stays inside that
 * directory and has the requested extension. The second BrowseFile returns an open stream and the
 * display name instead of copying. GetPath and its helpers map document, content and file URIs to
 * file-system paths where the providers expose them.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using Android.App;
using Android.Content;
using Android.Database;
using Android.Net;
using Android.OS;
using Android.Provider;
using Android.Widget;
using ObvaVex.Commissioning.DataModels;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.Services.Contracts;
using ObvaVex.Components;
using ObvaVex.Components.Services;
using ObvaVex.Mobile.Contracts;
using ObvaVex.Utils;
using Xamarin.Essentials;
using AndroidX.Core.Content;
using Java.IO;

namespace ObvaVex.Commissioning.Mobile.Droid.Services
{
    public class DroidDialogService : MobileDialogService
    {
        private const string DIALOG_TAG = "DIALOG_TAG";

        public DroidDialogService(IDispatcherService dispatcherService, ILoadingService loadingService, IPopupService popupService) : base(dispatcherService, loadingService, popupService)
        {
        }

        #region --- Override methods ---

        /// <summary>
        /// Returns a one-element path array, or null on cancellation, rejection or any failure.
        /// </summary>
        public override string[] BrowseFile(DialogFileSettings settings)
        {
            Intent intent = new Intent();
            if (!String.IsNullOrEmpty(settings.DefaultFileName))
            {
                intent.SetData(Android.Net.Uri.Parse("file:///" + settings.DefaultFileName));
            }

            // The MIME filter is application/ followed by the raw extension, for example "pdf"
            // gives "application/pdf". With no extension any application type is allowed.
            if (string.IsNullOrEmpty(settings.DefaultExtension))
            {
                intent.SetType("application/*");
            }
            else
            {
                intent.SetType($"application/{settings.DefaultExtension}");
            }

            intent.SetAction(Intent.ActionGetContent);

            // The chooser runs on the foreground, and its resulting intent comes back here. A null
            // result leads to a null return.
            Intent result = ExecuteForeground<Intent>(delegate
            {
                return ((IIntentsLauncher)Platform.CurrentActivity).StartActivityWaitForResult(Intent.CreateChooser(intent, settings.Title));
                }
            );

            if (result != null)
            {
                try
                {
                    Android.Net.Uri uri = result.Data;
                    // The path may be null when the URI maps to no readable path.
                    string realPath = GetPath(Platform.CurrentActivity, uri);

                    // Direct link
                    if (System.IO.File.Exists(realPath))
                    {
                        return new string[] { realPath };
                    }

                    // Indirect link to internal appdata path
                    string fileName = null;
                    // A provider that reports no MIME type gives no name columns to query, so the
                    // name is taken from the resolved path or, failing that, from the URI text.
                    if (Platform.CurrentActivity.ContentResolver.GetType(uri) == null)
                    {
                        if (realPath == null)
                        {
                            fileName = Path.GetFileName(uri.ToString());
                        }
                        else
                        {
                            fileName = Path.GetFileName(realPath);
                        }
                    }
                    else
                    {
                        // Otherwise the provider's display name column is read from the first row.
                        var returnCursor = Platform.CurrentActivity.ContentResolver.Query(result.Data, null, null, null, null);
                        int nameIndex = returnCursor.GetColumnIndex(OpenableColumns.DisplayName);
                        int sizeIndex = returnCursor.GetColumnIndex(OpenableColumns.Size);
                        returnCursor.MoveToFirst();
                        fileName = returnCursor.GetString(nameIndex);
                        returnCursor.Close();
                    }

                    // Copies go into the app's external files directory.
                    string destinationPath = Platform.CurrentActivity.GetExternalFilesDir(null).ToString();
                    try
                    {
                        string normalizedFilename = PathUtils.Combine(destinationPath, fileName);

                        // Containment check with a trailing separator. With root "/a/files", a
                        // name "../x" resolves to "/a/x" and is rejected. A sibling "/a/files2/x"
                        // also fails, because the root becomes "/a/files/".
                        string destinationRoot = Path.GetFullPath(destinationPath).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                        if (!Path.GetFullPath(normalizedFilename).StartsWith(destinationRoot, StringComparison.Ordinal))
                        {
                            return null;
                        }

                        // The extension comparison ignores leading dots but is ordinal and
                        // case-sensitive, so "PDF" does not match a requested "pdf".
                        if (!string.IsNullOrEmpty(settings.DefaultExtension) && Path.GetExtension(normalizedFilename).TrimStart('.') != settings.DefaultExtension.TrimStart('.'))
                        {
                            return null;
                        }

                        // The file is overwritten if it already exists in the destination.
                        CopyFileStream(new Java.IO.File(normalizedFilename), uri, Platform.CurrentActivity);
                        // A failed copy deletes the destination, so the file's existence here
                        // signals success.
                        if (System.IO.File.Exists(normalizedFilename))
                        {
                            return new string[] { normalizedFilename };
                        }
                    }
                    catch
                    {
                        return null;
                    }
                }
                catch
                {
                    return null;
                }
            }

            return null;
        }



        /// <summary>
        /// Uses the same picker as the path-based overload but hands back the provider's input
        /// stream. The caller owns and must dispose that stream, and fileName receives the display
        /// name. Every failure path sets fileName to null and returns null.
        /// </summary>
        public override Stream BrowseFile(string title, string defaultFileName, string defaultExtension, out string fileName)
        {
            Intent intent = new Intent();
            if (!String.IsNullOrEmpty(defaultFileName))
            {
                intent.SetData(Android.Net.Uri.Parse("file:///" + defaultFileName));
            }

            if (string.IsNullOrEmpty(defaultExtension))
            {
                intent.SetType("application/*");
            }
            else
            {
                intent.SetType($"application/{defaultExtension}");
            }

            intent.SetAction(Intent.ActionGetContent);

            Intent result = ExecuteForeground<Intent>(delegate
            {
                return ((IIntentsLauncher)Platform.CurrentActivity).StartActivityWaitForResult(Intent.CreateChooser(intent, title));
                }
            );

            if (result != null)
            {
                try
                {
                    Android.Net.Uri uri = result.Data;

                    // Indirect link to internal appdata path
                    if (Platform.CurrentActivity.ContentResolver.GetType(uri) == null)
                    {
                        string realPath = GetPath(Platform.CurrentActivity, uri);
                        if (realPath == null)
                        {
                            fileName = Path.GetFileName(uri.ToString());
                        }
                        else
                        {
                            fileName = Path.GetFileName(realPath);
                        }
                    }
                    else
                    {
                        var returnCursor = Platform.CurrentActivity.ContentResolver.Query(result.Data, null, null, null, null);
                        int nameIndex = returnCursor.GetColumnIndex(OpenableColumns.DisplayName);
                        int sizeIndex = returnCursor.GetColumnIndex(OpenableColumns.Size);
                        returnCursor.MoveToFirst();
                        fileName = returnCursor.GetString(nameIndex);
                        returnCursor.Close();
                    }

                    string destinationPath = Platform.CurrentActivity.GetExternalFilesDir(null).ToString();
                    try
                    {
                        string normalizedFilename = PathUtils.Combine(destinationPath, fileName);
                        // The stream is read straight from the picked URI, and nothing is copied
                        // to disk.
                        return Platform.CurrentActivity.ContentResolver.OpenInputStream(uri);
                    }
                    catch
                    {
                        fileName = null;
                        return null;
                    }
                }
                catch
                {
                    fileName = null;
                    return null;
                }
            }
            else
            {
                fileName = null;
                return null;
            }
        }

        /// <summary>
        /// Returns the chosen tree URI as a string, not a file-system path, or null when no result
        /// comes back.
        /// </summary>
        public override string BrowseFolder(string defaultFolderName = null)
        {
            Intent intent = new Intent(Intent.ActionOpenDocumentTree);
            string path = null;

            // The delegate writes to the captured local, so the return value depends on the
            // foreground call completing before this method returns.
            ExecuteForeground(delegate
            {
                Intent result = ((IIntentsLauncher)Platform.CurrentActivity).StartActivityWaitForResult(intent);
                if (result == null)
                {
                    return;
                }

                path = result.DataString;
            });

            return path;
        }

        #endregion

        #region --- Internal methods ---

        // Copy an InputStream to a File.
        private void CopyFileStream(Java.IO.File dest, Android.Net.Uri uri, Context context)
        {
            // Both streams are disposed by the using blocks even when copying fails.
            try
            {
                using (System.IO.Stream inputStream = context.ContentResolver.OpenInputStream(uri))
                using (var os = new FileOutputStream(dest))
                {
                    // Data is copied in 1024-byte chunks until Read returns 0.
                    byte[] buffer = new byte[1024];

                    int length;
                    while ((length = inputStream.Read(buffer, 0, buffer.Length)) > 0)
                        os.Write(buffer, 0, length);
                }
            }
            catch
            {
                // On any failure the partial destination file is deleted rather than left
                // truncated.
                dest.Delete();
            }
        }

        /**
         * Get a file path from a Uri. This will get the the path for Storage Access
         * Framework Documents, as well as the _data field for the MediaStore and
         * other file-based ContentProviders.
         *
         * @param context The context.
         * @param uri The Uri to query.
         */

        public static string GetPath(Context context, Android.Net.Uri uri)
        {
            // Document URIs are checked only from API 19 on. Older devices fall through to the
            // scheme checks.
            bool isKitKat = Build.VERSION.SdkInt >= BuildVersionCodes.Kitkat;
            if (isKitKat && DocumentsContract.IsDocumentUri(context, uri))
            {
                // ExternalStorageProvider
                if (IsExternalStorageDocument(uri))
                {
                    string docId = DocumentsContract.GetDocumentId(uri);
                    // Document ids have the form "volume:relative". For example,
                    // "primary:Download/a.pdf" yields the external storage root plus
                    // "/Download/a.pdf".
                    string[] split = docId.Split(':');
                    string type = split[0];

                    if ("primary".Equals(type, StringComparison.OrdinalIgnoreCase))
                    {
                        // Volumes other than primary fall through and return null.
                        return Android.OS.Environment.ExternalStorageDirectory.AbsolutePath + "/" + split[1];
                    }
                }
                // DownloadsProvider
                else if (IsDownloadsDocument(uri))
                {
                    string id = DocumentsContract.GetDocumentId(uri);
                    Android.Net.Uri contentUri = uri;
                    // Below API 29 a Downloads id can carry the path directly, or be a number for
                    // the public downloads table. From API 29 on, the original URI is queried as
                    // is.
                    if (Build.VERSION.SdkInt < BuildVersionCodes.Q)
                    {
                        if (id.StartsWith("raw:", StringComparison.Ordinal))
                        {
                            // The "raw:" prefix is four characters, so "raw:/storage/x.pdf" gives
                            // "/storage/x.pdf".
                            return id.Substring(4);
                        }

                        if (long.TryParse(id, out long numericId))
                        {
                            contentUri = ContentUris.WithAppendedId(
                              Android.Net.Uri.Parse("content://downloads/public_downloads"), numericId);
                        }
                    }
                    
                    return GetDataColumn(context, contentUri, null, null);
                }
                // MediaProvider
                else if (IsMediaDocument(uri))
                {
                    // An id such as "image:42" selects the external images table with "_id=42". A
                    // type other than image, video or audio leaves the content URI null.
                    string docId = DocumentsContract.GetDocumentId(uri);
                    string[] split = docId.Split(':');
                    string type = split[0];

                    Android.Net.Uri contentUri = null;
                    if ("image".Equals(type))
                    {
                        contentUri = MediaStore.Images.Media.ExternalContentUri;
                    }
                    else if ("video".Equals(type))
                    {
                        contentUri = MediaStore.Video.Media.ExternalContentUri;
                    }
                    else if ("audio".Equals(type))
                    {
                        contentUri = MediaStore.Audio.Media.ExternalContentUri;
                    }

                    string selection = "_id=?";
                    string[] selectionArgs = new string[] {
            split[1]
          };

                    return GetDataColumn(context, contentUri, selection, selectionArgs);
                }
            }
            else if ("content".Equals(uri.Scheme, StringComparison.OrdinalIgnoreCase))
            {
                // Return the remote address
                if (IsGooglePhotosUri(uri))
                {
                    return uri.LastPathSegment;
                }

                return GetDataColumn(context, uri, null, null);
            }
            else if ("file".Equals(uri.Scheme, StringComparison.OrdinalIgnoreCase))
            {
                return uri.Path;
            }

            // Any other document authority or scheme yields null.
            return null;
        }

        /**
         * Get the value of the data column for this Uri. This is useful for
         * MediaStore Uris, and other file-based ContentProviders.
         *
         * @param context The context.
         * @param uri The Uri to query.
         * @param selection (Optional) Filter used in the query.
         * @param selectionArgs (Optional) Selection arguments used in the query.
         * @return The value of the _data column, which is typically a file path.
         */

        public static string GetDataColumn(Context context, Android.Net.Uri uri, string selection, string[] selectionArgs)
        {
            ICursor cursor = null;
            // Only the _data column is projected, so the result is that column of the first row.
            string column = "_data";
            string[] projection = { column };

            try
            {
                cursor = context.ContentResolver.Query(uri, projection, selection, selectionArgs, null);
                // A null cursor or an empty result falls through to null.
                if (cursor != null && cursor.MoveToFirst())
                {
                    int index = cursor.GetColumnIndexOrThrow(column);
                    return cursor.GetString(index);
                }
            }
            finally
            {
                // The cursor is closed in every case, including when a lookup throws.
                if (cursor != null)
                    cursor.Close();
            }
            return null;
        }

        /**
         * @param uri The Uri to check.
         * @return Whether the Uri authority is ExternalStorageProvider.
         */

        public static bool IsExternalStorageDocument(Android.Net.Uri uri)
        {
            // The comparison is exact and case-sensitive. A null authority gives false.
            return "com.android.externalstorage.documents".Equals(uri.Authority);
        }

        /**
         * @param uri The Uri to check.
         * @return Whether the Uri authority is DownloadsProvider.
         */

        public static bool IsDownloadsDocument(Android.Net.Uri uri)
        {
            return "com.android.providers.downloads.documents".Equals(uri.Authority);
        }

        /**
         * @param uri The Uri to check.
         * @return Whether the Uri authority is MediaProvider.
         */

        public static bool IsMediaDocument(Android.Net.Uri uri)
        {
            return "com.android.providers.media.documents".Equals(uri.Authority);
        }

        /**
         * @param uri The Uri to check.
         * @return Whether the Uri authority is Google Photos.
         */

        public static bool IsGooglePhotosUri(Android.Net.Uri uri)
        {
            return "com.google.android.apps.photos.content".Equals(uri.Authority);
        }
        #endregion
    }
}
