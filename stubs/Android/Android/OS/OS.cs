// Stand-in of Android.OS: bundles, the main looper and handlers (the phone's UI thread), build info,
// storage folders, power manager with wake locks, parcels and binders (in-process transactions).
using System;
using System.Collections.Generic;
using System.IO;
using Android.StandIn;

namespace Android.OS
{
    /// <summary>Typed values by key; a getter of another type answers null/default, as on Android.</summary>
    public class Bundle : Java.Lang.Object
    {
        readonly Dictionary<string, object> map = new Dictionary<string, object>();
        public Bundle() { }
        public Bundle(Bundle b) { if (b != null) PutAll(b); }
        public void PutAll(Bundle b) { foreach (var kv in b.map) map[kv.Key] = kv.Value; }
        internal void Put(string key, object value) => map[key] = value;
        internal object Raw(string key) => map.TryGetValue(key, out var v) ? v : null;
        public Java.Lang.Object Get(string key) => Raw(key) as Java.Lang.Object;
        public string GetString(string key) => Raw(key) as string;
        public int GetInt(string key, int defaultValue) => Raw(key) is int i ? i : defaultValue;
        public IList<string> GetStringArrayList(string key) => Raw(key) as IList<string>;
    }

    public enum BuildVersionCodes
    {
        KitkatWatch = 20, Lollipop = 21, M = 23, N = 24, NMr1 = 25, O = 26, Q = 29
    }

    public static class Build
    {
        /// <summary>SPEDICE_BRAND=Zebra makes the phone a Zebra (see Android.StandIn.Devices.Zebra).</summary>
        public static string Brand { get; set; } = System.Environment.GetEnvironmentVariable("SPEDICE_BRAND") ?? "StandIn";
        public static string Manufacturer { get; set; } = "StandIn";
        public static string Model { get; set; } = "Phone";
        public static string Product { get; set; } = "standin_phone";
        public static string Display { get; set; } = "standin-1";

        public static class VERSION
        {
            /// <summary>The Android version the phone runs (the app branches on it).</summary>
            public static BuildVersionCodes SdkInt { get; set; } = BuildVersionCodes.Q;
            /// <summary>
            /// Only from Q up is the number right (29 gives "10"); every lower level reports "9",
            /// where a Lollipop phone says "5.0".
            /// </summary>
            public static string Release => ((int)SdkInt >= 29 ? (int)SdkInt - 19 : 9).ToString();
            public static string Codename => "REL";
        }

        public static class VERSION_CODES
        {
            public const int KitkatWatch = 20, Lollipop = 21, M = 23, N = 24, O = 26;
        }
    }

    public static class Environment
    {
        public const string DirectoryDownloads = "Download";
        public const string DirectoryPictures = "Pictures";
        /// <summary>The shared storage, with the Download folder every phone has.</summary>
        public static Java.IO.File ExternalStorageDirectory => Dir(Path.Combine(Phone.DataDir, "sdcard"), DirectoryDownloads);
        public static Java.IO.File GetExternalStoragePublicDirectory(string type) => Dir(Path.Combine(Phone.DataDir, "sdcard", type));
        static Java.IO.File Dir(string p, string sub = "") { Directory.CreateDirectory(Path.Combine(p, sub)); return new Java.IO.File(p); }
    }

    public sealed class Looper : Java.Lang.Object
    {
        Looper() { }
        public static Looper MainLooper { get; } = new Looper();
    }

    public class Handler : Java.Lang.Object
    {
        /// <summary>
        /// The looper is ignored: every Post goes to the phone's one queue through Phone.Post.
        /// </summary>
        public Handler(Looper looper) { }
        public bool Post(Java.Lang.IRunnable r) { Phone.Post(r.Run); return true; }
    }

    public static class SystemClock
    {
        /// <summary>
        /// Both clocks give the same tick count, whereas on Android uptime leaves out deep sleep.
        /// </summary>
        public static long UptimeMillis() => System.Environment.TickCount64;
        public static long ElapsedRealtime() => System.Environment.TickCount64;
    }

    public static class Process
    {
        public static int MyPid() => System.Environment.ProcessId;
        /// <summary>Killing the app's own process: the phone drops its activities, services and receivers.</summary>
        public static void KillProcess(int pid) { if (pid == MyPid()) Phone.KillApp(); }
    }

    public enum WakeLockFlags { Partial = 1, ScreenDim = 6 }

