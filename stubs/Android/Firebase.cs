// Stand-in for the Firebase Iid and Messaging bindings: the services the app extends and the token of this
// install. Aparelho delivers a token refresh or a message as Google's servers would.
using System;
using System.Collections.Generic;

namespace Firebase.Iid
{
    public class FirebaseInstanceId
    {
        public static FirebaseInstanceId Instance { get; } = new FirebaseInstanceId();
        public string Token { get; } = Guid.NewGuid().ToString("N");
    }

    public class FirebaseInstanceIdService : Android.App.Service
    {
        public virtual void OnTokenRefresh() { }
    }
}

namespace Firebase.Messaging
{
    public class RemoteMessage
    {
        public class Notification
        {
            public string Body { get; set; }
        }

        private readonly Notification notificação;

        public RemoteMessage(string body, IDictionary<string, string> data)
        {
            notificação = body == null ? null : new Notification { Body = body };
            Data = data;
        }

        public IDictionary<string, string> Data { get; }
        public Notification GetNotification() => notificação;
    }

    public class FirebaseMessagingService : Android.App.Service
    {
        public virtual void OnMessageReceived(RemoteMessage message) { }
    }
}
