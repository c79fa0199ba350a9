// Stand-in of Android.Content.PM: the package manager (the app's own version from its manifest and
// the other apps installed on the phone), manifest enums, shortcuts.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.StandIn;

namespace Android.Content.PM
{
    public enum Permission { Denied = -1, Granted = 0 }
    public enum LaunchMode { Multiple = 0, SingleTop = 1, SingleTask = 2, SingleInstance = 3 }
    public enum ScreenOrientation { Unspecified = -1, Portrait = 1 }

    [Flags]
    public enum PackageInfoFlags { Activities = 1, MatchDefaultOnly = 0x10000 }

    public class PackageInfo : Java.Lang.Object
    {
        public string PackageName { get; set; }
        public string VersionName { get; set; }
        public int VersionCode { get; set; }
        public long LongVersionCode { get; set; }
        public IList<ActivityInfo> Activities { get; set; }
    }

    public class ActivityInfo : Java.Lang.Object
    {
        public string PackageName { get; set; }
        public string Name { get; set; }
        public string Permission { get; set; }
    }

    public class ResolveInfo : Java.Lang.Object
    {
        public ActivityInfo ActivityInfo { get; set; }
    }

    public class PackageManager : Java.Lang.Object
    {
        public const string FeatureCamera = "android.hardware.camera";
        internal static readonly PackageManager Instance = new PackageManager();

        public class NameNotFoundException : Android.Util.AndroidException
        {
            public NameNotFoundException(string name) : base(name) { }
        }

        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            bool all = (flags & PackageInfoFlags.Activities) != 0;
            // Lists every concrete Activity subclass in the app's assembly; Android lists only
            // activities declared in the manifest.
            if (packageName == Phone.PackageName)
                return new PackageInfo
                {
                    PackageName = packageName, VersionName = Phone.VersionName, VersionCode = Phone.VersionCode, LongVersionCode = Phone.VersionCode,
                    Activities = !all ? null : Phone.AppAssembly?.GetTypes().Where(t => typeof(Android.App.Activity).IsAssignableFrom(t) && !t.IsAbstract)
                        .Select(t => new ActivityInfo { PackageName = packageName, Name = t.FullName }).ToList()
                };
            // Other apps here always report version code 1 and one activity named package plus
            // .MainActivity; Android reports their real manifest data.
            lock (Phone.InstalledApps)
                if (Phone.InstalledApps.TryGetValue(packageName, out var version))
                    return new PackageInfo
                    {
                        PackageName = packageName, VersionName = version, VersionCode = 1, LongVersionCode = 1,
                        Activities = !all ? null : new List<ActivityInfo> { new ActivityInfo { PackageName = packageName, Name = packageName + ".MainActivity" } }
                    };
            throw new NameNotFoundException(packageName);
        }

        public IList<PackageInfo> GetInstalledPackages(PackageInfoFlags flags)
        {
            lock (Phone.InstalledApps)
                return Phone.InstalledApps.Keys.Append(Phone.PackageName).Distinct().Select(p => GetPackageInfo(p, flags)).ToList();
        }

        public Intent GetLaunchIntentForPackage(string packageName)
        {
            try { GetPackageInfo(packageName, 0); } catch (NameNotFoundException) { return null; }
            return new Intent(Intent.ActionMain).AddCategory("android.intent.category.LAUNCHER").SetPackage(packageName)
                .SetComponent(new ComponentName(packageName, packageName + ".MainActivity")).SetFlags(Android.Content.ActivityFlags.NewTask);
        }

        /// <summary>
        /// Gives at most one match; Android returns every activity that can handle the intent.
        /// </summary>
        public IList<ResolveInfo> QueryIntentActivities(Intent intent, PackageInfoFlags flags)
        {
            var c = Phone.ResolveActivity(intent);
            return c == null ? new List<ResolveInfo>() :
                new List<ResolveInfo> { new ResolveInfo { ActivityInfo = new ActivityInfo { PackageName = c.PackageName, Name = c.ClassName } } };
        }

        /// <summary>
        /// Only the camera feature is reported present; Android answers from the device's real
        /// hardware.
        /// </summary>
        public bool HasSystemFeature(string name) => name == FeatureCamera;
    }

    public class ShortcutInfo : Java.Lang.Object
    {
        public string Id { get; private set; }
        public string ShortLabel { get; private set; }
        public Intent Intent { get; private set; }

        public class Builder : Java.Lang.Object
        {
            readonly ShortcutInfo info = new ShortcutInfo();
            public Builder(Context context, string id) { info.Id = id; }
            public Builder SetShortLabel(string label) { info.ShortLabel = label; return this; }
            public Builder SetLongLabel(string label) => this;
            public Builder SetIcon(Android.Graphics.Drawables.Icon icon) => this;
            public Builder SetIntent(Intent intent) { info.Intent = intent; return this; }
            public ShortcutInfo Build() => info;
        }
    }

    /// <summary>The launcher: pinned and dynamic shortcuts go onto the home screen (StandIn.Launcher).</summary>
    public class ShortcutManager : Java.Lang.Object
    {
        internal ShortcutManager() { }
        public bool IsRequestPinShortcutSupported => Launcher.PinSupported;
        /// <summary>
        /// Pins at once and ignores resultIntent; Android has the launcher ask the user and sends
        /// resultIntent only once pinned.
        /// </summary>
        public bool RequestPinShortcut(ShortcutInfo shortcut, IntentSender resultIntent)
        {
            Launcher.Add("pinned", shortcut.ShortLabel, shortcut.Intent);
            return true;
        }
        public bool SetDynamicShortcuts(IList<ShortcutInfo> shortcutInfoList)
        {
            foreach (var s in shortcutInfoList) Launcher.Add("dynamic", s.ShortLabel, s.Intent);
            return true;
        }
    }
}

namespace Android.Content
{
    public class IntentSender : Java.Lang.Object { }
}
