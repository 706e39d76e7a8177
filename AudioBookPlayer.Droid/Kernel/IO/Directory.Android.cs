/*
 * Registers an Android implementation of the shared directory interface with the Xamarin.Forms
 * dependency service; it gives the app data folder, lists files on primary external storage that
 * match a pattern, and turns a URI string into a file system path. Path lookup goes through
 * GetActualPathFromFile, which branches on the document provider's authority or on the URI scheme.
 * For provider-backed items it reads the _data column through getDataColumn, and a null or empty
 * result falls back to the URI's own path. The storage calls use the static activity for
 * permission requests, and GetActualPathFromFile takes its application context from that activity,
 * so it must be set first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text;
using AudioBookPlayer.Droid.Kernel.IO;
using Java.IO;
using Android.Content;
using Android.OS;
using Android.Provider;
using Android.App;
using Android.Content.PM;
using AndroidX.Core.Content;
using AndroidX.Core.App;
using Android.Database;
using Android.Net;

[assembly: Xamarin.Forms.Dependency(typeof(AudioBookPlayer.Droid.Kernel.IO.Directory_Android))]
namespace AudioBookPlayer.Droid.Kernel.IO
{
    class Directory_Android : AudioBookPlayer.Kernel.IO.IDirectory
    {
        /// <summary>
        /// Shared by every instance and set through aActivity; it is used for permission requests
        /// and as the source of the context for provider queries.
        /// </summary>
        static Activity _activity;
        public static Activity aActivity {
            get { return _activity; }
            set { _activity = value; }
        }
        
        String AudioBookPlayer.Kernel.IO.IDirectory.GetAppDirectory()
        {
            // The permission request is asynchronous, so the folder path below is still computed
            // and returned straight away, whatever the user answers.
            if (ContextCompat.CheckSelfPermission(Android.App.Application.Context,
            Android.Manifest.Permission.ReadExternalStorage) != Permission.Granted)
            {
                var permissions = new string[] { Android.Manifest.Permission.ReadExternalStorage };
                ActivityCompat.RequestPermissions(_activity, permissions, 0);
            }
            string root = "";
            {
                // API level 29 is Android 10; below it ApplicationData is used, and from it onward
                // LocalApplicationData.
                if((int)Android.OS.Build.VERSION.SdkInt < 29)
                {
                    root = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
                }
                else
                {
                    root = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
                }
                
                
                
            }

            return root;
        }
        /// <summary>
        /// Walks the whole primary external storage tree recursively for names that match
        /// filterExtension, a search pattern such as "*.mp3" that is passed unchanged to
        /// EnumerateFiles.
        /// </summary>
        private String[] GetFilesFromPublicStorage(string filterExtension)
        {
            var tmpList = new List<string>();

            
            var primaryStoragePath = Android.OS.Environment.ExternalStorageDirectory.AbsolutePath;
            if (ContextCompat.CheckSelfPermission(Android.App.Application.Context,
            Android.Manifest.Permission.ReadExternalStorage) != Permission.Granted)
            {
                var permissions = new string[] { Android.Manifest.Permission.ReadExternalStorage };
                ActivityCompat.RequestPermissions(_activity, permissions, 0);
            }

            try
            {
                // IgnoreInaccessible skips folders the app cannot open instead of throwing partway
                // through the walk; ReturnSpecialDirectories false leaves out "." and "..".
                System.IO.EnumerationOptions option = new EnumerationOptions() { IgnoreInaccessible = true, RecurseSubdirectories = true, ReturnSpecialDirectories = false };
                // ToList forces the whole enumeration inside the try, so an exception from the
                // walk is caught before AddRange runs and the returned array is empty.
                var files = Directory.EnumerateFiles(primaryStoragePath, filterExtension, option).ToList();
                tmpList.AddRange(files);
            }
            catch (Exception)
            {
                // Storage that cannot be read lists no files.
            }
            return tmpList.ToArray();
        }
        String[] AudioBookPlayer.Kernel.IO.IDirectory.GetFilesFromExternalStorage(string filterExtension)
        {
            return GetFilesFromPublicStorage(filterExtension);
        }

        String AudioBookPlayer.Kernel.IO.IDirectory.getRealFullPathNameFromURI(string uriPath) 
        {
            string result = "";
            Android.Net.Uri uri = Android.Net.Uri.Parse(uriPath);

            result = GetActualPathFromFile(uri);
            if (String.IsNullOrEmpty(result))
            {
                result = uri.Path;
            }
            return result;
        }

        string GetActualPathFromFile(Android.Net.Uri uri)
        {

            // Document URIs from the storage access framework are matched by provider authority,
            // and other URIs by scheme; a document URI with an unknown authority falls through to
            // the final null.
            if ((int)Android.OS.Build.VERSION.SdkInt >= 19 && DocumentsContract.IsDocumentUri(_activity.ApplicationContext, uri))
            {
                if (isExternalStorageDocument(uri))
                {
                    // Example: docId "primary:Audio/book.mp3" splits into type "primary" and
                    // "Audio/book.mp3", which gives the external storage root followed by
                    // "/Audio/book.mp3".
                    string docId = DocumentsContract.GetDocumentId(uri);
                    string[] split = docId.Split(':');
                    string type = split[0];

                    string fullPath = "" ;
                    // Below API 29 every volume is mapped under the primary storage root, whatever
                    // its type.
                    if ((int)Android.OS.Build.VERSION.SdkInt < 29 || "primary".Equals(type, StringComparison.OrdinalIgnoreCase))
                    {
                        fullPath = Android.OS.Environment.ExternalStorageDirectory?.ToString() + "/" + split[1];
                    }
                    else
                    {
                        // On API 29 and later another volume's path is built from its name, for
                        // example "/storage/1A2B-3C4D/Audio/book.mp3".
                        fullPath = "/storage/" + type + "/" + split[1];
                    }

                        return fullPath;

                }
                else if (isDownloadsDocument(uri))
                {

                    string id = DocumentsContract.GetDocumentId(uri);
                    // A non-numeric id such as "raw:/storage/emulated/0/Download/book.mp3" holds
                    // the path itself; any other leaves the raw URI path.
                    if (!long.TryParse(id, out long downloadId))
                    {
                        return id.StartsWith("raw:") ? id.Substring(4) : null;
                    }
                    Android.Net.Uri contentUri = ContentUris.WithAppendedId(
                            Android.Net.Uri.Parse("content://downloads/public_downloads"), downloadId);
                    return getDataColumn(_activity.ApplicationContext, contentUri, null, null);
                }
                else if (isMediaDocument(uri))
                {
                    String docId = DocumentsContract.GetDocumentId(uri);
                    String[] split = docId.Split(':');
                    String type = split[0];

                    // Types other than image, video and audio leave this null, and the raw URI path
                    // is used.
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

                    // split[1] is the row id in the chosen MediaStore table, so "audio:1234"
                    // selects the audio row whose _id is 1234.
                    String selection = "_id=?";
                    String[] selectionArgs = { split[1] };
                    if (contentUri == null)
                    {
                        return null;
                    }

                    return getDataColumn(_activity.ApplicationContext, contentUri, selection, selectionArgs);
                }
            }
            else if ("content".Equals(uri.Scheme, StringComparison.OrdinalIgnoreCase))
            {
                // For this authority the last path segment is returned as the result, and no query
                // is made.
                if (isGooglePhotosUri(uri))
                {
                    return uri.LastPathSegment;
                }

                return getDataColumn(_activity.ApplicationContext, uri, null, null);
            }
            else if ("file".Equals(uri.Scheme, StringComparison.OrdinalIgnoreCase))
            {
                return uri.Path;
            }
            return null;
        }

        /// <summary>
        /// Returns the first row's _data string from a content query, or null when the cursor is
        /// null or empty or when the query or column lookup throws; the finally block closes any
        /// cursor that was opened.
        /// </summary>
        public static String getDataColumn(Context context, Android.Net.Uri uri, String selection,
            String[] selectionArgs)
        {
            ICursor cursor = null;
            String column = "_data";
            // Only the _data column is requested; a provider without that column throws, and null
            // is returned.
            String[] projection = { column };

            try
            {
                cursor = context.ContentResolver.Query(uri, projection, selection, selectionArgs, null);
                if (cursor != null && cursor.MoveToFirst())
                {
                    int index = cursor.GetColumnIndexOrThrow(column);
                    return cursor.GetString(index);
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                if (cursor != null) cursor.Close();
            }
            return null;
        }
        /// <summary>
        /// Each of these helpers compares the URI authority with a fixed provider name,
        /// case-sensitively; a null authority gives false.
        /// </summary>
        public static bool isExternalStorageDocument(Android.Net.Uri uri)
        {
            return "com.android.externalstorage.documents".Equals(uri.Authority);
        }

        public static bool isDownloadsDocument(Android.Net.Uri uri)
        {
            return "com.android.providers.downloads.documents".Equals(uri.Authority);
        }

        public static bool isMediaDocument(Android.Net.Uri uri)
        {
            return "com.android.providers.media.documents".Equals(uri.Authority);
        }
        public static bool isGooglePhotosUri(Android.Net.Uri uri)
        {
            return "com.google.android.apps.photos.content".Equals(uri.Authority);
        }
    }
    }
