// Stand-in of the phone itself: the UI thread with its message queue, the device folder,
// the activity back stack, open dialogs, toasts and notifications, and the other apps.
// The console in stubs/Device and the tests drive the app through this class.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;

namespace Android.StandIn
{
    public static class Phone
    {
        static readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        static Thread uiThread;
        static int pending;

        /// <summary>Folder that holds files, databases, preferences, Downloads and Pictures.</summary>
        public static string DataDir { get; set; } =
            System.Environment.GetEnvironmentVariable("SPEDICE_DEVICE_DIR") ??
            Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile), ".spedice-device");

        /// <summary>Folder beside the build output holding the app's Resources (layout, menu, values…).</summary>
        public static string ResourcesDir => Path.Combine(AppContext.BaseDirectory, "Resources");

        /// <summary>The app's assembly (set at launch); its Resource class maps names and ids.</summary>
        public static Assembly AppAssembly { get; set; }

        /// <summary>Where the phone prints what the user sees or what other apps are opened with.</summary>
        public static TextWriter Out { get; set; } = Console.Out;

        public static readonly List<string> Toasts = new List<string>();
        public static readonly List<string> Notifications = new List<string>();
        /// <summary>What the phone printed as opened by another app (view intents, calls, installs…).</summary>
        public static readonly List<string> Opened = new List<string>();

        public static void Print(string line) { lock (Out) Out.WriteLine(line); }

        public static bool OnUiThread => Thread.CurrentThread == uiThread;

        static void EnsureUiThread()
        {
            lock (queue)
            {
                if (uiThread != null) return;
                uiThread = new Thread(() =>
                {
                    SynchronizationContext.SetSynchronizationContext(new LooperContext());
                    foreach (var a in queue.GetConsumingEnumerable())
                    {
                        try { a(); }
                        catch (Exception e) { Print("! uncaught on UI thread: " + e); }
                        finally { Interlocked.Decrement(ref pending); }
                    }
                }) { IsBackground = true, Name = "main" };
                uiThread.Start();
            }
        }

        /// <summary>The UI thread's SynchronizationContext (as Xamarin's): awaits and
        /// TaskScheduler.FromCurrentSynchronizationContext continue on the UI thread.</summary>
        sealed class LooperContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => Phone.Post(() => d(state));
            public override void Send(SendOrPostCallback d, object state) => Invoke(() => d(state));
            public override SynchronizationContext CreateCopy() => this;
        }

        /// <summary>Set when the app's process was killed: nothing more runs on its UI thread until the next Launch.</summary>
        public static bool Killed { get; private set; }

        /// <summary>Queues work on the UI thread (Handler.Post, RunOnUiThread from another thread).</summary>
        public static void Post(Action a)
        {
            if (!Killed) Enqueue(a);
        }

        static void Enqueue(Action a)
        {
            EnsureUiThread();
            Interlocked.Increment(ref pending);
            queue.Add(a);
        }

        /// <summary>Runs work on the UI thread and waits for it; exceptions come back to the caller.</summary>
        public static void Invoke(Action a)
        {
            if (OnUiThread) { a(); return; }
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Enqueue(() => { try { a(); } catch (Exception e) { error = e; } finally { done.Set(); } });
                done.Wait();
            }
            if (error != null) System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(error).Throw();
        }

        public static T Invoke<T>(Func<T> f) { T r = default; Invoke(() => { r = f(); }); return r; }

        /// <summary>Waits until the UI thread's queue is empty (the app has handled what was sent).</summary>
        public static void WaitIdle(int timeoutMs = 10000)
        {
            var end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            while (Volatile.Read(ref pending) > 0 && DateTime.UtcNow < end) Thread.Sleep(10);
        }

        // ---------------------------------------------------------------- the app's package
        static XElement manifest;
        static XElement Manifest
        {
            get
            {
                if (manifest != null) return manifest;
                var f = new[] { Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml"), Path.Combine(AppContext.BaseDirectory, "Properties", "AndroidManifest.xml") }
                    .FirstOrDefault(File.Exists);
                return manifest = f == null ? new XElement("manifest", new XAttribute("package", "Spedice.Spedice")) : XDocument.Load(f).Root;
            }
        }
        static readonly XNamespace android = "http://schemas.android.com/apk/res/android";
        public static string PackageName => (string)Manifest.Attribute("package");
        public static int VersionCode => (int?)Manifest.Attribute(android + "versionCode") ?? 1;
        public static string VersionName => (string)Manifest.Attribute(android + "versionName") ?? "1.0";

        static Application app;
        /// <summary>The app's Application object (its own subclass if it has one), created on first use.</summary>
        public static Application App
        {
            get
            {
                lock (queue)
                {
                    if (app != null) return app;
                    var t = AppAssembly?.GetTypes().FirstOrDefault(x => typeof(Application).IsAssignableFrom(x) && !x.IsAbstract);
                    app = t == null ? new Application() : (Application)Activator.CreateInstance(t);
                }
                app.OnCreate();
                return app;
            }
        }

        internal static Type AppType(string className) => AppAssembly?.GetType(className);

        // ---------------------------------------------------------------- resources
        static Dictionary<string, Dictionary<string, int>> ids;
        static Dictionary<int, string> names;

        static void LoadResources()
        {
            if (ids != null || AppAssembly == null) return;
            var d = new Dictionary<string, Dictionary<string, int>>();
            var n = new Dictionary<int, string>();
            var res = AppAssembly?.GetType("Spedice.Resource") ?? AppAssembly?.GetTypes().FirstOrDefault(t => t.Name == "Resource" && !t.IsNested);
            foreach (var nested in res?.GetNestedTypes() ?? Type.EmptyTypes)
            {
                var m = d[nested.Name.ToLowerInvariant()] = new Dictionary<string, int>();
                foreach (var f in nested.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(int)))
                {
                    int v = (int)f.GetValue(null);
                    m[f.Name] = v;
                    if (v >>> 24 == 0x7f) n.TryAdd(v, f.Name);
                }
            }
            names = n;
            ids = d;
        }

        /// <summary>The id of a resource by type ("id", "layout", "string"…) and name; 0 when the app has none.</summary>
        public static int ResourceId(string type, string name)
        {
            LoadResources();
            return ids != null && ids.TryGetValue(type.ToLowerInvariant(), out var m) && m.TryGetValue(name, out var v) ? v : 0;
        }

        /// <summary>The bare name of a resource id (e.g. "listViewZasilky"); null when unknown.</summary>
        public static string ResourceName(int id)
        {
            LoadResources();
            return names != null && names.TryGetValue(id, out var n) ? n : null;
        }

        /// <summary>A string resource's text from Resources/values.</summary>
        public static string GetString(int id)
        {
            var name = ResourceName(id) ?? throw new Android.Content.Res.Resources.NotFoundException("String resource ID #0x" + id.ToString("x"));
            return ResourceFiles.Value("string", name) ?? name;
        }

        // ---------------------------------------------------------------- device state
        /// <summary>The phone's language and region (a Czech driver's phone).</summary>
        public static CultureInfo Culture { get; set; } = CultureInfo.GetCultureInfo("cs-CZ");
        /// <summary>Runtime permissions the user has granted.</summary>
        public static readonly HashSet<string> GrantedPermissions = new HashSet<string>();
        /// <summary>Whether the user allows the permissions the app asks for (answers RequestPermissions).</summary>
        public static bool AllowPermissionRequests { get; set; } = true;
        public static bool ScreenOn { get; set; } = true;
        /// <summary>Packages exempt from battery optimisation: the mPOS app; this app once the user allows its request.</summary>
        public static readonly HashSet<string> BatteryOptimizationExempt = new HashSet<string> { Mpos.Package };
        /// <summary>The battery's charge in percent (the sticky ACTION_BATTERY_CHANGED broadcast).</summary>
        public static int BatteryLevel { get; set; } = 80;
        /// <summary>Other apps installed on the phone: package → versionName.</summary>
        public static readonly Dictionary<string, string> InstalledApps = new Dictionary<string, string>
        {
            ["com.android.camera"] = "1.0", ["com.android.documentsui"] = "1.0", ["com.android.chrome"] = "1.0",
            ["com.google.android.apps.maps"] = "1.0", ["com.android.dialer"] = "1.0", ["com.android.settings"] = "1.0",
            ["com.android.packageinstaller"] = "1.0", ["com.android.vending"] = "1.0"
        };
        /// <summary>Which installed app takes which intent action (for ResolveActivity/QueryIntentActivities).</summary>
        public static readonly Dictionary<string, string> ActionHandlers = new Dictionary<string, string>
        {
            ["android.media.action.IMAGE_CAPTURE"] = "com.android.camera", [Intent.ActionGetContent] = "com.android.documentsui",
            [Intent.ActionChooser] = "com.android.documentsui", [Intent.ActionView] = "com.android.chrome",
            [Intent.ActionDial] = "com.android.dialer", [Intent.ActionCall] = "com.android.dialer",
            [Intent.ActionInstallPackage] = "com.android.packageinstaller"
        };

        /// <summary>Pictures of the media store (the gallery); the id of a picture is its index + 1.</summary>
        public static readonly List<string> Media = new List<string>();
        /// <summary>content:// uris that stand for files (FileProvider, gallery picks).</summary>
        public static readonly Dictionary<string, string> ContentFiles = new Dictionary<string, string>();

        /// <summary>Puts a picture in the media store; returns the document uri the gallery hands to the app.</summary>
        public static string AddMedia(string path)
        {
            int id;
            lock (Media) { Media.Add(Path.GetFullPath(path)); id = Media.Count; }
            var uri = "content://com.android.providers.media.documents/document/image%3A" + id;
            lock (ContentFiles) ContentFiles[uri] = Path.GetFullPath(path);
            return uri;
        }

        /// <summary>The file behind a file:// or content:// uri.</summary>
        public static string ContentPath(string uri)
        {
            if (uri.StartsWith("file://")) return System.Uri.UnescapeDataString(uri.Substring(7));
            lock (ContentFiles) if (ContentFiles.TryGetValue(uri, out var p)) return p;
            var m = System.Text.RegularExpressions.Regex.Match(System.Uri.UnescapeDataString(uri), @"^content://media/external/images/media/(\d+)$");
            if (m.Success) lock (Media) { int i = int.Parse(m.Groups[1].Value) - 1; if (i < Media.Count) return Media[i]; }
            throw new Java.IO.FileNotFoundException("No content provider: " + uri);
        }

        static readonly Dictionary<string, Java.Lang.Object> services = new Dictionary<string, Java.Lang.Object>();

        /// <summary>The system service of a name (Context.GetSystemService).</summary>
        public static Java.Lang.Object SystemService(string name)
        {
            lock (services)
            {
                if (services.TryGetValue(name, out var s)) return s;
                s = name switch
                {
                    Context.PowerService => new PowerManager(),
                    Context.NotificationService => new NotificationManager(),
                    Context.AlarmService => new AlarmManager(),
                    Context.ShortcutService => new ShortcutManager(),
                    Context.InputMethodService => new Android.Views.InputMethods.InputMethodManager(),
                    _ => Devices.SystemService(name) as Java.Lang.Object
                };
                return services[name] = s;
            }
        }

        // ---------------------------------------------------------------- activities
        static readonly List<Activity> stack = new List<Activity>();
        public static readonly List<Dialog> Dialogs = new List<Dialog>();
        /// <summary>Other apps: handlers tried for intents naming no class of the app (true = taken).</summary>
        public static readonly List<Func<Intent, Activity, int, bool>> ExternalApps = new List<Func<Intent, Activity, int, bool>>();

        /// <summary>The activity on top of the back stack (what the screen shows).</summary>
        public static Activity CurrentActivity { get { lock (stack) return stack.LastOrDefault(); } }
        public static IReadOnlyList<Activity> Activities { get { lock (stack) return stack.ToList(); } }

        /// <summary>Starts the app from the launcher: the given activity (or the MainLauncher one) in a new task.</summary>
        public static void Launch(Type activity = null)
        {
            AppAssembly ??= activity?.Assembly;
            activity ??= AppAssembly.GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            var intent = new Intent(App, activity).SetAction(Intent.ActionMain).AddCategory("android.intent.category.LAUNCHER").AddFlags(ActivityFlags.NewTask);
            Killed = false;
            UseDeviceFilesDir();
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = Culture;
            Invoke(() => CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = Culture);
            StartActivity(intent, null, -1);
            WaitIdle();
        }

        /// <summary>
        /// The app's files folder (Environment.SpecialFolder.Personal, /data/data/PKG/files on Android) is
        /// DataDir/files: .NET takes it from XDG_DOCUMENTS_DIR in $XDG_CONFIG_HOME/user-dirs.dirs.
        /// </summary>
        static void UseDeviceFilesDir()
        {
            string files = Path.GetFullPath(Path.Combine(DataDir, "files")), config = Path.GetFullPath(Path.Combine(DataDir, "config"));
            Directory.CreateDirectory(files);
            Directory.CreateDirectory(config);
            File.WriteAllText(Path.Combine(config, "user-dirs.dirs"), "XDG_DOCUMENTS_DIR=\"" + files + "\"\n");
            System.Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", config);
        }

        /// <summary>Back: cancels the top dialog if it may be cancelled, else the activity handles it.</summary>
        public static void Back()
        {
            Invoke(() =>
            {
                var d = VisibleDialogs.LastOrDefault();
                if (d != null) { if (d.Cancelable) d.Cancel(); return; }
                CurrentActivity?.OnBackPressed();
            });
            WaitIdle();
        }

        // lifecycle states: 0 created, 1 started, 2 resumed, 3 paused, 4 stopped, 5 destroyed
        static void Resume(Activity a)
        {
            if (a.State == 4) { a.DoRestart(); a.State = 0; }
            if (a.State == 0) { a.DoStart(); a.State = 1; }
            if (a.State == 1 || a.State == 3) { a.DoResume(); a.State = 2; }
        }
        static void Pause(Activity a) { if (a.State == 2) { a.DoPause(); a.State = 3; } }
        static void Stop(Activity a)
        {
            Pause(a);
            if (a.State != 1 && a.State != 3) return;
            if (!a.IsFinishing) a.DoSaveInstanceState(new Bundle());
            a.DoStop();
            a.State = 4;
        }

        static void Destroy(Activity a)
        {
            Stop(a);
            lock (stack) stack.Remove(a);
            if (a.State != 5) { a.State = 5; a.IsFinishing = true; a.DoDestroy(); }
            foreach (var d in DialogsOf(a)) d.Dismiss();
        }

        static List<Dialog> DialogsOf(Activity a) { lock (Dialogs) return Dialogs.Where(d => OwnerOf(d) == a).ToList(); }

        internal static Activity OwnerOf(Dialog d)
        {
            var c = d.Context;
            while (c is ContextWrapper w && !(c is Activity) && w.BaseContext != null) c = w.BaseContext;
            return c as Activity;
        }

        /// <summary>The dialogs on the screen, bottom to top: those of the current activity (and any not tied to an activity).</summary>
        public static List<Dialog> VisibleDialogs
        {
            get { var a = CurrentActivity; lock (Dialogs) return Dialogs.Where(d => OwnerOf(d) is var o && (o == null || o == a)).ToList(); }
        }

        /// <summary>Starts what the intent names (after the caller's current work, as on Android):
        /// an activity of the app, honouring launch modes and flags, or another app.</summary>
        internal static void StartActivity(Intent intent, Activity caller, int requestCode) => Post(() => Start(intent, caller, requestCode));

        static void Start(Intent intent, Activity caller, int requestCode)
        {
            var type = intent.AppClass;
            if (type == null || !typeof(Activity).IsAssignableFrom(type))
            {
                if (!ExternalApps.ToList().Any(h => h(intent, caller, requestCode)))
                {
                    var line = ("opened: " + intent.Action + " " + (intent.Data?.ToString() ?? intent.Component?.FlattenToString() ?? intent.Package ?? intent.Type)).TrimEnd();
                    Print(line);
                    lock (Opened) Opened.Add(line);
                    if (caller != null && requestCode >= 0) DeliverResult(caller, requestCode, Result.Canceled, null);
                }
                // The other app covers the one waiting for its result until DeliverResult.
                if (caller != null && requestCode >= 0 && caller == CurrentActivity) Stop(caller);
                return;
            }
            var mode = type.GetCustomAttribute<ActivityAttribute>()?.LaunchMode ?? LaunchMode.Multiple;
            var top = CurrentActivity;
            Activity existing;
            lock (stack) existing = stack.LastOrDefault(x => x.GetType() == type && !x.IsFinishing);
            bool reuse = false;
            if (existing != null)
            {
                bool singleTop = mode == LaunchMode.SingleTop || intent.Flags.HasFlag(ActivityFlags.SingleTop);
                if (mode == LaunchMode.SingleInstance || mode == LaunchMode.SingleTask || intent.Flags.HasFlag(ActivityFlags.ClearTop))
                {
                    if (mode != LaunchMode.SingleInstance)
                        foreach (var above in Activities.SkipWhile(x => x != existing).Skip(1).Reverse()) { above.IsFinishing = true; Destroy(above); }
                    reuse = mode != LaunchMode.Multiple || singleTop;
                    if (!reuse) { existing.IsFinishing = true; Destroy(existing); }
                }
                else reuse = intent.Flags.HasFlag(ActivityFlags.ReorderToFront) || (existing == top && singleTop);
            }
            top = CurrentActivity;
            if (reuse)
            {
                if (caller != null && requestCode >= 0) { existing.ResultTo = caller; existing.RequestCode = requestCode; }
                if (top != existing && top != null) Pause(top);
                Pause(existing);
                lock (stack) { stack.Remove(existing); stack.Add(existing); }
                existing.DoNewIntent(intent);
                Resume(existing);
                if (top != existing && top != null) Stop(top);
                CreateOptionsMenu(existing, false);
                return;
            }
            var a = (Activity)Activator.CreateInstance(type);
            lock (components) components.Add(a);
            a.Intent = intent;
            if (caller != null && requestCode >= 0) { a.ResultTo = caller; a.RequestCode = requestCode; }
            if (top != null) Pause(top);
            lock (stack) stack.Add(a);
            a.DoCreate(null);
            if (!a.IsFinishing)
            {
                Resume(a);
                CreateOptionsMenu(a, false);
            }
            if (top != null && !a.IsFinishing) Stop(top);
        }

        /// <summary>Finishes an activity: the one below resumes and gets the result if it asked for one.</summary>
        internal static void Finish(Activity a)
        {
            a.IsFinishing = true;
            Post(() =>
            {
                if (a.State == 5) return;
                bool wasTop = a == CurrentActivity;
                Pause(a);
                lock (stack) stack.Remove(a);
                if (a.ResultTo != null && a.RequestCode >= 0 && a.ResultTo.State != 5)
                    a.ResultTo.DoActivityResult(a.RequestCode, a.ResultCodeValue, a.ResultData);
                var next = CurrentActivity;
                if (wasTop && next != null) Resume(next);
                Destroy(a);
                if (CurrentActivity == null) Print("(the app has no activity left: home screen)");
            });
        }

        /// <summary>Hands a result from another app (camera, gallery…) to the activity that asked for it.</summary>
        public static void DeliverResult(Activity caller, int requestCode, Result code, Intent data)
        {
            Post(() =>
            {
                if (caller.State == 5) return;
                Pause(caller);
                caller.DoActivityResult(requestCode, code, data);
                if (caller == CurrentActivity) Resume(caller);
            });
        }

        internal static void FinishAll() { foreach (var a in Activities) a.Finish(); }

        /// <summary>The Home key: the activity is left and stopped.</summary>
        public static void Home()
        {
            Invoke(() =>
            {
                var a = CurrentActivity;
                if (a == null) return;
                a.DoUserLeaveHint();
                Stop(a);
                Print("(the app went to the background: home screen)");
            });
            WaitIdle();
        }

        /// <summary>The user touches the screen: the activity hears of it before the view does.</summary>
        public static void UserInteraction() => Invoke(() => CurrentActivity?.OnUserInteraction());

        /// <summary>Brings the app back from the background (the launcher icon or recent apps).</summary>
        public static void BringToFront() { Invoke(() => { var a = CurrentActivity; if (a != null) Resume(a); }); WaitIdle(); }

        internal static Android.Views.View FindInDialogs(Activity a, int id)
        {
            var open = DialogsOf(a);
            for (int i = open.Count - 1; i >= 0; i--) { var v = open[i].FindViewById(id); if (v != null) return v; }
            return null;
        }

        internal static void CreateOptionsMenu(Activity a, bool rebuild = true)
        {
            if (a.OptionsMenu != null && !rebuild) return;
            var menu = a.ActionBarToolbar?.Menu ?? a.OptionsMenu ?? new Android.Views.MenuBuilder(a);
            if (menu is Android.Views.MenuBuilder mb) mb.Items.Clear();
            if (a.OnCreateOptionsMenu(menu)) a.OnPrepareOptionsMenu(menu);
            a.OptionsMenu = menu;
        }

        /// <summary>Chooses an item of the current activity's options menu by its id name or title.</summary>
        public static void ChooseMenuItem(string nameOrTitle)
        {
            Invoke(() =>
            {
                var a = CurrentActivity;
                var item = OpenedMenu(a)?.Find(nameOrTitle) ?? throw new ArgumentException("no menu item " + nameOrTitle);
                a.OnOptionsItemSelected(item);
            });
            WaitIdle();
        }

        /// <summary>The options menu as the user opens it (after OnPrepareOptionsMenu), or null if the activity shows none;
        /// the "menu" command prints it and "choose" takes only its items.</summary>
        static Android.Views.MenuBuilder OpenedMenu(Activity a) => a?.OptionsMenu is Android.Views.MenuBuilder mb && a.OnPrepareOptionsMenu(mb) ? mb : null;

        internal static void RequestPermissions(Activity a, string[] permissions, int requestCode)
        {
            var grants = permissions.Select(p => AllowPermissionRequests ? Permission.Granted : Permission.Denied).ToArray();
            if (AllowPermissionRequests) lock (GrantedPermissions) GrantedPermissions.UnionWith(permissions);
            Print("permissions asked: " + string.Join(", ", permissions) + (AllowPermissionRequests ? " (allowed)" : " (denied)"));
            Post(() => a.OnRequestPermissionsResult(requestCode, permissions, grants));
        }

        // ---------------------------------------------------------------- services
        sealed class ServiceRecord
        {
            public Android.App.Service Service;
            public bool Started, Rebind;
            public IBinder Binder;
            public int StartId;
            public readonly List<IServiceConnection> Connections = new List<IServiceConnection>();
        }
        static readonly Dictionary<Type, ServiceRecord> running = new Dictionary<Type, ServiceRecord>();
        static readonly Dictionary<IServiceConnection, (Type Type, ComponentName Name)> connections = new Dictionary<IServiceConnection, (Type, ComponentName)>();
        /// <summary>Other apps' bound services: each is asked for a binder for intents naming no class of the app.</summary>
        public static readonly List<Func<Intent, IBinder>> ExternalServices = new List<Func<Intent, IBinder>>();

        /// <summary>The running instance of an app service, if any.</summary>
        public static Android.App.Service RunningService(Type type) { lock (running) return running.TryGetValue(type, out var r) ? r.Service : null; }

        static ServiceRecord Record(Type type, bool create)
        {
            ServiceRecord r;
            lock (running)
            {
                if (running.TryGetValue(type, out r) || !create) return r;
                r = running[type] = new ServiceRecord { Service = (Android.App.Service)Activator.CreateInstance(type) };
                lock (components) components.Add(r.Service);
            }
            r.Service.OnCreate();
            return r;
        }

        internal static ComponentName StartService(Intent intent)
        {
            var type = intent.AppClass;
            if (type == null || !typeof(Android.App.Service).IsAssignableFrom(type)) { Print("service not found: " + intent); return null; }
            Post(() =>
            {
                var r = Record(type, true);
                r.Started = true;
                r.Service.OnStartCommand(intent, StartCommandFlags.None, ++r.StartId);
                // Clients whose binding outlived a killed instance are connected to the new one.
                List<IServiceConnection> back;
                lock (running) if (!lost.Remove(type, out back)) return;
                r.Binder ??= r.Service.OnBind(intent);
                r.Connections.AddRange(back);
                foreach (var c in back) c.OnServiceConnected(intent.Component, r.Binder);
            });
            return intent.Component;
        }

        static readonly Dictionary<Type, List<IServiceConnection>> lost = new Dictionary<Type, List<IServiceConnection>>();

        /// <summary>The system kills a running app service while the app lives (memory, the running-services
        /// screen): it is destroyed, its clients get OnServiceDisconnected and keep their binding until it runs again.</summary>
        public static bool KillService(Type type)
        {
            ServiceRecord r;
            lock (running) { if (!running.Remove(type, out r)) return false; if (r.Connections.Count > 0) lost[type] = r.Connections.ToList(); }
            Print("(the system killed the service " + type.Name + ")");
            Invoke(() =>
            {
                var name = new ComponentName(App, type);
                foreach (var c in r.Connections) c.OnServiceDisconnected(name);
                r.Service.StopForeground(true);
                r.Service.OnDestroy();
            });
            return true;
        }

        internal static bool StopService(Intent intent)
        {
            var type = intent.AppClass;
            if (type == null) return false;
            Post(() => { var r = Record(type, false); if (r != null) { r.Started = false; DestroyIfUnused(type, r); } });
            return RunningService(type) != null;
        }

        static void DestroyIfUnused(Type type, ServiceRecord r)
        {
            if (r.Started || r.Connections.Count > 0) return;
            lock (running) running.Remove(type);
            r.Service.StopForeground(true);
            r.Service.OnDestroy();
        }

        internal static bool BindService(Intent intent, IServiceConnection conn, Bind flags)
        {
            var type = intent.AppClass;
            if (type == null || !typeof(Android.App.Service).IsAssignableFrom(type))
            {
                var binder = ExternalServices.Select(f => f(intent)).FirstOrDefault(b => b != null);
                if (binder == null) { Print("service not found: " + intent); return false; }
                lock (connections) connections[conn] = (null, intent.Component);
                Post(() => conn.OnServiceConnected(intent.Component, binder));
                return true;
            }
            lock (connections) connections[conn] = (type, intent.Component);
            Post(() =>
            {
                var r = Record(type, flags.HasFlag(Bind.AutoCreate) || RunningService(type) != null);
                if (r == null) return;
                // OnBind runs once; a client binding after OnUnbind returned true gets OnRebind.
                if (r.Binder == null) r.Binder = r.Service.OnBind(intent);
                else if (r.Connections.Count == 0 && r.Rebind) r.Service.OnRebind(intent);
                r.Connections.Add(conn);
                conn.OnServiceConnected(intent.Component, r.Binder);
            });
            return true;
        }

        internal static void UnbindService(IServiceConnection conn)
        {
            (Type Type, ComponentName Name) c;
            lock (connections) { if (!connections.Remove(conn, out c)) throw new Java.Lang.IllegalArgumentException("Service not registered: " + conn); }
            if (c.Type == null) return;
            lock (running) if (lost.TryGetValue(c.Type, out var l)) l.Remove(conn);
            Post(() =>
            {
                var r = Record(c.Type, false);
                if (r == null || !r.Connections.Remove(conn)) return;
                if (r.Connections.Count == 0) r.Rebind = r.Service.OnUnbind(new Intent(App, c.Type));
                DestroyIfUnused(c.Type, r);
            });
        }

        // ---------------------------------------------------------------- broadcasts
        static readonly List<(BroadcastReceiver Receiver, IntentFilter Filter)> receivers = new List<(BroadcastReceiver, IntentFilter)>();
        /// <summary>Other apps listening to what the app broadcasts (launcher, media scanner, DataWedge…).</summary>
        public static readonly List<Action<Intent>> ExternalReceivers = new List<Action<Intent>>();

        internal static Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            if (receiver != null) lock (receivers) receivers.Add((receiver, filter));
            return filter.HasAction(Intent.ActionBatteryChanged)
                ? new Intent(Intent.ActionBatteryChanged).PutExtra(BatteryManager.ExtraLevel, BatteryLevel).PutExtra(BatteryManager.ExtraScale, 100)
                : null;
        }

        internal static void UnregisterReceiver(BroadcastReceiver receiver)
        {
            lock (receivers)
                if (receivers.RemoveAll(r => r.Receiver == receiver) == 0) throw new Java.Lang.IllegalArgumentException("Receiver not registered: " + receiver);
        }

        /// <summary>Delivers a broadcast on the UI thread: to an app receiver class it names, or to the registered receivers whose filter has its action.</summary>
        public static void SendBroadcast(Intent intent, Result? resultCode)
        {
            var type = intent.AppClass;
            List<BroadcastReceiver> targets;
            if (type != null && typeof(BroadcastReceiver).IsAssignableFrom(type))
                targets = new List<BroadcastReceiver> { (BroadcastReceiver)Activator.CreateInstance(type, true) };
            else lock (receivers) targets = receivers.Where(r => intent.Action != null && r.Filter.HasAction(intent.Action)).Select(r => r.Receiver).ToList();
            if (type == null) foreach (var l in ExternalReceivers.ToList()) l(intent);
            foreach (var r in targets)
                Post(() => { r.ResultCode = resultCode ?? Result.Canceled; r.OnReceive(App, intent); });
        }

        /// <summary>The process dies: activities, services and receivers are gone without callbacks.</summary>
        internal static void KillApp()
        {
            Print("(the app's process was killed)");
            Killed = true;
            Devices.AppKilled();
            // Its timers stop with it: those its classes keep and those of every activity and service it made.
            foreach (var t in AppAssembly?.GetTypes().Where(t => !t.ContainsGenericParameters) ?? Type.EmptyTypes) StopTimers(t, null);
            lock (components) { foreach (var o in components) StopTimers(o.GetType(), o); components.Clear(); }
            lock (stack) stack.Clear();
            lock (Dialogs) Dialogs.Clear();
            lock (running) { running.Clear(); lost.Clear(); }
            lock (connections) connections.Clear();
            lock (receivers) receivers.Clear();
        }

        /// <summary>The activities and services the app's process has made (destroyed ones too: their objects live on with the process).</summary>
        static readonly List<object> components = new List<object>();

        static void StopTimers(Type type, object owner)
        {
            var flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly | (owner == null ? BindingFlags.Static : BindingFlags.Instance);
            foreach (var f in type.GetFields(flags).Where(f => f.FieldType == typeof(System.Timers.Timer)))
                (f.GetValue(owner) as System.Timers.Timer)?.Stop();
        }

        // ---------------------------------------------------------------- intents resolving
        /// <summary>The component that takes an intent: an activity of the app, or the installed app that handles its action.</summary>
        public static ComponentName ResolveActivity(Intent intent)
        {
            if (intent.AppClass != null) return intent.Component;
            string pkg = intent.Component?.PackageName ?? intent.Package;
            if (pkg == null) lock (ActionHandlers) ActionHandlers.TryGetValue(intent.Action ?? "", out pkg);
            lock (InstalledApps) if (pkg == null || !InstalledApps.ContainsKey(pkg)) return null;
            return intent.Component ?? new ComponentName(pkg, pkg + ".MainActivity");
        }

        // ---------------------------------------------------------------- the screen
        static int toastsShown, notificationsShown;

        /// <summary>What the phone shows: activity, its views, menu (when asked), popup, dialogs, new toasts and notifications.</summary>
        public static string Screen(bool showMenu = false) => Invoke(() =>
        {
            var sb = new StringBuilder();
            var a = CurrentActivity;
            sb.AppendLine(a == null ? "== home screen" : "== " + a.GetType().Name + (a.State == 2 ? "" : " (in the background)"));
            a?.Window.ContentView?.Describe(sb, 1);
            if (showMenu && OpenedMenu(a) is Android.Views.MenuBuilder mb) { sb.AppendLine("[options menu]"); mb.Describe(sb); }
            Android.Widget.PopupMenu.Current?.Describe(sb);
            foreach (var d in VisibleDialogs) d.Describe(sb);
            Devices.Describe(sb);
            lock (Toasts) { for (; toastsShown < Toasts.Count; toastsShown++) sb.Append("toast: ").AppendLine(Toasts[toastsShown]); }
            lock (Notifications) { for (; notificationsShown < Notifications.Count; notificationsShown++) sb.Append("notification: ").AppendLine(Notifications[notificationsShown]); }
            return sb.ToString();
        });
    }
}
