// Stand-in of Android.Support.V4.Content: ContextCompat (permissions, colours), FileProvider (content://
// URIs for files in the device folder, kept in Phone.ContentFiles for the apps that open them) and PackageInfoCompat.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.StandIn;

namespace Android.Support.V4.Content
{
    public class ContextCompat : Java.Lang.Object
    {
        public static Android.Content.PM.Permission CheckSelfPermission(Context context, string permission) => context.CheckSelfPermission(permission);

        // The app's colours from Resources/values, the framework's (ids below 0x7f000000) from their known values.
        public static int GetColor(Context context, int id)
        {
            // Only two framework colours are known here, and any other framework id throws
            // NotFoundException, while Android resolves every framework colour.
            string value = id < 0x7f000000 ? (Framework.TryGetValue(id, out var v) ? v : null) : ResourceFiles.Value("color", Phone.ResourceName(id));
            return value != null ? Android.Graphics.Color.ParseColor(value)
                : throw new Android.Content.Res.Resources.NotFoundException("Resource ID #0x" + id.ToString("x"));
        }

        static readonly Dictionary<int, string> Framework = new Dictionary<int, string>
        {
            [0x01060014] = "#ff99cc00", [0x01060017] = "#ffcc0000", // holo_green_light, holo_red_dark
        };
    }

    public class FileProvider : Java.Lang.Object
    {
        // content://<authority>/<root name>/<path below the root>, with the roots of the provider's paths
        // file (the manifest's FILE_PROVIDER_PATHS meta-data), as the support library does.
        public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file)
        {
            XNamespace a = "http://schemas.android.com/apk/res/android";
            var manifest = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml")).Root;
            var res = (string)manifest.Descendants("provider").Where(p => (string)p.Attribute(a + "authorities") == authority).Elements("meta-data")
                .FirstOrDefault(m => (string)m.Attribute(a + "name") == "android.support.FILE_PROVIDER_PATHS")?.Attribute(a + "resource");
            var paths = res == null ? null : ResourceFiles.Load("xml", res.Substring(res.IndexOf('/') + 1));
            if (paths == null) throw new Java.Lang.IllegalArgumentException("Couldn't find meta-data for provider with authority " + authority);
            string path = Path.GetFullPath(file.AbsolutePath);
            // The first matching root is taken, while the support library takes the most specific
            // (longest) matching root.
            var root = paths.Elements().Select(e => (Name: (string)e.Attribute("name"), Dir: Root(e)))
                .FirstOrDefault(r => r.Dir != null && (path + "/").StartsWith(r.Dir.TrimEnd('/') + "/"));
            if (root.Name == null) throw new Java.Lang.IllegalArgumentException("Failed to find configured root that contains " + path);
            string rel = path.Substring(root.Dir.TrimEnd('/').Length).TrimStart('/');
            string uri = "content://" + authority + "/" + Uri.EscapeDataString(root.Name) + "/" + string.Join("/", rel.Split('/').Select(Uri.EscapeDataString));
            lock (Phone.ContentFiles) Phone.ContentFiles[uri] = path;
            return Android.Net.Uri.Parse(uri);
        }

        static string Root(XElement e)
        {
            string sub = (string)e.Attribute("path") ?? "";
            // Only external-path and root-path are mapped, so files-path, cache-path and the other
            // external kinds never match, while the support library maps them to the app's
            // folders.
            string dir = e.Name.LocalName switch
            {
                "external-path" => Android.OS.Environment.ExternalStorageDirectory.AbsolutePath,
                "root-path" => "/",
                _ => null,
            };
            return dir == null ? null : Path.GetFullPath(Path.Combine(dir, sub.TrimStart('/')));
        }
    }
}

namespace Android.Support.V4.Content.PM
{
    public class PackageInfoCompat : Java.Lang.Object
    {
        public static long GetLongVersionCode(Android.Content.PM.PackageInfo info) => info.LongVersionCode;
    }
}
