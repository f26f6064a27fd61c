/*
 * Turns each incoming Firebase message into a local notification. The notification body, or for
 * data-only messages the last data value, becomes the notification text. Tapping it reopens the
 * AppNativaBase activity. Nothing is shown when the app has no push settings, and any failure is
 * only written to the console.
 */
using System.Linq;

using Firebase.Messaging;

using Android.App;
using Android.Content;
using Android.Media;

using AndroidX.Core.App;

namespace Jalmelix.Mobile
{
    [Service]
    [IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    public class MyFirebaseMessagingService : FirebaseMessagingService
    {
        public override void OnCreate()
        {
            base.OnCreate();
        }

        public override void OnMessageReceived(RemoteMessage message)
        {
            if (message.GetNotification() != null)
                this.SendNotification(message.GetNotification().Body);
            else
                this.SendNotification(message.Data.Values.LastOrDefault());
        }

        [System.Obsolete]
        void SendNotification(string messageBody)
        {
            try
            {
                var CHANNEL_ID = AppNativaBase.CHANNEL_ID(ApplicationInfo.PackageName);
                var push = AppNativaBase.InfoAppPush;

                if (push != null)
                {
                    var intent = new Intent(this, typeof(AppNativaBase));
                    // ClearTop closes activities above an existing instance and brings it forward;
                    // OneShot lets the pending intent fire only once.
                    intent.AddFlags(ActivityFlags.ClearTop);
                    var pendingIntent = PendingIntent.GetActivity(this, 0, intent, PendingIntentFlags.OneShot);

                    var notificationBuilder = new NotificationCompat.Builder(this)
                        .SetContentTitle(ApplicationInfo.LoadLabel(PackageManager).Replace("+", " "))
                        .SetSmallIcon(push.ConexãoPush.ÍconePush)
                        .SetContentText(messageBody)
                        .SetAutoCancel(true)
                        .SetShowWhen(false)
                        .SetSound(RingtoneManager.GetDefaultUri(RingtoneType.Notification))
                        .SetVibrate(new long[] { 1000, 1000 })
                        .SetContentIntent(pendingIntent);

                    // Notification channels exist only from Android 8.0, so the channel id is set
                    // only there.
                    if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.O)
                    {
                        notificationBuilder.SetChannelId(CHANNEL_ID);
                    }
                    var notificationManager = NotificationManager.FromContext(this);
                    // The fixed id 0 makes each new notification replace the previous one instead
                    // of stacking.
                    notificationManager.Notify(0, notificationBuilder.Build());
                }
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine("Meu Contador - Push - Erro: " + (ex.InnerException ?? ex).Message);
            }
        }
    }
}