    public class PowerManager : Java.Lang.Object
    {
        internal PowerManager() { }
        public bool IsInteractive => Phone.ScreenOn;
        /// <summary>
        /// Doze and battery saver are never on in this stub, whatever the phone's state.
        /// </summary>
        public bool IsDeviceIdleMode => false;
        public bool IsPowerSaveMode => false;
        public bool IsIgnoringBatteryOptimizations(string packageName) { lock (Phone.BatteryOptimizationExempt) return Phone.BatteryOptimizationExempt.Contains(packageName); }
        public bool IsWakeLockLevelSupported(int level) => level == 1 || level == 6 || level == 10 || level == 26 || level == 32;
        /// <summary>User activity wakes the screen.</summary>
        public void UserActivity(long when, bool noChangeLights) => Phone.ScreenOn = true;
        public WakeLock NewWakeLock(WakeLockFlags levelAndFlags, string tag) => new WakeLock(levelAndFlags);

        public class WakeLock : Java.Lang.Object
        {
            internal static readonly List<WakeLock> Held = new List<WakeLock>();
            internal readonly WakeLockFlags Flags;
            internal WakeLock(WakeLockFlags flags) { Flags = flags; }
            public bool IsHeld { get { lock (Held) return Held.Contains(this); } }
            /// <summary>
            /// Unlike Android's wake locks, which count references by default and need one Release
            /// per Acquire, acquiring twice here adds the lock once and a single Release frees it.
            /// </summary>
            public void Acquire() { lock (Held) if (!Held.Contains(this)) Held.Add(this); if (Flags != WakeLockFlags.Partial) Phone.ScreenOn = true; }
            public void Release() { lock (Held) Held.Remove(this); }
        }
    }

    public static class BatteryManager
    {
        public const string ExtraLevel = "level";
        public const string ExtraScale = "scale";
    }

    public class RemoteException : Java.Lang.Exception
    {
        public RemoteException(string message) : base(message) { }
    }

    public enum TransactionFlags { None = 0 }

    public interface IInterface : Android.Runtime.IJavaObject { IBinder AsBinder(); }

    public interface IBinder : Android.Runtime.IJavaObject
    {
        IInterface QueryLocalInterface(string descriptor);
        bool Transact(int code, Parcel data, Parcel reply, TransactionFlags flags);
    }

    /// <summary>A binder living in the phone's one process: Transact hands the parcel to OnTransact.</summary>
    public class Binder : Java.Lang.Object, IBinder
    {
        public const int FirstCallTransaction = 1;
        public const int InterfaceTransaction = 0x5f4e5446;
        IInterface owner;
        string descriptor;

        public void AttachInterface(IInterface owner, string descriptor) { this.owner = owner; this.descriptor = descriptor; }
        public IInterface QueryLocalInterface(string descriptor) => descriptor == this.descriptor ? owner : null;

        public bool Transact(int code, Parcel data, Parcel reply, TransactionFlags flags)
        {
            data?.SetDataPosition(0);
            bool r = OnTransact(code, data, reply, (int)flags);
            reply?.SetDataPosition(0);
            return r;
        }

        protected virtual bool OnTransact(int code, Parcel data, Parcel reply, int flags) => false;
    }

    /// <summary>A parcel keeps the written values in order; reads take them back from the position.</summary>
    public sealed class Parcel : Java.Lang.Object
    {
        readonly List<object> values = new List<object>();
        int pos;
        Parcel() { }
        public static Parcel Obtain() => new Parcel();
        public void Recycle() { values.Clear(); pos = 0; }
        internal void SetDataPosition(int p) => pos = p;
        void Write(object v) { if (pos < values.Count) values[pos] = v; else values.Add(v); pos++; }
        object Read() => pos < values.Count ? values[pos++] : null;
        public void WriteString(string v) => Write(v);
        public void WriteInt(int v) => Write(v);
        public string ReadString() => Read() as string;
        public int ReadInt() => Read() is int i ? i : 0;
        public void WriteInterfaceToken(string descriptor) => Write(descriptor);
        public void EnforceInterface(string descriptor)
        {
            var token = Read() as string;
            if (token != descriptor) throw new Java.Lang.SecurityException("Binder invocation to an incorrect interface");
        }
        public void WriteNoException() => WriteInt(0);
        public void ReadException()
        {
            if (ReadInt() != 0) throw new RemoteException(ReadString());
        }
    }
}

namespace Android.OS.Storage
{
    public class StorageVolume : Java.Lang.Object { }
}

namespace Android.OS.Strictmode
{
    public abstract class Violation : System.Exception { }
}
