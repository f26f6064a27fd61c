// Stand-in for Mono.Android (Android.* and Java.*): only the members that the app calls, working on the
// device of Dispositivo.cs.
using System;
using System.Collections.Generic;
using System.Linq;
using Jalmelix.Dispositivo;

namespace Java.Lang
{
    public class Object
    {
        /// <summary>
        /// This gives the .NET full type name, for example "Jalmelix.Mobile.AppNativaBase". On
        /// Android, Class.Name is the name of the Java class the object is bound to.
        /// </summary>
        public Class Class => new Class { Name = GetType().FullName };
    }

    public class Class : Object
    {
        public string Name { get; set; }
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string path) { Path = path; }
        public string Path { get; }
    }
}

namespace Android
{
    public static class Resource
    {
        public static class Id { public const int Content = 16908290; }
        public static class Drawable { public const int StatNotifyChat = 17301623; }
    }

    public static class Manifest
    {
        public static class Permission
        {
            public const string Camera = "android.permission.CAMERA";
            public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
        }
    }
}

namespace Android.OS
{
    public enum BuildVersionCodes { O = 26, R = 30 }

    public static class Build
    {
        /// <summary>
        /// The API level is fixed at 30 here, whereas on a device it reports that device's level.
        /// </summary>
        public static class VERSION { public static BuildVersionCodes SdkInt => BuildVersionCodes.R; }
    }

    public class Bundle : Java.Lang.Object { }

    public interface IParcelable { }

    public static class Environment
    {
        public const string DirectoryDownloads = "Download";
        public static Java.IO.File GetExternalStoragePublicDirectory(string type) => new Java.IO.File(System.IO.Path.Combine(Aparelho.Armazenamento, type));
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object, Android.OS.IParcelable
    {
        private string texto;
        public static Uri Parse(string uriString) => new Uri { texto = uriString };
        public override string ToString() => texto;
    }
}

namespace Android.Media
{
    public enum RingtoneType { Notification = 2 }

    public static class RingtoneManager
    {
        public static Android.Net.Uri GetDefaultUri(RingtoneType type) => Android.Net.Uri.Parse("content://settings/system/notification_sound");
    }
}

namespace Android.Util
{
    public class DisplayMetrics : Java.Lang.Object { public float Density { get; set; } }
}

namespace Android.Graphics
{
    public class Point : Java.Lang.Object { public int X, Y; }
    public class Rect : Java.Lang.Object { public int Right, Bottom; }
}

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        public static Resources System { get; } = new Resources();
        public Android.Util.DisplayMetrics DisplayMetrics => new Android.Util.DisplayMetrics { Density = Aparelho.Densidade };
    }
}

namespace Android.Content.PM
{
    public class PackageManager : Java.Lang.Object { }

    public class ApplicationInfo : Java.Lang.Object
    {
        public string PackageName => Aparelho.Pacote;
        public string LoadLabel(PackageManager pm) => Aparelho.Rótulo;
    }
}

namespace Android.Content
{
    [Flags]
    public enum ActivityFlags { GrantReadUriPermission = 0x1, ClearTop = 0x4000000 }

    public class Context : Java.Lang.Object
    {
        public string PackageName => Aparelho.Pacote;
        public PM.ApplicationInfo ApplicationInfo { get; } = new PM.ApplicationInfo();
        public PM.PackageManager PackageManager { get; } = new PM.PackageManager();
        /// <summary>
        /// Both methods only write the intent to the device log. Nothing is launched or delivered.
        /// </summary>
        public virtual void StartActivity(Intent intent) => Aparelho.Imprimir("startActivity " + intent);
        public virtual void SendBroadcast(Intent intent) => Aparelho.Imprimir("sendBroadcast " + intent);
    }

    public class Intent : Java.Lang.Object, Android.OS.IParcelable
    {
        public const string ActionView = "android.intent.action.VIEW", ActionSend = "android.intent.action.SEND",
            ActionChooser = "android.intent.action.CHOOSER", ExtraStream = "android.intent.extra.STREAM",
            ExtraIntent = "android.intent.extra.INTENT", ExtraTitle = "android.intent.extra.TITLE";
        private readonly SortedDictionary<string, object> extras = new SortedDictionary<string, object>();
        private ActivityFlags flags;
        private string action, type;
        private Android.Net.Uri data;
        private Type component;

