// Stand-in for Android.Content, Android.Net, Android.Provider and Android.Database: the app's assets,
// URIs and a content resolver that holds no rows.
using System;
using System.IO;

namespace Android.Content
{
    public class Context
    {
        public AssetManager Assets { get; } = new AssetManager();

        public ContentResolver ContentResolver { get; } = new ContentResolver();
    }

    /// <summary>The Droid project's Assets folder, copied beside the program.</summary>
    public class AssetManager
    {
        public Stream Open(string fileName)
        {
            return File.OpenRead(Path.Combine(AppContext.BaseDirectory, "Assets", fileName));
        }
    }

    public class ContentResolver
    {
        /// <summary>No provider on this device answers a query.</summary>
        public Android.Database.ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder)
        {
            return null;
        }
    }

    public static class ContentUris
    {
        public static Android.Net.Uri WithAppendedId(Android.Net.Uri contentUri, long id)
        {
            return Android.Net.Uri.Parse(contentUri + "/" + id);
        }
    }
}

namespace Android.Content.PM
{
    public enum Permission
    {
        Granted = 0
    }
}

namespace Android.Database
{
    public interface ICursor
    {
        bool MoveToFirst();
        int GetColumnIndexOrThrow(string columnName);
        string GetString(int columnIndex);
        void Close();
    }
}

namespace Android.Net
{
    /// <summary>scheme://authority/path, or a bare path with no scheme.</summary>
    public class Uri
    {
        readonly string _text;

        Uri(string text)
        {
            _text = text;
            string rest = text;
            int colon = text.IndexOf(':');
            // Text with a colon but no '/', '?' or '#' gets no scheme here, while Android's Uri
            // still splits a scheme off at the colon.
            if (colon > 0 && text.IndexOfAny(new[] { '/', '?', '#' }) > colon)
            {
                Scheme = text.Substring(0, colon);
                rest = text.Substring(colon + 1);
            }
            if (rest.StartsWith("//"))
            {
                int slash = rest.IndexOf('/', 2);
                Authority = slash < 0 ? rest.Substring(2) : rest.Substring(2, slash - 2);
                rest = slash < 0 ? "" : rest.Substring(slash);
            }
            int end = rest.IndexOfAny(new[] { '?', '#' });
            Path = System.Uri.UnescapeDataString(end < 0 ? rest : rest.Substring(0, end));
        }

        public static Uri Parse(string uriString) => new Uri(uriString);

        public string Scheme { get; }
        public string Authority { get; }
        public string Path { get; }
        public string LastPathSegment => Path.TrimEnd('/').Split('/')[^1];

        public override string ToString() => _text;
    }
}

namespace Android.Provider
{
    public static class DocumentsContract
    {
        const string Document = "/document/";

        public static bool IsDocumentUri(Android.Content.Context context, Android.Net.Uri uri)
        {
            // Any content URI whose path starts with /document/ counts here, whatever its
            // authority, while Android also requires a documents provider for it.
            return uri.Scheme == "content" && uri.Path.StartsWith(Document);
        }

        public static string GetDocumentId(Android.Net.Uri uri)
        {
            // This returns all of the decoded path after /document/, slashes included, while
            // Android returns only the next path segment.
            return uri.Path.Substring(Document.Length);
        }
    }

    public static class MediaStore
    {
        public static class Images
        {
            public static class Media
            {
                public static Android.Net.Uri ExternalContentUri { get; } = Android.Net.Uri.Parse("content://media/external/images/media");
            }
        }

        public static class Video
        {
            public static class Media
            {
                public static Android.Net.Uri ExternalContentUri { get; } = Android.Net.Uri.Parse("content://media/external/video/media");
            }
        }

        public static class Audio
        {
            public static class Media
            {
                public static Android.Net.Uri ExternalContentUri { get; } = Android.Net.Uri.Parse("content://media/external/audio/media");
            }
        }
    }
}
