// Stand-in of Android.Content.ContentResolver: opens content:// and file:// uris onto the device folder
// and answers the media store's queries for the gallery's pictures.
using System.IO;
using Android.Database;
using Android.StandIn;

namespace Android.Content
{
    public class ContentResolver : Java.Lang.Object
    {
        internal static readonly ContentResolver Instance = new ContentResolver();

        public Stream OpenInputStream(Android.Net.Uri uri) => File.OpenRead(Phone.ContentPath(uri.ToString()));

        /// <summary>
        /// A picked document (…/document/image:ID) answers its document id; the media store's images
        /// (content://media/external/images/media with "_id =? ") answer the file path in "_data".
        /// </summary>
        public ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder)
        {
            var u = System.Uri.UnescapeDataString(uri.ToString());
            if (u.Contains("/document/"))
                return new MatrixCursor(new[] { "document_id" }).AddRow(u.Substring(u.LastIndexOf('/') + 1));
            var c = new MatrixCursor(new[] { "_id", "_data" });
            lock (Phone.Media)
                for (int i = 0; i < Phone.Media.Count; i++)
                    if (selectionArgs == null || selectionArgs.Length == 0 || selectionArgs[0] == (i + 1).ToString())
                        c.AddRow((i + 1).ToString(), Phone.Media[i]);
            return c;
        }
    }
}
