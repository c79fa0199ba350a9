// Stand-in of Android.Widget's adapter views (ListView, GridView, Spinner) building their rows
// through the adapter's GetView, the adapters, and PopupMenu.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Android.Content;
using Android.StandIn;
using Android.Views;

namespace Android.Widget
{
    public abstract class BaseAdapter : Java.Lang.Object
    {
        internal readonly List<AdapterView> Views = new List<AdapterView>();

        public abstract int Count { get; }
        public abstract long GetItemId(int position);
        public abstract View GetView(int position, View convertView, ViewGroup parent);
        /// <summary>
        /// This returns null unless overridden; in Android's BaseAdapter, GetItem is abstract.
        /// </summary>
        public virtual object GetItem(int position) => null;
        public bool IsEmpty => Count == 0;

        /// <summary>The lists showing this adapter build their rows again.</summary>
        public void NotifyDataSetChanged() { foreach (var v in Views.ToArray()) v.DataChanged(); }
    }

    public abstract class BaseAdapter<T> : BaseAdapter
    {
        public abstract T this[int position] { get; }
        public override object GetItem(int position) => this[position];
    }

    public class ArrayAdapter<T> : BaseAdapter<T>
    {
        readonly Context context;
        readonly IList<T> items;

        /// <summary>
        /// The resource id is ignored and each row is a plain TextView, whereas Android inflates
        /// that layout for every row.
        /// </summary>
        public ArrayAdapter(Context context, int textViewResourceId, IList<T> objects) { this.context = context; items = objects; }

        public override int Count => items.Count;
        public override T this[int position] => items[position];
        public override long GetItemId(int position) => position;

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var tv = convertView as TextView ?? new TextView(context);
            tv.Text = items[position]?.ToString();
            return tv;
        }