        public Intent() { }
        public Intent(string action) { this.action = action; }
        public Intent(Context packageContext, Type type) { component = type; }

        public Intent AddFlags(ActivityFlags flags) { this.flags |= flags; return this; }
        public Intent SetDataAndType(Android.Net.Uri data, string type) { this.data = data; this.type = type; return this; }
        public Intent SetType(string type) { this.type = type; return this; }
        public Intent PutExtra(string name, string value) => Pôr(name, value);
        public Intent PutExtra(string name, int value) => Pôr(name, value);
        public Intent PutExtra(string name, bool value) => Pôr(name, value);
        public Intent PutExtra(string name, Android.OS.IParcelable value) => Pôr(name, value);
        public string GetStringExtra(string name) => extras.TryGetValue(name, out var v) ? v as string : null;
        public bool GetBooleanExtra(string name, bool defaultValue) => extras.TryGetValue(name, out var v) && v is bool b ? b : defaultValue;

        public static Intent CreateChooser(Intent target, string title) =>
            new Intent(ActionChooser).PutExtra(ExtraIntent, target).PutExtra(ExtraTitle, title);

        private Intent Pôr(string name, object value) { extras[name] = value; return this; }

        /// <summary>
        /// The extras are printed in full and sorted by key, because they live in a
        /// SortedDictionary. Android's Intent.toString shows only "(has extras)".
        /// </summary>
        public override string ToString() => "Intent { " + string.Join(" ", new[] {
            action == null ? null : "act=" + action, data == null ? null : "dat=" + data, type == null ? null : "typ=" + type,
            flags == 0 ? null : $"flg=0x{(int)flags:x}", component == null ? null : "cmp=" + component.Name,
            extras.Count == 0 ? null : "extras={" + string.Join(", ", extras.Select(e => e.Key + "=" + e.Value)) + "}" }
            .Where(p => p != null)) + " }";
    }
}

namespace Android.Views
{
    public class ViewTreeObserver : Java.Lang.Object
    {
        public interface IOnGlobalLayoutListener { void OnGlobalLayout(); }

        private readonly List<IOnGlobalLayoutListener> ouvintes = new List<IOnGlobalLayoutListener>();
        public void AddOnGlobalLayoutListener(IOnGlobalLayoutListener listener) => ouvintes.Add(listener);
        public void DispatchOnGlobalLayout() => ouvintes.ForEach(o => o.OnGlobalLayout());
    }

    public class View : Java.Lang.Object
    {
        public ViewTreeObserver ViewTreeObserver { get; } = new ViewTreeObserver();
        public void GetWindowVisibleDisplayFrame(Android.Graphics.Rect outRect)
        {
            outRect.Right = Aparelho.Largura;
            outRect.Bottom = Aparelho.Altura - Aparelho.AlturaTeclado;
        }
    }

    public class Window : Java.Lang.Object
    {
        public View DecorView { get; } = new View();
    }

    public class Display : Java.Lang.Object
    {
        public void GetSize(Android.Graphics.Point outSize) { outSize.X = Aparelho.Largura; outSize.Y = Aparelho.Altura; }
    }

    public interface IWindowManager { Display DefaultDisplay { get; } }
}

namespace Android.Webkit
{
    public interface IValueCallback { }

    public class CookieManager : Java.Lang.Object
    {
        public static CookieManager Instance { get; } = new CookieManager();
        private readonly Dictionary<string, Dictionary<string, string>> porDomínio = new Dictionary<string, Dictionary<string, string>>();

        public void SetCookie(string url, string value)
        {
            // Only the first name=value pair is kept. Attributes such as Domain, Path or Expires
            // are ignored.
            var par = value.Split(';')[0].Split(new[] { '=' }, 2);
            var domínio = new System.Uri(url).Host;
            if (!porDomínio.ContainsKey(domínio))
                porDomínio[domínio] = new Dictionary<string, string>();
            porDomínio[domínio][par[0].Trim()] = par.Length > 1 ? par[1].Trim() : "";
        }

