// The device that stands in for an Android phone: the main thread's looper, the screen and keyboard, storage,
// the web view, and the calls through which the host program and the tests act as the user, the web page and
// Google's servers. Everything the device shows is printed and kept in Registro.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Firebase.Iid;
using Firebase.Messaging;
using Jint;
using Xamarin.Forms;

namespace Jalmelix.Dispositivo
{
    public static class Aparelho
    {
        public static int Largura = 1080, Altura = 2340, AlturaTeclado;
        public static float Densidade = 3;
        public static string Armazenamento = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "android-armazenamento");
        public static string Pacote, Rótulo;
        public static Activity Atividade;
        public static readonly List<string> Registro = new List<string>();

        private static Assembly app;
        private static Thread principal;
        private static BlockingCollection<Action> fila;
        private static Action<string> diálogo;
        // The process that a thread belongs to: threads of an ended process post nothing.
        private static readonly AsyncLocal<object> processoDaThread = new AsyncLocal<object>();
        private static object processo;

        public static bool NaThreadPrincipal => Thread.CurrentThread == principal;

        public static void Imprimir(string linha)
        {
            lock (Registro)
                Registro.Add(linha);
            Console.WriteLine(linha);
        }

        public static void Postar(Action ação)
        {
            var dono = processoDaThread.Value;
            if (dono == null || dono == processo)
                fila.Add(ação);
        }

        /// <summary>
        /// Runs the action on the main thread and waits for it.
        /// </summary>
        public static void Executar(Action ação)
        {
            ExceptionDispatchInfo erro = null;
            using (var feito = new ManualResetEventSlim())
            {
                Postar(() => { try { ação(); } catch (Exception e) { erro = ExceptionDispatchInfo.Capture(e); } finally { feito.Set(); } });
                feito.Wait();
            }
            erro?.Throw();
        }

        /// <summary>
        /// Starts a new process of the app and its launcher activity with the given intent, as Android does.
        /// </summary>
        public static void Iniciar(Assembly aplicativo, Intent intent)
        {
            app = aplicativo;
            var lançador = app.GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            Rótulo = lançador.GetCustomAttribute<ActivityAttribute>().Label;
            Pacote = app.GetName().Name.ToLowerInvariant();
            fila?.CompleteAdding();
            var novaFila = fila = new BlockingCollection<Action>();
            var novoProcesso = processo = new object();
            principal = new Thread(() =>
            {
                processoDaThread.Value = novoProcesso;
                SynchronizationContext.SetSynchronizationContext(new ContextoPrincipal());
                foreach (var ação in novaFila.GetConsumingEnumerable())
                {
                    try { ação(); }
                    catch (Exception e) { Imprimir("FATAL EXCEPTION: main " + e); }
                }
            }) { IsBackground = true };
            principal.Start();
            Executar(() =>
            {
                Atividade = (Activity)Activator.CreateInstance(lançador);
                Atividade.Intent = intent;
                Atividade.Criar();
            });
        }

        public static void MostrarDiálogo(string título, string[] botões, Action<string> responder)
        {
            diálogo = responder;
            Imprimir($"diálogo {título} [{string.Join("] [", botões)}]");
        }

        /// <summary>
        /// The user presses a button of the dialog on screen.
        /// </summary>
        public static void Escolher(string botão) => Executar(() =>
        {
            var responder = diálogo;
            diálogo = null;
            responder?.Invoke(botão);
        });

        /// <summary>
        /// The user taps a link in the page.
        /// </summary>
        public static void Tocar(string url) => Postar(() => NavegadorWeb.Principal.Navegar(url, WebNavigationEvent.NewPage));

        /// <summary>
        /// The web page stores a value in its localStorage.
        /// </summary>
        public static void Armazenar(string chave, string valor) => Executar(() => NavegadorWeb.Principal.LocalStorage[chave] = valor);

        /// <summary>
        /// The soft keyboard opens with the given height in pixels (0 closes it).
        /// </summary>
        public static void AbrirTeclado(int pixels) => Executar(() =>
        {
            AlturaTeclado = pixels;
            Atividade.Window.DecorView.ViewTreeObserver.DispatchOnGlobalLayout();
        });

        /// <summary>
        /// Firebase hands the app a new token, on a worker thread.
        /// </summary>
        public static Thread NovoToken()
        {
            var thread = new Thread(() => Serviço<FirebaseInstanceIdService>().OnTokenRefresh()) { IsBackground = true };
            thread.Start();
            return thread;
        }

        /// <summary>
        /// Firebase delivers a message: with a notification body, or data only when body is null.
        /// </summary>
        public static void Mensagem(string body, IDictionary<string, string> dados)
        {
            var serviço = Serviço<FirebaseMessagingService>();
            serviço.OnCreate();
            serviço.OnMessageReceived(new RemoteMessage(body, dados));
        }

        private static T Serviço<T>() => (T)Activator.CreateInstance(app.GetTypes().First(t => typeof(T).IsAssignableFrom(t)));

        private class ContextoPrincipal : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => Postar(() => d(state));
        }
    }

    /// <summary>
    /// The web view behind a Xamarin.Forms WebView: loads what it is given, raises Navigating and Navigated, and runs
    /// scripts in Jint against its own localStorage, answering with the JSON text of the result as Android does.
    /// </summary>
    public class NavegadorWeb
    {
        public class Armazenamento : Dictionary<string, string>
        {
            public string getItem(string chave) => TryGetValue(chave, out var valor) ? valor : null;
            public void setItem(string chave, string valor) => this[chave] = valor;
        }

        public static NavegadorWeb Principal { get; private set; }
        public Armazenamento LocalStorage { get; } = new Armazenamento();
        private readonly WebView webView;
        private readonly Engine js = new Engine();
        private string url;

        public NavegadorWeb(WebView webView)
        {
            this.webView = webView;
            js.SetValue("localStorage", LocalStorage);
            webView.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(WebView.Source)) Carregar(); };
            webView.ReloadRequested += (s, e) => Aparelho.Postar(() => Navegar(url, WebNavigationEvent.Refresh));
            webView.EvaluateJavaScriptRequested += script => Task.FromResult(Avaliar(script));
            Carregar();
        }

        private void Carregar()
        {
            if (webView.Source is UrlWebViewSource fonte)
                Navegar(fonte.Url, WebNavigationEvent.NewPage);
            else if (webView.Source is HtmlWebViewSource html)
                Aparelho.Imprimir("carregou html " + html.Html);
        }

        public void Navegar(string endereço, WebNavigationEvent evento)
        {
            var fonte = new UrlWebViewSource { Url = endereço };
            var navegando = new WebNavigatingEventArgs(evento, fonte, endereço);
            ((IWebViewController)webView).SendNavigating(navegando);
            if (navegando.Cancel)
            {
                Aparelho.Imprimir("navegação cancelada " + endereço);
                return;
            }
            Aparelho.Postar(() =>
            {
                url = endereço;
                Principal = this;
                Aparelho.Imprimir((evento == WebNavigationEvent.Refresh ? "recarregou " : "carregou ") + endereço);
                ((IWebViewController)webView).SendNavigated(new WebNavigatedEventArgs(evento, fonte, endereço, WebNavigationResult.Success));
            });
        }

        private string Avaliar(string script)
        {
            var resultado = js.Evaluate(script);
            return resultado.IsUndefined() ? "null" : new Jint.Native.Json.JsonSerializer(js).Serialize(resultado).ToString();
        }
    }
}