        /// <summary>
        /// The drop-down resource is ignored and not stored.
        /// </summary>
        public void SetDropDownViewResource(int resource) { }
    }

    public abstract class AdapterView : ViewGroup
    {
        BaseAdapter adapter;
        bool dirty;

        protected AdapterView(Context context) : base(context) { }

        public virtual BaseAdapter Adapter
        {
            get => adapter;
            set
            {
                adapter?.Views.Remove(this);
                adapter = value;
                adapter?.Views.Add(this);
                DataChanged();
            }
        }

        public int Count => adapter?.Count ?? 0;

        public event EventHandler<ItemClickEventArgs> ItemClick;
        public event EventHandler<ItemLongClickEventArgs> ItemLongClick;
        public event EventHandler<ItemSelectedEventArgs> ItemSelected;

        public object GetItemAtPosition(int position) => adapter == null || position < 0 || position >= adapter.Count ? null : adapter.GetItem(position);

        internal virtual void DataChanged() => dirty = true;

        /// <summary>Rows are (re)built through GetView, the old row passed as convertView.</summary>
        protected override void Layout()
        {
            if (!dirty) return;
            dirty = false;
            var old = Children.ToList();
            RemoveAllViews();
            // Every row from 0 to Count - 1 is built at once, while Android's lists build only the
            // rows that fit on screen.
            for (int i = 0; i < Count; i++) AddView(adapter.GetView(i, i < old.Count ? old[i] : null, this) ?? new View(Context));
        }

        /// <summary>The user taps row `position` (the device's "choose a row").</summary>
        public bool PerformItemClick(int position)
        {
            // Android's PerformItemClick takes the row view and id from the caller and does not
            // check Enabled or visibility. Here a disabled, hidden or out-of-range row raises
            // nothing and returns false.
            if (!Enabled || !IsShown || position < 0 || position >= Count) return false;
            ItemClick?.Invoke(this, new ItemClickEventArgs(this, GetChildAt(position), position, adapter.GetItemId(position)));
            return ItemClick != null;
        }

        public bool PerformItemLongClick(int position)
        {
            if (!Enabled || !IsShown || position < 0 || position >= Count || ItemLongClick == null) return false;
            var e = new ItemLongClickEventArgs(true, this, GetChildAt(position), position, adapter.GetItemId(position));
            ItemLongClick(this, e);
            return e.Handled;
        }

        protected void OnItemSelected(int position) =>
            ItemSelected?.Invoke(this, new ItemSelectedEventArgs(this, GetChildAt(position), position, adapter.GetItemId(position)));

        public override void Describe(StringBuilder sb, int depth)
        {
            if (Visibility != ViewStates.Visible) return;
            DescribeLine(sb, depth);
            for (int i = 0; i < ChildCount; i++)
            {
                var row = GetChildAt(i);
                if (row.Visibility != ViewStates.Visible) continue;
                var parts = new List<string>();
                row.Summary(parts);
                sb.Append(' ', (depth + 1) * 2).Append('#').Append(i).Append(": ").Append(string.Join(" ", parts));
                if (row.Background != null) sb.Append(" [bg ").Append(row.Background).Append(']');
                sb.AppendLine();
            }
        }

        protected override void States(List<string> states) { states.Add(Count + " rows"); base.States(states); }

        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(AdapterView parent, View view, int position, long id) { Parent = parent; View = view; Position = position; Id = id; }
            public AdapterView Parent { get; }
            public View View { get; }
            public int Position { get; }
            public long Id { get; }
        }

        public class ItemLongClickEventArgs : ItemClickEventArgs
        {
            public ItemLongClickEventArgs(bool handled, AdapterView parent, View view, int position, long id) : base(parent, view, position, id) { Handled = handled; }
            public bool Handled { get; set; }
        }

        public class ItemSelectedEventArgs : ItemClickEventArgs
        {
            public ItemSelectedEventArgs(AdapterView parent, View view, int position, long id) : base(parent, view, position, id) { }
        }
    }

    public enum ScrollState { Idle = 0, TouchScroll = 1, Fling = 2 }

    public abstract class AbsListView : AdapterView
    {
        protected AbsListView(Context context) : base(context) { }

        public event EventHandler<ScrollStateChangedEventArgs> ScrollStateChanged;

        /// <summary>The list scrolls (every row is on the screen print, so only the scroll states are raised).</summary>
        public void SmoothScrollBy(int distance, int duration)
        {
            // Distance and duration are ignored and the list does not move. Both states are raised
            // at once rather than as the scroll proceeds, as on Android.
            ScrollStateChanged?.Invoke(this, new ScrollStateChangedEventArgs(this, ScrollState.Fling));
            ScrollStateChanged?.Invoke(this, new ScrollStateChangedEventArgs(this, ScrollState.Idle));
        }

        public class ScrollStateChangedEventArgs : EventArgs
        {
            public ScrollStateChangedEventArgs(AbsListView view, ScrollState scrollState) { View = view; ScrollState = scrollState; }
            public AbsListView View { get; }
            public ScrollState ScrollState { get; }
        }

        public new class LayoutParams : ViewGroup.LayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
        }
    }

    public class ListView : AbsListView
    {
        public ListView(Context context) : base(context) { }
    }

    public class GridView : AbsListView
    {
        public GridView(Context context) : base(context) { }
    }

    /// <summary>A drop-down: shows the selected item; the selection is reported (ItemSelected) on the
    /// UI thread's next turn, as after a layout pass on the phone, and only when it changed.</summary>
    public class Spinner : AdapterView
    {
        int selected = -1, reported = -1;

        public Spinner(Context context) : base(context) { }

        public override BaseAdapter Adapter
        {
            set { base.Adapter = value; selected = value != null && value.Count > 0 ? 0 : -1; Report(); }
        }

        public int SelectedItemPosition => selected;
        public object SelectedItem => GetItemAtPosition(selected);
        public long SelectedItemId => selected >= 0 && selected < Count ? Adapter.GetItemId(selected) : long.MinValue;

        public void SetSelection(int position) { selected = position; Report(); }

        internal override void DataChanged()
        {
            base.DataChanged();
            if (selected >= Count) selected = Count - 1;
            if (selected < 0 && Count > 0) selected = 0;
            Report();
        }

        void Report() => Phone.Post(() =>
        {
            if (selected == reported || selected >= Count) return;
            reported = selected;
            if (selected >= 0) OnItemSelected(selected);
        });

        /// <summary>
        /// No rows are built here, so unless rows were added directly, GetChildAt gives null and
        /// ItemSelected receives a null View. Android passes the view showing the selection.
        /// </summary>
        protected override void Layout() { }

        protected override string DescribeText() => SelectedItem?.ToString() ?? "";

        protected override void States(List<string> states)
        {
            if (Count > 0) states.Add("items: " + string.Join(" | ", Enumerable.Range(0, Count).Select(i => GetItemAtPosition(i))));
            if (!Enabled) states.Add("disabled");
            if (Background != null) states.Add("bg " + Background);
        }
    }

    /// <summary>A popup menu; shown, it is PopupMenu.Current until an item is chosen or it is dismissed,
    /// and it is on the screen while the activity that showed it is.</summary>
    public class PopupMenu : Java.Lang.Object
    {
        static PopupMenu current;
        Android.App.Activity owner;

        /// <summary>
        /// The gravity argument is ignored; Android uses it to place the popup against the anchor.
        /// </summary>
        public PopupMenu(Context context, View anchor, GravityFlags gravity)
        {
            Anchor = anchor;
            Menu = new MenuBuilder(context);
            MenuInflater = new MenuInflater(context);
        }

        public static PopupMenu Current => current != null && current.owner == Phone.CurrentActivity ? current : null;

        public View Anchor { get; }
        public IMenu Menu { get; }
        public MenuInflater MenuInflater { get; }

        public event EventHandler<MenuItemClickEventArgs> MenuItemClick;

        public void Inflate(int menuRes) => MenuInflater.Inflate(menuRes, Menu);
        public void Show() { owner = Phone.CurrentActivity; current = this; }
        public void Dismiss() { if (current == this) current = null; }

        /// <summary>The user chooses an item (the device's "choose a popup item").</summary>
        public bool Choose(string nameOrTitle)
        {
            var item = ((MenuBuilder)Menu).Find(nameOrTitle);
            if (item == null) return false;
            Dismiss();
            var e = new MenuItemClickEventArgs(true, item);
            MenuItemClick?.Invoke(this, e);
            return e.Handled;
        }

        public void Describe(StringBuilder sb)
        {
            sb.AppendLine("popup menu:");
            ((MenuBuilder)Menu).Describe(sb);
        }

        public class MenuItemClickEventArgs : EventArgs
        {
            public MenuItemClickEventArgs(bool handled, IMenuItem item) { Handled = handled; Item = item; }
            public bool Handled { get; set; }
            public IMenuItem Item { get; }
        }
    }
}
