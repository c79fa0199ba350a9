// Stand-in of Android.Views menus: IMenu/IMenuItem kept as lists of items, MenuInflater reading
// Resources/menu/NAME.xml, and the input method manager.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Android.Content;
using Android.StandIn;

namespace Android.Views
{
    public interface IMenu
    {
        IMenuItem FindItem(int id);
    }

    public interface IMenuItem
    {
        int ItemId { get; }
        bool IsChecked { get; }
        bool IsVisible { get; }
        IMenuItem SetChecked(bool @checked);
        IMenuItem SetIcon(int iconRes);
        IMenuItem SetTitle(string title);
        IMenuItem SetVisible(bool visible);
    }

    /// <summary>The phone's menu (options menu of an activity, a toolbar's or a popup's menu).</summary>
    public class MenuBuilder : Java.Lang.Object, IMenu
    {
        public MenuBuilder(Context context) { Context = context; }

        public Context Context { get; }
        public List<MenuItemImpl> Items { get; } = new List<MenuItemImpl>();

        public IMenuItem FindItem(int id) => Items.FirstOrDefault(i => i.ItemId == id);

        /// <summary>A visible, enabled item by id name or title (for the device).</summary>
        public MenuItemImpl Find(string nameOrTitle) => Shown().FirstOrDefault(i => i.Enabled &&
            (Phone.ResourceName(i.ItemId) == nameOrTitle || string.Equals(i.Title, nameOrTitle, StringComparison.OrdinalIgnoreCase)));

        /// <summary>Visible items, those of a hidden submenu left out.</summary>
        public IEnumerable<MenuItemImpl> Shown()
        {
            int hiddenLevel = int.MaxValue;
            foreach (var i in Items)
            {
                if (i.Level > hiddenLevel) continue;
                hiddenLevel = i.IsVisible ? int.MaxValue : i.Level;
                if (i.IsVisible) yield return i;
            }
        }

        public void Describe(StringBuilder sb, int depth = 1)
        {
            foreach (var i in Shown())
            {
                sb.Append(' ', (depth + i.Level) * 2).Append(Phone.ResourceName(i.ItemId) ?? "-").Append(": \"").Append(i.Title).Append('"');
                if (i.Checkable) sb.Append(i.IsChecked ? " [checked]" : " [unchecked]");
                if (!i.Enabled) sb.Append(" [disabled]");
                sb.AppendLine();
            }
        }
    }

    public class MenuItemImpl : Java.Lang.Object, IMenuItem
    {
        public int ItemId { get; set; }
        public string Title { get; set; }
        public int Level { get; set; }
        public bool Checkable { get; set; }
        public bool IsChecked { get; set; }
        public bool IsVisible { get; set; } = true;
        public bool Enabled { get; set; } = true;
        public int Icon { get; set; }
        /// <summary>Shown on the toolbar itself (showAsAction always/ifRoom).</summary>
        public bool ShowAsAction { get; set; }

        /// <summary>
        /// Checking an item leaves the other items of a single-choice group checked, unlike
        /// Android, which unchecks them.
        /// </summary>
        public IMenuItem SetChecked(bool @checked) { IsChecked = @checked; return this; }
        public IMenuItem SetIcon(int iconRes) { Icon = iconRes; return this; }
        public IMenuItem SetTitle(string title) { Title = title; return this; }
        public IMenuItem SetVisible(bool visible) { IsVisible = visible; return this; }
        public override string ToString() => Title;
    }

    public class MenuInflater : Java.Lang.Object
    {
        readonly Context context;

        public MenuInflater(Context context) { this.context = context; }

        public void Inflate(int menuRes, IMenu menu)
        {
            var x = ResourceFiles.Load("menu", Phone.ResourceName(menuRes))
                ?? throw new System.IO.FileNotFoundException("menu resource not found: " + menuRes);
            Add(x, (MenuBuilder)menu, 0, false);
        }

        static void Add(XElement parent, MenuBuilder menu, int level, bool checkable)
        {
            foreach (var e in parent.Elements())
            {
                string A(string n) => e.Attributes().FirstOrDefault(a => a.Name.LocalName == n)?.Value;
                if (e.Name.LocalName == "group")
                {
                    var g = A("checkableBehavior");
                    // A group's visible and enabled attributes are not applied to its items here,
                    // while Android's MenuInflater applies them to each item of the group.
                    Add(e, menu, level, g == "single" || g == "all");
                }
                else if (e.Name.LocalName == "item")
                {
                    var icon = A("icon");
                    // Items keep the file's order because orderInCategory is not read, while
                    // Android orders menu items by it.
                    menu.Items.Add(new MenuItemImpl
                    {
                        ItemId = A("id") is string id ? ResourceFiles.IdOf(id) : 0,
                        Title = ResourceFiles.Resolve(A("title")) ?? "",
                        Level = level,
                        Checkable = checkable || A("checkable") == "true",
                        IsChecked = A("checked") == "true",
                        IsVisible = A("visible") != "false",
                        Enabled = A("enabled") != "false",
                        Icon = icon == null ? 0 : ResourceFiles.ResId(icon),
                        ShowAsAction = A("showAsAction") is string s && (s.Contains("always") || s.Contains("ifRoom")),
                    });
                    var sub = e.Elements().FirstOrDefault(s => s.Name.LocalName == "menu");
                    if (sub != null) Add(sub, menu, level + 1, false);
                }
            }
        }
    }
}

namespace Android.Views.InputMethods
{
    public enum HideSoftInputFlags { None = 0, NotAlways = 2 }

    /// <summary>The soft keyboard: the phone has none to show, so hiding it always succeeds.</summary>
    public class InputMethodManager : Java.Lang.Object
    {
        public static InputMethodManager FromContext(Context context) => new InputMethodManager();
        public bool HideSoftInputFromWindow(Android.OS.IBinder windowToken, HideSoftInputFlags flags) => true;
    }
}

namespace Android.Views.Accessibility
{
    public class AccessibilityEvent : Java.Lang.Object { }
}

namespace Android.Views.Animations
{
    public class Animation : Java.Lang.Object { }
}
