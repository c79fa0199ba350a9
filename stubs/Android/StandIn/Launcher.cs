// Stand-in of two other apps on the phone: the home-screen launcher (pinned and dynamic shortcuts from
// ShortcutManager, the legacy INSTALL_SHORTCUT broadcast) and the package installer (install intents).
using System.Collections.Generic;
using Android.Content;

namespace Android.StandIn
{
    public static class Launcher
    {
        /// <summary>The app's shortcuts on the home screen, as printed: "launcher: HOW shortcut "LABEL" -> INTENT".</summary>
        public static readonly List<string> Shortcuts = new List<string>();
        /// <summary>Whether the launcher pins shortcuts (ShortcutManager.IsRequestPinShortcutSupported); else the app sets dynamic ones.</summary>
        public static bool PinSupported { get; set; } = true;

        internal static void Add(string how, string label, Intent target)
        {
            string line = "launcher: " + how + " shortcut \"" + label + "\" -> " + target;
            Phone.Print(line);
            lock (Shortcuts) Shortcuts.Add(line);
        }

        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Install()
        {
            Phone.ExternalReceivers.Add(i =>
            {
                if (i.Action == "com.android.launcher.action.INSTALL_SHORTCUT")
                    Add("legacy", i.GetStringExtra(Intent.ExtraShortcutName), i.GetParcelableExtra(Intent.ExtraShortcutIntent) as Intent);
            });
            // The package installer shows the APK it was handed (a file:// or FileProvider uri) for the user to confirm.
            Phone.ExternalApps.Add((intent, caller, requestCode) =>
            {
                if (intent.Action != Intent.ActionInstallPackage && intent.Type != "application/vnd.android.package-archive") return false;
                string path = Phone.ContentPath(intent.Data.ToString());
                var file = new System.IO.FileInfo(path);
                string line = "installer: " + path + (file.Exists ? " (" + file.Length + " bytes)" : " (no such file)");
                Phone.Print(line);
                lock (Phone.Opened) Phone.Opened.Add(line);
                apk = file.Exists ? path : null;
                return true;
            });
        }

        static string apk;

        /// <summary>The user confirms the APK the installer shows. The server stand-in's APKs begin "PK " and their
        /// file name; the mPOS app's (CsobMposService.apk) installs the mPOS app. Returns the APK, or null if none is shown.</summary>
        public static string ConfirmInstall()
        {
            string path = apk;
            apk = null;
            if (path == null) return null;
            var head = new byte[64];
            using (var f = System.IO.File.OpenRead(path)) head = head[..f.Read(head)];
            if (System.Text.Encoding.UTF8.GetString(head).StartsWith("PK CsobMposService.apk")) Mpos.Installed();
            Phone.Print("installer: installed " + path);
            return path;
        }
    }
}
