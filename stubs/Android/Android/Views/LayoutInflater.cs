// Stand-in of Android.Views.LayoutInflater: builds view trees from Resources/layout/NAME.xml
// (element name → view class, attributes → view state, <include> and <merge> followed).
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.StandIn;

namespace Android.Views
{
    public class LayoutInflater : Java.Lang.Object
    {
        static readonly ConcurrentDictionary<string, Type> types = new ConcurrentDictionary<string, Type>();

        public LayoutInflater(Context context) { Context = context; }

        public Context Context { get; }

        public static LayoutInflater From(Context context) => new LayoutInflater(context);

        public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var x = Layout(resource);
            // A merge layout is added to root even when attachToRoot is false, and a null root
            // fails only at its first child, while Android throws InflateException unless a root
            // is given and attachToRoot is true.
            if (x.Name.LocalName == "merge")
            {
                AddChildren(x, root);
                return root;
            }
            var v = Create(x);
            if (root != null && attachToRoot) { root.AddView(v); return root; }
            return v;
        }

        static XElement Layout(int resource) => ResourceFiles.Load("layout", Phone.ResourceName(resource))
            ?? throw new System.IO.FileNotFoundException("layout resource not found: " + resource);

        void AddChildren(XElement parent, ViewGroup group)
        {
            foreach (var e in parent.Elements())
            {
                var tag = e.Name.LocalName;
                if (tag == "include")
                {
                    var x = Layout(ResourceFiles.ResId((string)e.Attribute("layout")));
                    if (x.Name.LocalName == "merge") { AddChildren(x, group); continue; }
                    var v = Create(x);
                    foreach (var a in e.Attributes().Where(a => a.Name.LocalName == "id" || a.Name.LocalName == "visibility"))
                        v.SetAttribute(a.Name.LocalName, a.Value);
                    group.AddView(v);
                }
                else if (tag != "requestFocus" && tag != "tag") group.AddView(Create(e));
            }
        }

        View Create(XElement e)
        {
            var tag = e.Name.LocalName == "view" ? (string)e.Attribute("class") : e.Name.LocalName;
            var v = (View)Activator.CreateInstance(types.GetOrAdd(tag, ViewType), Context);
            foreach (var a in e.Attributes())
                if (!a.IsNamespaceDeclaration) v.SetAttribute(a.Name.LocalName, a.Value);
            if (v is ViewGroup g) AddChildren(e, g);
            return v;
        }

        /// <summary>`TextView` → Android.Widget.TextView, `android.support.v7.widget.Toolbar` →
        /// Android.Support.V7.Widget.Toolbar, an app class by its full name; others a plain group.</summary>
        static Type ViewType(string tag)
        {
            var asm = typeof(View).Assembly;
            Type t;
            if (tag.Contains('.'))
            {
                var net = string.Join(".", tag.Replace("com.google.android.", "android.").Split('.').Select(s => char.ToUpperInvariant(s[0]) + s.Substring(1)));
                t = asm.GetType(net) ?? Phone.AppAssembly?.GetTypes().FirstOrDefault(x => string.Equals(x.FullName, tag, StringComparison.OrdinalIgnoreCase));
            }
            else t = asm.GetType("Android.Widget." + tag) ?? asm.GetType("Android.Views." + tag) ?? asm.GetType("Android.Webkit." + tag);
            // An unknown, abstract or non-view class becomes a LinearLayout here, while Android
            // fails the inflation with InflateException.
            return t != null && typeof(View).IsAssignableFrom(t) && !t.IsAbstract ? t : typeof(Android.Widget.LinearLayout);
        }
    }
}
