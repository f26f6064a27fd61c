/*
 * On a Firebase token refresh, registers the device's current token with the notification hub
 * under the app's registered tag. The hub path and connection string come from the app's push
 * settings, and nothing happens when there are none.
 */
using Android.App;
using Firebase.Iid;

using WindowsAzure.Messaging;

namespace Jalmelix.Mobile
{
    [Service]
    [IntentFilter(new[] { "com.google.firebase.INSTANCE_ID_EVENT" })]
    [System.Obsolete]
    public class MyFirebaseIIDService : FirebaseInstanceIdService
    {
        NotificationHub hub;

        [System.Obsolete]
        public override void OnTokenRefresh()
        {
            var push = AppNativaBase.InfoAppPush;

            if (push != null)
            {
                string tag = AppNativaBase.Corrente.TagRegistrada;

                // Blocks this callback, rechecking every 250 ms, until the app has registered a
                // tag, because the hub registration needs one.
                while (string.IsNullOrEmpty(tag))
                {
                    System.Threading.Thread.Sleep(250);
                    tag = AppNativaBase.Corrente.TagRegistrada;
                }

                this.hub = new NotificationHub(push.ConexãoPush.HubPathName, push.ConexãoPush.ConnectionStringEndpoint, this);

                try
                {
                    this.hub.Register(FirebaseInstanceId.Instance.Token, tag);
                }
                catch (System.Exception)
                {
                }
            }
        }
    }
}
