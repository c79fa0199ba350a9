// Stand-in of Android.App.Activity, Application and Result: a screen of the app with its lifecycle
// (run by Android.StandIn.Phone's back stack), content view, options menu, results and permissions.
using System;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.StandIn;
using Android.Views;

namespace Android.App
{
    public enum Result { Canceled = 0, Ok = -1 }

    public class Application : ContextWrapper
    {
        public Application() { }
        /// <summary>The application context (the app's Application object).</summary>
        public static Context Context => Phone.App;
        public virtual void OnCreate() { }
    }

    public class Activity : ContextWrapper
    {
        Window window;
        internal IMenu OptionsMenu;
        internal Android.Widget.Toolbar ActionBarToolbar;
        internal Activity ResultTo;
        internal int RequestCode = -1;
        internal Result ResultCodeValue = Result.Canceled;
        internal Intent ResultData;
        /// <summary>Lifecycle state the phone keeps: 0 created, 1 started, 2 resumed, 3 paused, 4 stopped, 5 destroyed.</summary>
        internal int State;

        public Intent Intent { get; set; }
        public Application Application => (Application)Phone.App;
        public Window Window => window ??= new Window(this);
        public LayoutInflater LayoutInflater => LayoutInflater.From(this);
        public MenuInflater MenuInflater => new MenuInflater(this);
        public ScreenOrientation RequestedOrientation { get; set; }
        public bool IsFinishing { get; internal set; }

        /// <summary>
        /// The base lifecycle methods do nothing in this stub, whereas Android's do real work and
        /// throw SuperNotCalledException when an override skips the base call.
        /// </summary>
        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnRestart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnNewIntent(Intent intent) { }
        protected virtual void OnSaveInstanceState(Bundle outState) { }
        protected virtual void OnRestoreInstanceState(Bundle savedInstanceState) { }
        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
        protected virtual void OnUserLeaveHint() { }
        public virtual void OnUserInteraction() { }
        public virtual void OnBackPressed() => Finish();
        public virtual bool OnCreateOptionsMenu(IMenu menu) => true;
        public virtual bool OnPrepareOptionsMenu(IMenu menu) => true;
        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }

        // The phone runs the lifecycle through these.
        internal void DoCreate(Bundle b) => OnCreate(b);
        internal void DoStart() => OnStart();
        internal void DoRestart() => OnRestart();
        internal void DoResume() => OnResume();
        internal void DoPause() => OnPause();
        internal void DoStop() => OnStop();
        internal void DoDestroy() => OnDestroy();
        internal void DoNewIntent(Intent i) => OnNewIntent(i);
        internal void DoActivityResult(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);
        internal void DoUserLeaveHint() => OnUserLeaveHint();
        internal void DoSaveInstanceState(Bundle b) => OnSaveInstanceState(b);

        public virtual void SetContentView(int layoutResID) => SetContentView(LayoutInflater.Inflate(layoutResID, null, false));
        public virtual void SetContentView(View view) => Window.SetContentView(view);
        /// <summary>
        /// Falls back to Phone.FindInDialogs when the window lacks the view, while Android's
        /// FindViewById searches only the activity's own window.
        /// </summary>
        public View FindViewById(int id) => Window.DecorView.FindViewById(id) ?? Phone.FindInDialogs(this, id);
        public T FindViewById<T>(int id) where T : View => FindViewById(id) as T;

        public void SetActionBar(Android.Widget.Toolbar toolbar) => ActionBarToolbar = toolbar;

        public void RunOnUiThread(Action action) { if (Phone.OnUiThread) action(); else Phone.Post(action); }

        public override void StartActivity(Intent intent) => Phone.StartActivity(intent, this, -1);
        public void StartActivityForResult(Intent intent, int requestCode) => Phone.StartActivity(intent, this, requestCode);
        public void SetResult(Result resultCode, Intent data) { ResultCodeValue = resultCode; ResultData = data; }

        public virtual void Finish() => Phone.Finish(this);
        public void FinishAffinity() => Phone.FinishAll();
        /// <summary>
        /// Only finishes this activity here, unlike Android, which finishes every activity in the
        /// task and removes the task.
        /// </summary>
        public void FinishAndRemoveTask() => Finish();

        public void RequestPermissions(string[] permissions, int requestCode) => Phone.RequestPermissions(this, permissions, requestCode);
    }
}