        /// <summary>
        /// The callback is never invoked here. Android calls a non-null callback once the removal
        /// finishes.
        /// </summary>
        public void RemoveAllCookies(IValueCallback callback) => porDomínio.Clear();

        public string GetCookie(string url)
        {
            var host = new System.Uri(url).Host;
            // Cookies stored for a host are also returned for its subdomains, even without a
            // Domain attribute. In a browser such a cookie would be host-only. Path is not
            // considered.
            var cookies = porDomínio.Where(d => host == d.Key || host.EndsWith("." + d.Key)).SelectMany(d => d.Value).ToList();
            return cookies.Count == 0 ? null : string.Join("; ", cookies.Select(c => c.Key + "=" + c.Value));
        }
    }

    public class MimeTypeMap : Java.Lang.Object
    {
        public static MimeTypeMap Singleton { get; } = new MimeTypeMap();
        public string GetMimeTypeFromExtension(string extension) => HeyRed.Mime.MimeTypesMap.GetMimeType("arquivo." + extension);
    }
}

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ServiceAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { }
    }

    public class Activity : Android.Content.Context
    {
        private class GerenteJanela : Android.Views.IWindowManager { public Android.Views.Display DefaultDisplay { get; } = new Android.Views.Display(); }

        public Android.Content.Intent Intent { get; set; }
        public Android.Views.Window Window { get; } = new Android.Views.Window();
        public Android.Views.IWindowManager WindowManager { get; } = new GerenteJanela();

        protected virtual void OnCreate(Android.OS.Bundle savedInstanceState) { }
        internal void Criar() => OnCreate(null);

        /// <summary>
        /// The Content id returns the DecorView itself. On Android it returns the content frame
        /// inside the decor view.
        /// </summary>
        public Android.Views.View FindViewById(int id) => id == Resource.Id.Content ? Window.DecorView : null;
        /// <summary>
        /// This only logs the request. No permission dialog is shown and no result callback
        /// follows.
        /// </summary>
        public void RequestPermissions(string[] permissions, int requestCode) => Aparelho.Imprimir("requestPermissions " + string.Join(", ", permissions));
    }

    public class Service : Android.Content.Context
    {
        public virtual void OnCreate() { }
    }

    public enum PendingIntentFlags { OneShot = 0x40000000 }

    public class PendingIntent : Java.Lang.Object
    {
        public Android.Content.Intent Intent { get; private set; }
        public static PendingIntent GetActivity(Android.Content.Context context, int requestCode, Android.Content.Intent intent, PendingIntentFlags flags) => new PendingIntent { Intent = intent };
    }

    public class Notification : Java.Lang.Object
    {
        public string Title, Text, ChannelId;
        public int Icon;
        public bool AutoCancel;
        public PendingIntent ContentIntent;
    }

    public enum NotificationImportance { Default = 3 }

    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance) { Id = id; Name = name; }
        public string Id { get; }
        public string Name { get; }
    }

    public class NotificationManager : Java.Lang.Object
    {
        private static readonly NotificationManager gerente = new NotificationManager();
        private readonly Dictionary<string, NotificationChannel> canais = new Dictionary<string, NotificationChannel>();
        public static NotificationManager FromContext(Android.Content.Context context) => gerente;

        public void CreateNotificationChannel(NotificationChannel channel)
        {
            canais[channel.Id] = channel;
            Aparelho.Imprimir($"canal de notificação {channel.Id} ({channel.Name})");
        }

        public void Notify(int id, Notification notification)
        {
            if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.O && (notification.ChannelId == null || !canais.ContainsKey(notification.ChannelId)))
            {
                Aparelho.Imprimir($"aviso: notificação {id} descartada, canal {notification.ChannelId} não existe");
                return;
            }
            Aparelho.Imprimir($"notificação {id}: título \"{notification.Title}\" texto \"{notification.Text}\" ícone {notification.Icon} canal {notification.ChannelId}"
                + (notification.AutoCancel ? " autoCancel" : "") + " ao tocar " + notification.ContentIntent?.Intent);
        }
    }
}
