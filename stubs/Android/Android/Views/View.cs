// Stand-in of Android.Views: views keeping their state and raising their events, view groups,
// the screen print of a view tree (Describe), windows and the theme wrapper.
using System;
using System.Collections.Generic;
using System.Text;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.StandIn;

namespace Android.Views
{
    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }

    [Flags]
    public enum GravityFlags { NoGravity = 0, Left = 3, Right = 5 }

    public class View : Java.Lang.Object
    {
        public const int NoId = -1;
        /// <summary>
        /// One static field holds the focus for all views, so only one view in the process can be
        /// focused at a time; Android keeps a focused view per window.
        /// </summary>
        static View focused;

        public View(Context context) { Context = context; }

        public Context Context { get; }
        public int Id { get; set; } = NoId;
        public ViewGroup Parent { get; internal set; }
        public ViewStates Visibility { get; set; }
        public virtual bool Enabled { get; set; } = true;
        public bool Focusable { get; set; } = true;
        public Java.Lang.Object Tag { get; set; }
        public ViewGroup.LayoutParams LayoutParameters { get; set; }
        public Drawable Background { get; set; }
        /// <summary>
        /// Width and Height are always 0 here because nothing is measured; on Android they give the
        /// size from the last layout.
        /// </summary>
        public int Height => 0;
        public int Width => 0;
        /// <summary>
        /// This is always null here; on Android an attached view returns its window's token.
        /// </summary>
        public Android.OS.IBinder WindowToken => null;

        /// <summary>Visible on the screen: it and all its parents are Visible.</summary>
        public bool IsShown => Visibility == ViewStates.Visible && (Parent == null || Parent.IsShown);
        public bool HasFocus => focused == this;

        public bool RequestFocus() { if (!Focusable || !IsShown) return false; focused = this; return true; }
        public void ClearFocus() { if (focused == this) focused = null; }
        public View FindFocus() => focused != null && FindViewByRef(focused) ? focused : null;
        bool FindViewByRef(View v) { for (; v != null; v = v.Parent) if (v == this) return true; return false; }

        /// <summary>
        /// All four values are ignored, whereas Android keeps them as the view's padding.
        /// </summary>
        public void SetPadding(int left, int top, int right, int bottom) { }
        public void SetBackgroundColor(Color color) => Background = new ColorDrawable(color);
        public void SetBackgroundResource(int resid) => Background = new Drawable(ResourceFiles.Ref(resid));
        public void BringToFront() { var p = Parent; if (p == null) return; p.RemoveView(this); p.AddView(this); }

        public event EventHandler Click;
        public event EventHandler<LongClickEventArgs> LongClick;

        /// <summary>The user taps the view (the device's "tap"); nothing happens when it is hidden or disabled.</summary>
        public virtual bool PerformClick()
        {
            // Android's PerformClick calls the click listener even on a disabled or hidden view;
            // this stub returns false and raises nothing.
            if (!Enabled || !IsShown) return false;
            Click?.Invoke(this, EventArgs.Empty);
            return Click != null;
        }

        public bool PerformLongClick()
        {
            if (!Enabled || !IsShown || LongClick == null) return false;
            var e = new LongClickEventArgs(true);
            LongClick(this, e);
            return e.Handled;
        }

        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);
        public virtual View FindViewById(int id) => id != NoId && id == Id ? this : null;

        /// <summary>The view's id name from the app's Resource class, or null.</summary>
        public string IdName => Id == NoId ? null : Phone.ResourceName(Id) ?? Id.ToString();

        /// <summary>Prints the view for the screen dump: `id-name: Type "text" [states]`, hidden views left out.</summary>
        public virtual void Describe(StringBuilder sb, int depth) { if (Visibility == ViewStates.Visible) DescribeLine(sb, depth); }

        protected void DescribeLine(StringBuilder sb, int depth)
        {
            sb.Append(' ', depth * 2).Append(IdName ?? "-").Append(": ").Append(GetType().Name);
            var text = DescribeText();
            if (text != null) sb.Append(" \"").Append(text.Replace("\r", "").Replace("\n", "\\n")).Append('"');
            var states = new List<string>();
            States(states);
            if (states.Count > 0) sb.Append(" [").Append(string.Join(", ", states)).Append(']');
            sb.AppendLine();
        }

        protected virtual string DescribeText() => null;

        protected virtual void States(List<string> states)
        {
            if (!Enabled) states.Add("disabled");
            if (focused == this) states.Add("focused");
            if (Background != null) states.Add("bg " + Background);
        }

        /// <summary>The visible texts of the view (a list row in one line).</summary>
        internal virtual void Summary(List<string> parts) { }

        /// <summary>Takes an attribute of a layout file (android:/app: name without prefix).</summary>
        protected internal virtual void SetAttribute(string name, string value)
        {
            switch (name)
            {
                case "id": Id = ResourceFiles.IdOf(value); break;
                case "visibility": Visibility = value == "gone" ? ViewStates.Gone : value == "invisible" ? ViewStates.Invisible : ViewStates.Visible; break;
                case "enabled": Enabled = value != "false"; break;
                case "focusable": Focusable = value != "false"; break;
                case "background":
                    var c = ResourceFiles.ColorOf(value);
                    if (c.HasValue) SetBackgroundColor(c.Value); else if (value.StartsWith("@")) Background = new Drawable(value.Replace("+", ""));
                    break;
            }
        }

        public class LongClickEventArgs : EventArgs
        {
            public LongClickEventArgs(bool handled) { Handled = handled; }
            public bool Handled { get; set; }
        }
    }

    public class ViewGroup : View
    {
        readonly List<View> children = new List<View>();
        internal List<View> Children => children;

        public ViewGroup(Context context) : base(context) { }

        public int ChildCount { get { Layout(); return children.Count; } }
        public View GetChildAt(int index) { Layout(); return index >= 0 && index < children.Count ? children[index] : null; }

        public void AddView(View child)
        {
            // A child that already has a parent is silently moved here; Android throws instead, so
            // the caller must remove the child from its old parent first.
            child.Parent?.RemoveView(child);
            children.Add(child);
            child.Parent = this;
        }

        public void RemoveView(View child) { if (children.Remove(child)) child.Parent = null; }

        public void RemoveAllViews()
        {
            foreach (var c in children) c.Parent = null;
            children.Clear();
        }

        /// <summary>Layout pass: adapter views build their rows here.</summary>
        protected virtual void Layout() { }

        public override View FindViewById(int id)
        {
            if (id == NoId) return null;
            if (id == Id) return this;
            foreach (var c in children.ToArray())
            {
                var v = c.FindViewById(id);
                if (v != null) return v;
            }
            return null;
        }

        /// <summary>A group prints its own line only when it has an id; its children follow.</summary>
        public override void Describe(StringBuilder sb, int depth)
        {
            if (Visibility != ViewStates.Visible) return;
            Layout();
            if (Id != NoId || DescribeText() != null) DescribeLine(sb, depth++);
            foreach (var c in children.ToArray()) c.Describe(sb, depth);
        }

        internal override void Summary(List<string> parts)
        {
            if (Visibility != ViewStates.Visible) return;
            Layout();
            foreach (var c in children.ToArray()) if (c.Visibility == ViewStates.Visible) c.Summary(parts);
        }

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1, WrapContent = -2;
            public LayoutParams(int width, int height) { Width = width; Height = height; }
            public int Width { get; set; }
            public int Height { get; set; }
        }
    }

    public class ContextThemeWrapper : ContextWrapper
    {
        /// <summary>
        /// The theme id is ignored, so no theme is applied as Android would.
        /// </summary>
        public ContextThemeWrapper(Context @base, int themeResId) : base(@base) { }
    }

    public enum WindowFeatures { NoTitle = 1 }

    [Flags]
    public enum WindowManagerFlags { KeepScreenOn = 0x80 }

    public class WindowManagerLayoutParams : ViewGroup.LayoutParams
    {
        public WindowManagerLayoutParams() : base(MatchParent, MatchParent) { }
        public int WindowAnimations { get; set; }
        public WindowManagerFlags Flags { get; set; }
    }

    /// <summary>The window of an activity or dialog; its DecorView holds the content view.</summary>
    public class Window : Java.Lang.Object
    {
        public Window(Context context) { Context = context; DecorView = new Android.Widget.FrameLayout(context); }

        public Context Context { get; }
        public View DecorView { get; }
        public WindowManagerLayoutParams Attributes { get; } = new WindowManagerLayoutParams();
        public View ContentView => ((ViewGroup)DecorView).GetChildAt(0);

        /// <summary>
        /// This returns true for any feature and changes nothing; Android returns whether the
        /// feature is supported.
        /// </summary>
        public bool RequestFeature(WindowFeatures featureId) => true;
        public void SetFlags(WindowManagerFlags flags, WindowManagerFlags mask) => Attributes.Flags = (Attributes.Flags & ~mask) | (flags & mask);
        public void AddFlags(WindowManagerFlags flags) => Attributes.Flags |= flags;

        public void SetContentView(View view)
        {
            var d = (ViewGroup)DecorView;
            d.RemoveAllViews();
            if (view != null) d.AddView(view);
        }
    }
}
