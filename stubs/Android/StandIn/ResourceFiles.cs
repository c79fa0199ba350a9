// Stand-in of the phone's resource loader: reads the app's layout, menu and values XML and finds
// drawable/mipmap files in the Resources folder copied beside the build output.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.Graphics;

namespace Android.StandIn
{
    public static class ResourceFiles
    {
        static readonly ConcurrentDictionary<string, XElement> files = new ConcurrentDictionary<string, XElement>();
        static Dictionary<string, XElement> values;

        /// <summary>Root element of Resources/FOLDER/NAME.xml (e.g. "layout", "menu", "xml"), null if missing.</summary>
        public static XElement Load(string folder, string name)
        {
            if (name == null) return null;
            return files.GetOrAdd(folder + "/" + name, k =>
            {
                var p = Path.Combine(Phone.ResourcesDir, folder, name + ".xml");
                return System.IO.File.Exists(p) ? XDocument.Load(p).Root : null;
            });
        }

        static Dictionary<string, XElement> Values()
        {
            if (values != null) return values;
            var d = new Dictionary<string, XElement>();
            var dir = Path.Combine(Phone.ResourcesDir, "values");
            if (Directory.Exists(dir))
                foreach (var f in Directory.GetFiles(dir, "*.xml"))
                    foreach (var e in XDocument.Load(f).Root.Elements())
                    {
                        var type = e.Name.LocalName == "item" ? (string)e.Attribute("type") : e.Name.LocalName.EndsWith("array") ? "array" : e.Name.LocalName;
                        d[type + "/" + (string)e.Attribute("name")] = e;
                    }
            return values = d;
        }

        /// <summary>A value (string, color, dimen, bool, integer) by type and name, references resolved.</summary>
        public static string Value(string type, string name) =>
            Values().TryGetValue(type + "/" + name, out var e) ? Resolve(Unescape(e.Value)) : null;

        /// <summary>The items of a string-array / integer-array / array.</summary>
        public static string[] Array(string name) =>
            Values().TryGetValue("array/" + name, out var e) ? e.Elements().Select(i => Resolve(Unescape(i.Value))).ToArray() : null;

        /// <summary>A layout attribute's value: @string/x, @color/x … looked up, literals unescaped.</summary>
        public static string Resolve(string s)
        {
            if (s == null || !s.StartsWith("@") || s.StartsWith("@android:")) return s;
            var parts = s.Substring(1).Split('/');
            return parts.Length == 2 && parts[0] != "id" && parts[0] != "+id" ? Value(parts[0], parts[1]) ?? s : s;
        }

        static string Unescape(string s)
        {
            s = s.Trim();
            if (s.Length > 1 && s[0] == '"' && s[s.Length - 1] == '"') s = s.Substring(1, s.Length - 2);
            return s.Replace("\\n", "\n").Replace("\\t", "\t").Replace("\\'", "'").Replace("\\\"", "\"").Replace("\\@", "@");
        }

        /// <summary>The id of "@+id/x", "@id/x", "@android:id/x".</summary>
        public static int IdOf(string s) => ResId(s.Replace("@+", "@"));

        /// <summary>The resource id of a reference "@type/name" (app's Resource class, or Android.Resource for @android:).</summary>
        public static int ResId(string s)
        {
            if (s == null || !s.StartsWith("@")) return 0;
            var parts = s.Substring(1).Split('/');
            if (parts.Length != 2) return 0;
            if (!parts[0].StartsWith("android:")) return Phone.ResourceId(parts[0], parts[1]);
            var t = typeof(ResourceFiles).Assembly.GetType("Android.Resource+" + char.ToUpperInvariant(parts[0][8]) + parts[0].Substring(9));
            var f = t?.GetFields().FirstOrDefault(x => string.Equals(x.Name.Replace("_", ""), parts[1].Replace("_", ""), StringComparison.OrdinalIgnoreCase));
            return f == null ? 0 : Convert.ToInt32(f.GetValue(null));
        }

        /// <summary>"@drawable/name" (or mipmap, color…) of a resource id, for the screen print.</summary>
        public static string Ref(int id)
        {
            var name = Phone.ResourceName(id);
            var type = new[] { "drawable", "mipmap", "color", "layout", "string" }.FirstOrDefault(t => Phone.ResourceId(t, name) == id);
            return name == null ? "#" + id : "@" + (type == null ? "" : type + "/") + name;
        }

        /// <summary>A colour literal (#RGB, #ARGB, #RRGGBB, #AARRGGBB) or @color/x; null otherwise.</summary>
        public static Color? ColorOf(string s)
        {
            s = Resolve(s);
            if (s == null || !s.StartsWith("#")) return null;
            var h = s.Substring(1);
            if (h.Length <= 4) h = string.Concat(h.Select(c => new string(c, 2)));
            if (h.Length == 6) h = "ff" + h;
            return uint.TryParse(h, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var v) ? new Color(unchecked((int)v)) : (Color?)null;
        }

        /// <summary>The file of a drawable or mipmap resource id (any density folder), null if none.</summary>
        public static string File(int id)
        {
            var name = Phone.ResourceName(id);
            if (name == null || !Directory.Exists(Phone.ResourcesDir)) return null;
            return Directory.GetDirectories(Phone.ResourcesDir)
                .Where(d => System.IO.Path.GetFileName(d).StartsWith("drawable") || System.IO.Path.GetFileName(d).StartsWith("mipmap"))
                .SelectMany(d => Directory.GetFiles(d, name + ".*"))
                .OrderBy(f => f.EndsWith(".xml")).FirstOrDefault();
        }
    }
}
