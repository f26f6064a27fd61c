/*
 * Starts the app. On creation it stores itself and the push connection settings in static
 * properties, creates the notification channel on Android 8 and later, and builds the web page
 * from the launch intent's extras before loading it into Xamarin.Forms. Other code then reaches
 * the running activity through Corrente to read WebView cookies, ask for camera or storage
 * permission, record the push tag and update the launcher badge. Corrente and InfoAppPush are
 * assigned only in OnCreate, so they stay null until an activity has been created.
 */
using System.Collections.Generic;

using Android.App;
using Android.OS;
using Android.Content;
using Android.Webkit;

using Jalmelix.Mobile.MeuContador;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace Jalmelix.Mobile
{
    /// <summary>
    /// Atividade inicial: configura o push, cria o canal de notificações e carrega o Meu Contador.
    /// </summary>
    [Activity(Label = "Meu Contador", MainLauncher = true)]
    public class AppNativaBase : FormsAppCompatActivity
    {
        private const string HubPathName = "meucontador";
        private const string ConnectionStringEndpoint = "Endpoint=sb://meucontador.servicebus.windows.net/;SharedAccessKeyName=DefaultListenSharedAccessSignature";

        /// <summary>
        /// Each new instance replaces this in OnCreate, so it always points at the most recently
        /// created activity.
        /// </summary>
        public static AppNativaBase Corrente { get; private set; }

        public static InfoAppAndroid InfoAppPush { get; private set; }

        /// <summary>
        /// Tag do usuário logado, aguardada pelo MyFirebaseIIDService para registrar o token no hub.
        /// </summary>
        public string TagRegistrada { get; private set; }

        /// <summary>
        /// This is the last count broadcast. It is null until the first call, so the first
        /// DefineBadge always broadcasts, even for zero.
        /// </summary>
        private int? badgeAtual;

        /// <summary>
        /// The same id is used to create the channel, so notifications must name it to be shown on
        /// Android 8 and later. For example, package "a.b" gives "a.b.push".
        /// </summary>
        public static string CHANNEL_ID(string package) => package + ".push";

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // These are assigned first so that everything created below can already find the
            // activity and the push settings.
            Corrente = this;
            InfoAppPush = new InfoAppAndroid
            {
                ConexãoPush = new ParâmetrosConexãoPush(Android.Resource.Drawable.StatNotifyChat, ConnectionStringEndpoint, HubPathName)
            };

            // Xamarin.Forms must be initialised before any of its pages is created.
            Forms.Init(this, savedInstanceState);

            // Notification channels exist only from API 26. Earlier versions skip this block.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                var canal = new NotificationChannel(CHANNEL_ID(PackageName), ApplicationInfo.LoadLabel(PackageManager), NotificationImportance.Default);
                NotificationManager.FromContext(this).CreateNotificationChannel(canal);
            }

            // Missing extras give a null cnpj and a beta value of false.
            var página = new MeuContadorWebAppView(Intent.GetStringExtra("cnpj"), Intent.GetBooleanExtra("beta", false));

            var api = Intent.GetStringExtra("api");
            // A missing or empty api extra keeps the page's default API domain.
            if (!string.IsNullOrEmpty(api))
                página.DomínioAPI = api;

            new GlobalLayoutListener(this).AoExibirTeclado = página.DefineEspacoTecladoAndroid;

            LoadApplication(new Xamarin.Forms.Application { MainPage = página });
            // Iniciar runs after LoadApplication, so the page is already the application's main
            // page when it starts.
            página.Iniciar();
        }

        /// <summary>
        /// Cookies gravados no aparelho para a url, por nome.
        /// </summary>
        public Dictionary<string, string> Cookies(string url)
        {
            var cookies = new Dictionary<string, string>();
            var texto = CookieManager.Instance.GetCookie(url);

            // A url with no cookies gives an empty dictionary, never null.
            if (string.IsNullOrEmpty(texto))
                return cookies;

            // For example, "a=1; b=x=y; c" gives a→"1", b→"x=y" (the split happens only at the
            // first '='), and c→"". A repeated name keeps its last value.
            foreach (var cookie in texto.Split(';'))
            {
                var partes = cookie.Split(new[] { '=' }, 2);
                cookies[partes[0].Trim()] = partes.Length > 1 ? partes[1].Trim() : "";
            }
            return cookies;
        }

        public void SolicitarPermissõesCâmera()
        {
            RequestPermissions(new[] { Android.Manifest.Permission.Camera }, 0);
        }

        public void SolicitarPermissõesDisco()
        {
            RequestPermissions(new[] { Android.Manifest.Permission.WriteExternalStorage, Android.Manifest.Permission.ReadExternalStorage }, 1);
        }

        public void RegistrarTagPush(string token, string tag)
        {
            // Later calls overwrite the tag, so it always holds the most recent one.
            TagRegistrada = tag;
        }

        /// <summary>
        /// Mostra a quantidade no ícone do aplicativo; só avisa o launcher quando ela muda.
        /// </summary>
        public void DefineBadge(int quantidade)
        {
            // Repeated counts are dropped. For example, 7 followed by 7 sends a single broadcast.
            if (badgeAtual == quantidade)
                return;

            badgeAtual = quantidade;
            // The extras carry the count and name this package and activity class, so the receiver
            // knows which icon to update.
            var intent = new Intent("android.intent.action.BADGE_COUNT_UPDATE");
            intent.PutExtra("badge_count", quantidade);
            intent.PutExtra("badge_count_package_name", PackageName);
            intent.PutExtra("badge_count_class_name", Class.Name);
            SendBroadcast(intent);
        }
    }
}
