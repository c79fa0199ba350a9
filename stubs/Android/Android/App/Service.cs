// Stand-in of Android.App.Service: started and bound services, run by Android.StandIn.Phone.
using Android.Content;
using Android.OS;
using Android.StandIn;

namespace Android.App
{
    public enum StartCommandResult { Sticky = 1, NotSticky = 2 }

    public enum StartCommandFlags { None = 0 }

    public abstract class Service : ContextWrapper
    {
        int foregroundId;
        public Application Application => (Application)Phone.App;
        public virtual void OnCreate() { }
        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId) => StartCommandResult.Sticky;
        public abstract IBinder OnBind(Intent intent);
        public virtual bool OnUnbind(Intent intent) => false;
        public virtual void OnRebind(Intent intent) { }
        public virtual void OnDestroy() { }

        /// <summary>The service's ongoing notification is shown like any other.</summary>
        public void StartForeground(int id, Notification notification) { foregroundId = id; NotificationManager.Show(id, notification); }
        public void StopForeground(bool removeNotification) { if (removeNotification && foregroundId != 0) NotificationManager.Remove(foregroundId); foregroundId = 0; }
    }
}
