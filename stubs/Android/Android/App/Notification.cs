// Stand-in of Android.App notifications, PendingIntent and AlarmManager: notifications are printed and
// kept in Phone.Notifications; pending intents start an activity or broadcast when sent; alarms
// send theirs when due.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.StandIn;

namespace Android.App
{
    public enum NotificationImportance { Low = 2, Default = 3 }
    public enum NotificationVisibility { Private = 0, Public = 1 }

    public class Notification : Java.Lang.Object
    {
        public string ChannelId { get; set; }
        public string ContentTitle { get; set; }
        public string ContentText { get; set; }
        public PendingIntent ContentIntent { get; set; }
        public bool Ongoing { get; set; }
        public override string ToString() => ContentTitle + (string.IsNullOrEmpty(ContentText) ? "" : " — " + ContentText);
    }

    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance) { Id = id; Name = name; Importance = importance; }
        public string Id { get; }
        public string Name { get; }
        public string Description { get; set; }
        public NotificationImportance Importance { get; set; }
        public NotificationVisibility LockscreenVisibility { get; set; }
        /// <summary>
        /// Ignored here; on Android it decides whether the channel's notifications badge the app
        /// icon.
        /// </summary>
        public void SetShowBadge(bool showBadge) { }
    }

    /// <summary>The status bar: Active holds the shown notifications by id.</summary>
    public class NotificationManager : Java.Lang.Object
    {
        public static readonly Dictionary<int, Notification> Active = new Dictionary<int, Notification>();
        internal static readonly Dictionary<string, NotificationChannel> Channels = new Dictionary<string, NotificationChannel>();
        internal NotificationManager() { }

        /// <summary>
        /// Here a repeat id replaces the whole channel; Android keeps the existing channel's
        /// importance and only updates name and description.
        /// </summary>
        public void CreateNotificationChannel(NotificationChannel channel) { lock (Channels) Channels[channel.Id] = channel; }
        public void Cancel(int id) => Remove(id);
        public void CancelAll() { lock (Active) foreach (var id in Active.Keys.ToList()) Remove(id); }

        internal static void Show(int id, Notification n)
        {
            lock (Active) Active[id] = n;
            lock (Phone.Notifications) Phone.Notifications.Add(n.ToString());
        }

        internal static void Remove(int id) { lock (Active) Active.Remove(id); }
    }

    [Flags]
    public enum PendingIntentFlags { UpdateCurrent = 0x8000000 }

    public sealed class PendingIntent : Java.Lang.Object
    {
        enum Kind { Activity, Broadcast }
        static readonly List<PendingIntent> live = new List<PendingIntent>();
        readonly Kind kind;
        readonly int requestCode;
        Intent intent;

        PendingIntent(Kind kind, int requestCode, Intent intent) { this.kind = kind; this.requestCode = requestCode; this.intent = intent; }

        static PendingIntent Get(Kind kind, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            lock (live)
            {
                var p = live.FirstOrDefault(x => x.kind == kind && x.requestCode == requestCode && SameIntent(x.intent, intent));
                if (p == null) live.Add(p = new PendingIntent(kind, requestCode, new Intent(intent)));
                else if ((flags & PendingIntentFlags.UpdateCurrent) != 0) p.intent = new Intent(intent);
                return p;
            }
        }

        /// <summary>
        /// Unlike Android's intent matching, package and categories are not compared, so intents
        /// differing only there share one PendingIntent.
        /// </summary>
        static bool SameIntent(Intent a, Intent b) =>
            a.Action == b.Action && a.Data?.ToString() == b.Data?.ToString() && a.Type == b.Type && Equals(a.Component, b.Component);

        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => Get(Kind.Activity, requestCode, intent, flags);
        public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => Get(Kind.Broadcast, requestCode, intent, flags);

        public void Send() => Send(null, Result.Canceled, null);

        /// <summary>Does what the intent was made for; a broadcast reaches its receivers with ResultCode = code.</summary>
        public void Send(Context context, Result code, Intent fillIn)
        {
            var i = new Intent(intent);
            // Only extras are merged; Android's fill-in also supplies action, data, type and other
            // fields the stored intent leaves empty.
            if (fillIn?.Extras != null) i.PutExtras(fillIn.Extras);
            switch (kind)
            {
                case Kind.Activity: Phone.StartActivity(i.AddFlags(ActivityFlags.NewTask), null, -1); break;
                default: Phone.SendBroadcast(i, code); break;
            }
        }

        public override bool Equals(object o) => o is PendingIntent p && p.kind == kind && p.requestCode == requestCode && SameIntent(p.intent, intent);
        public override int GetHashCode() => requestCode;
    }

    public enum AlarmType { RtcWakeup = 0, Rtc = 1, ElapsedRealtimeWakeup = 2, ElapsedRealtime = 3 }

    /// <summary>Alarms wait on the clock and send their PendingIntent when due; Cancel drops them.</summary>
    public class AlarmManager : Java.Lang.Object
    {
        static readonly Dictionary<PendingIntent, CancellationTokenSource> alarms = new Dictionary<PendingIntent, CancellationTokenSource>();
        internal AlarmManager() { }

        public void Set(AlarmType type, long triggerAtMillis, PendingIntent operation)
        {
            long now = type == AlarmType.Rtc || type == AlarmType.RtcWakeup
                ? DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() : Android.OS.SystemClock.ElapsedRealtime();
            var cts = new CancellationTokenSource();
            lock (alarms)
            {
                if (alarms.TryGetValue(operation, out var old)) old.Cancel();
                alarms[operation] = cts;
            }
            Task.Delay(TimeSpan.FromMilliseconds(Math.Max(0, triggerAtMillis - now)), cts.Token).ContinueWith(t =>
            {
                if (t.IsCanceled) return;
                lock (alarms) { if (alarms.TryGetValue(operation, out var c) && c == cts) alarms.Remove(operation); else return; }
                operation.Send();
            });
        }

        /// <summary>
        /// Same as Set here; on Android this variant may also fire while the device idles in Doze.
        /// </summary>
        public void SetAndAllowWhileIdle(AlarmType type, long triggerAtMillis, PendingIntent operation) => Set(type, triggerAtMillis, operation);

        public void Cancel(PendingIntent operation)
        {
            lock (alarms) if (alarms.Remove(operation, out var c)) c.Cancel();
        }
    }
}
