// Stand-in of Android.Content.Context and ContextWrapper: the app's way to the phone (activities,
// services, broadcasts, preferences, system services, resources), handed to Android.StandIn.Phone.
using System;
using Android.App;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.StandIn;

namespace Android.Content
{
    public enum FileCreationMode { Private = 0 }

    [Flags]
    public enum Bind { AutoCreate = 1, WaivePriority = 32 }

    [Flags]
    public enum ActivityFlags
    {
        GrantReadUriPermission = 1, GrantWriteUriPermission = 2, ReorderToFront = 0x20000,
        ClearTop = 0x4000000, NewTask = 0x10000000, SingleTop = 0x20000000
    }

    public abstract class Context : Java.Lang.Object
    {
        public const string PowerService = "power", ConnectivityService = "connectivity", LocationService = "location",
            NotificationService = "notification", AlarmService = "alarm", InputMethodService = "input_method",
            TelephonyService = "phone", BluetoothService = "bluetooth", ShortcutService = "shortcut";

        public virtual Context ApplicationContext => Application.Context;
        public virtual string PackageName => Phone.PackageName;
        public virtual PackageManager PackageManager => PackageManager.Instance;
        public virtual ContentResolver ContentResolver => ContentResolver.Instance;
        public virtual Resources Resources => Resources.Instance;
        public virtual Looper MainLooper => Looper.MainLooper;

        public virtual string GetString(int resId) => Phone.GetString(resId);
        public virtual Java.Lang.Object GetSystemService(string name) => Phone.SystemService(name);
        public virtual ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => SharedPreferences.Get(name);
        public virtual Permission CheckSelfPermission(string permission) =>
            Phone.GrantedPermissions.Contains(permission) ? Permission.Granted : Permission.Denied;
        /// <summary>
        /// Does nothing in this stub; Android grants the package temporary access to the uri.
        /// </summary>
        public virtual void GrantUriPermission(string toPackage, Android.Net.Uri uri, ActivityFlags modeFlags) { }

        public virtual void StartActivity(Intent intent) => Phone.StartActivity(intent, this as Activity, -1);
        public virtual void StartActivity(Type type) => StartActivity(new Intent(this, type));
        public virtual ComponentName StartService(Intent service) => Phone.StartService(service);
        /// <summary>
        /// Same as StartService here; Android ends the app with an error if the started service
        /// does not call StartForeground within a few seconds.
        /// </summary>
        public virtual ComponentName StartForegroundService(Intent service) => Phone.StartService(service);
        public virtual bool StopService(Intent service) => Phone.StopService(service);
        public virtual bool BindService(Intent service, IServiceConnection conn, Bind flags) => Phone.BindService(service, conn, flags);
        public virtual void UnbindService(IServiceConnection conn) => Phone.UnbindService(conn);
        public virtual Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter) => Phone.RegisterReceiver(receiver, filter);
        public virtual void UnregisterReceiver(BroadcastReceiver receiver) => Phone.UnregisterReceiver(receiver);
        public virtual void SendBroadcast(Intent intent) => Phone.SendBroadcast(intent, null);
    }

    public class ContextWrapper : Context
    {
        public ContextWrapper() { }
        public ContextWrapper(Context @base) { BaseContext = @base; }
        public Context BaseContext { get; }
    }

    public interface IServiceConnection : Android.Runtime.IJavaObject
    {
        void OnServiceConnected(ComponentName name, IBinder service);
        void OnServiceDisconnected(ComponentName name);
    }

    public sealed class ComponentName : Java.Lang.Object
    {
        public ComponentName(string pkg, string cls) { PackageName = pkg; ClassName = cls; }
        /// <summary>
        /// The context is ignored and the package is always the phone's app; Android takes the
        /// package from the given context.
        /// </summary>
        public ComponentName(Context pkg, Type cls) : this(Phone.PackageName, cls.FullName) { }
        public string PackageName { get; }
        public string ClassName { get; }
        public string FlattenToString() => PackageName + "/" + ClassName;
        public override bool Equals(object o) => o is ComponentName c && c.PackageName == PackageName && c.ClassName == ClassName;
        public override int GetHashCode() => FlattenToString().GetHashCode();
    }

    /// <summary>Uris an intent grants access to; the phone does not check grants.</summary>
    public sealed class ClipData : Java.Lang.Object
    {
        ClipData() { }
        /// <summary>
        /// Label and uri are dropped here; Android's ClipData holds them as its description and
        /// first item.
        /// </summary>
        public static ClipData NewRawUri(string label, Android.Net.Uri uri) => new ClipData();
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which) { Which = which; }
        public int Which { get; }
    }
}
