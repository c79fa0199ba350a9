// Stand-in of Android.Support.V4.App fragments: FragmentActivity with its FragmentManager, fragments
// placed in a container view, and DialogFragments shown as dialogs (Phone.Dialogs) until dismissed.
using System;
using System.Collections.Generic;
using Android.OS;
using Android.StandIn;

namespace Android.Support.V4.App
{
    using Android.Views; // inside, so View is the type, not Android.Support.V4.View

    public class FragmentActivity : Android.App.Activity
    {
        FragmentManager fragments;
        public FragmentManager SupportFragmentManager => fragments ??= new FragmentManager(this);
    }

    public class Fragment : Java.Lang.Object
    {
        internal FragmentManager Manager;
        public FragmentActivity Activity { get; private set; }
        public Android.Content.Context Context => Activity;
        public View View { get; private set; }
        public string Tag { get; private set; }

        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;
        public virtual void OnActivityCreated(Bundle savedInstanceState) { }
        /// <summary>
        /// After Detach, Activity is null and this throws NullReferenceException, where Android
        /// throws IllegalStateException for a fragment not attached to an activity.
        /// </summary>
        public void StartActivity(Android.Content.Intent intent) => Activity.StartActivity(intent);

        // Runs what Android runs when a committed transaction adds the fragment.
        internal void Attach(FragmentManager manager, FragmentActivity activity, int containerId, string tag)
        {
            Manager = manager;
            Activity = activity;
            Tag = tag;
            BeforeView();
            var container = containerId != 0 ? activity.FindViewById<ViewGroup>(containerId) : null;
            View = OnCreateView(LayoutInflater.From(activity), container, null);
            if (View != null && container != null) container.AddView(View);
            OnActivityCreated(null);
            AfterView();
        }

        internal virtual void BeforeView() { }
        internal virtual void AfterView() { }
        internal void Detach() { Manager = null; Activity = null; }
    }

    public class DialogFragment : Fragment
    {
        public Android.App.Dialog Dialog { get; private set; }

        public virtual Android.App.Dialog OnCreateDialog(Bundle savedInstanceState) => new Android.App.Dialog(Activity);
        public override void OnActivityCreated(Bundle savedInstanceState) { if (View != null) Dialog.SetContentView(View); }
        public void Show(FragmentTransaction transaction, string tag) => transaction.Add(this, tag).Commit();
        public void Show(FragmentManager manager, string tag) => Show(manager.BeginTransaction(), tag);
        public virtual void Dismiss() { Dialog?.Dismiss(); Manager?.Remove(this); }

        internal override void BeforeView()
        {
            Dialog = OnCreateDialog(null);
            Dialog.DismissEvent += (s, e) => Manager?.Remove(this);
        }

        internal override void AfterView() => Dialog.Show();
    }

    public class FragmentManager : Java.Lang.Object
    {
        readonly FragmentActivity activity;
        readonly List<Fragment> added = new List<Fragment>();

        internal FragmentManager(FragmentActivity activity) { this.activity = activity; }

        public FragmentTransaction BeginTransaction() => new FragmentTransaction(this);
        public Fragment FindFragmentByTag(string tag) { lock (added) return added.Find(f => f.Tag == tag); }

        internal void Add(Fragment fragment, int containerId, string tag)
        {
            lock (added) added.Add(fragment);
            fragment.Attach(this, activity, containerId, tag);
        }

        // As on Android, the removal runs later on the UI thread; then the fragment has no activity.
        internal void Remove(Fragment fragment) => Phone.Post(() =>
        {
            bool had;
            lock (added) had = added.Remove(fragment);
            if (had) fragment.Detach();
        });
    }

    public class FragmentTransaction : Java.Lang.Object
    {
        readonly FragmentManager manager;
        readonly List<Action> ops = new List<Action>();

        internal FragmentTransaction(FragmentManager manager) { this.manager = manager; }

        public FragmentTransaction Add(int containerViewId, Fragment fragment, string tag)
        {
            ops.Add(() => manager.Add(fragment, containerViewId, tag));
            return this;
        }

        public FragmentTransaction Add(Fragment fragment, string tag) => Add(0, fragment, tag);

        // As on Android, a commit runs later on the UI thread.
        public int Commit()
        {
            var run = ops.ToArray();
            Phone.Post(() => { foreach (var op in run) op(); });
            // Always returns 0, while Android returns a negative number for a transaction not
            // added to the back stack.
            return 0;
        }
    }
}
