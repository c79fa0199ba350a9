// Stand-in of Android.Support.V4.App.NotificationCompat: its Builder makes the framework Notification
// that Service.StartForeground shows.
using Android.App;
using Android.Content;

namespace Android.Support.V4.App
{
    public class NotificationCompat : Java.Lang.Object
    {
        public class Style : Java.Lang.Object { }
        public class BigTextStyle : Style { }

        public class Builder : Java.Lang.Object
        {
            readonly Notification n = new Notification();

            public Builder(Context context) { }
            public Builder(Context context, string channelId) { n.ChannelId = channelId; }

            public Builder SetContentTitle(string title) { n.ContentTitle = title; return this; }
            public Builder SetContentText(string text) { n.ContentText = text; return this; }
            public Builder SetContentIntent(PendingIntent intent) { n.ContentIntent = intent; return this; }
            public Builder SetOngoing(bool ongoing) { n.Ongoing = ongoing; return this; }
            /// <summary>
            /// These five setters ignore their argument, so the built Notification has no icon,
            /// colour, style or visibility, unlike the support library, which stores each.
            /// </summary>
            public Builder SetLargeIcon(Android.Graphics.Bitmap icon) => this;
            public Builder SetSmallIcon(int icon) => this;
            public Builder SetColor(int argb) => this;
            public Builder SetStyle(Style style) => this;
            public Builder SetVisibility(int visibility) => this;
            public Notification Build() => n;
        }
    }
}
