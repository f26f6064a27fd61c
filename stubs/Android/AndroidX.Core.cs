// Stand-in for AndroidX.Core: NotificationCompat.Builder and FileProvider, only the members that the app calls.
using Android.App;
using Android.Content;
using Jalmelix.Dispositivo;

namespace AndroidX.Core.App
{
    public class NotificationCompat
    {
        public class Builder
        {
            private readonly Notification notificação = new Notification();

            public Builder(Context context) { }

            public Builder SetContentTitle(string title) { notificação.Title = title; return this; }
            public Builder SetContentText(string text) { notificação.Text = text; return this; }
            public Builder SetSmallIcon(int icon) { notificação.Icon = icon; return this; }
            public Builder SetAutoCancel(bool autoCancel) { notificação.AutoCancel = autoCancel; return this; }
            /// <summary>
            /// These three ignore their argument here, unlike AndroidX, which applies each to the
            /// notification.
            /// </summary>
            public Builder SetShowWhen(bool show) => this;
            public Builder SetSound(Android.Net.Uri sound) => this;
            public Builder SetVibrate(long[] pattern) => this;
            public Builder SetContentIntent(PendingIntent intent) { notificação.ContentIntent = intent; return this; }
            public Builder SetChannelId(string channelId) { notificação.ChannelId = channelId; return this; }
            /// <summary>
            /// Returns one shared object per builder; AndroidX builds a new one each call.
            /// </summary>
            public Notification Build() => notificação;
        }
    }
}

namespace AndroidX.Core.Content
{
    public class FileProvider
    {
        /// <summary>
        /// content://authority/ followed by the file's path under the device's storage root.
        /// </summary>
        public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file) =>
            Android.Net.Uri.Parse("content://" + authority + "/" + System.IO.Path.GetRelativePath(Aparelho.Armazenamento, file.Path).Replace('\\', '/'));
    }
}
