// Stand-in of Android.Content.Intent, IntentFilter and BroadcastReceiver: intents carry action, data,
// type, flags, component and extras (a Bundle); receivers get the broadcasts the phone routes.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.OS;
using Android.StandIn;

namespace Android.Content
{
    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW", ActionMain = "android.intent.action.MAIN",
            ActionCall = "android.intent.action.CALL", ActionDial = "android.intent.action.DIAL",
            ActionGetContent = "android.intent.action.GET_CONTENT", ActionChooser = "android.intent.action.CHOOSER",
            ActionInstallPackage = "android.intent.action.INSTALL_PACKAGE", ActionBatteryChanged = "android.intent.action.BATTERY_CHANGED",
            ActionSend = "android.intent.action.SEND",
            ExtraShortcutIntent = "android.intent.extra.shortcut.INTENT", ExtraShortcutName = "android.intent.extra.shortcut.NAME",
            ExtraShortcutIconResource = "android.intent.extra.shortcut.ICON_RESOURCE", ExtraIntent = "android.intent.extra.INTENT",
            ExtraTitle = "android.intent.extra.TITLE";

        Bundle extras;

        public Intent() { }
        public Intent(string action) { Action = action; }
        public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }
        public Intent(Context packageContext, Type type) { Component = new ComponentName(packageContext, type); }
        public Intent(Intent o)
        {
            Action = o.Action; Data = o.Data; Type = o.Type; Flags = o.Flags; Component = o.Component; Package = o.Package;
            ClipData = o.ClipData; Categories = o.Categories == null ? null : new List<string>(o.Categories);
            if (o.extras != null) extras = new Bundle(o.extras);
        }

        public string Action { get; set; }
        public Android.Net.Uri Data { get; set; }
        public string Type { get; set; }
        public ActivityFlags Flags { get; set; }
        public ComponentName Component { get; set; }
        public string Package { get; set; }
        public ClipData ClipData { get; set; }
        public ICollection<string> Categories { get; private set; }
        /// <summary>A copy of the extras, null when there are none (as on Android).</summary>
        public Bundle Extras => extras == null ? null : new Bundle(extras);
        Bundle E => extras ??= new Bundle();

        public Intent SetAction(string action) { Action = action; return this; }
        public Intent SetData(Android.Net.Uri data) { Data = data; Type = null; return this; }
        public Intent SetType(string type) { Type = type; Data = null; return this; }
        public Intent SetDataAndType(Android.Net.Uri data, string type) { Data = data; Type = type; return this; }
        public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }
        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
        public Intent AddCategory(string category) { (Categories ??= new List<string>()).Add(category); return this; }
        public Intent SetPackage(string packageName) { Package = packageName; return this; }
        public Intent SetComponent(ComponentName component) { Component = component; return this; }
        public Intent SetClassName(string packageName, string className) { Component = new ComponentName(packageName, className); return this; }

        public Intent PutExtra(string name, string value) { E.Put(name, value); return this; }
        public Intent PutExtra(string name, bool value) { E.Put(name, value); return this; }
        public Intent PutExtra(string name, int value) { E.Put(name, value); return this; }
        public Intent PutExtra(string name, Java.Lang.Object value) { E.Put(name, value); return this; }
        public Intent PutExtras(Bundle extras) { E.PutAll(extras); return this; }
        public Intent PutStringArrayListExtra(string name, IList<string> value) { E.Put(name, value?.ToList()); return this; }

        public string GetStringExtra(string name) => extras?.GetString(name);
        public int GetIntExtra(string name, int defaultValue) => extras == null ? defaultValue : extras.GetInt(name, defaultValue);
        public Java.Lang.Object GetParcelableExtra(string name) => extras?.Get(name);

        public static Intent CreateChooser(Intent target, string title) =>
            new Intent(ActionChooser).PutExtra(ExtraIntent, target).PutExtra(ExtraTitle, title);

        /// <summary>The activity that would handle the intent: an app class or an installed app that handles the action.</summary>
        public ComponentName ResolveActivity(Android.Content.PM.PackageManager pm) => Phone.ResolveActivity(this);

        /// <summary>Whether the intent names a class of the app (then the app's type is returned).</summary>
        internal Type AppClass => Component != null && Component.PackageName == Phone.PackageName ? Phone.AppType(Component.ClassName) : null;

        /// <summary>
        /// Android's text also shows categories (cat=) and flags (flg=); this stub leaves both out.
        /// </summary>
        public override string ToString() =>
            "Intent { " + string.Join(" ", new[] { Action == null ? null : "act=" + Action, Data == null ? null : "dat=" + Data,
                Type == null ? null : "typ=" + Type, Component == null ? null : "cmp=" + Component.FlattenToString(),
                extras == null ? null : "(has extras)" }.Where(s => s != null)) + " }";

        public sealed class ShortcutIconResource : Java.Lang.Object
        {
            public string PackageName { get; set; }
            public string ResourceName { get; set; }
            public static ShortcutIconResource FromContext(Context context, int resourceId) =>
                new ShortcutIconResource { PackageName = Phone.PackageName, ResourceName = Phone.ResourceName(resourceId) };
        }
    }

    public class ActivityNotFoundException : Java.Lang.Exception
    {
        public ActivityNotFoundException(string message) : base(message) { }
    }

    /// <summary>
    /// Only actions are kept; Android filters can also match categories, data schemes and types.
    /// </summary>
    public class IntentFilter : Java.Lang.Object
    {
        readonly List<string> actions = new List<string>();
        public IntentFilter() { }
        public IntentFilter(string action) { actions.Add(action); }
        public void AddAction(string action) => actions.Add(action);
        internal bool HasAction(string action) => actions.Contains(action);
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
        /// <summary>The code a PendingIntent was sent with (e.g. SmsManager's sent/delivered answers).</summary>
        public Result ResultCode { get; set; }
    }
}
