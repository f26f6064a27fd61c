/*
 * Hosts a web application in a full-screen web view and bridges it to the native app. Iniciar
 * builds the start URL and hooks navigation so that ProcessaUrl can cancel it, download files or
 * hand links to the system. It also starts a background thread that copies the page's logged-in
 * user and unread count into the push tag and app badge, and applies the keyboard padding. A
 * splash overlay appears on each navigation and fades out when a page loads or a navigation is
 * cancelled.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Jalmelix.Mobile
{
    public partial class WebAppView : MideroNavigationPage
    {
        /// <summary>
        /// Shape of the base64 JSON carried after /ad/ in a download URL; LinkArquivo is relative
        /// to DomínioAPI, and NomeArquivo names the local file.
        /// </summary>
        private class DadoJsonDownload
        {
            public string NomeArquivo
            {
                get;
                set;
            }

            public string LinkArquivo
            {
                get;
                set;
            }
        }

        private class DadoJsonUpload
        {
            public string Nome
            {
                get;
                set;
            }

            public string Link
            {
                get;
                set;
            }
        }

        public string DomínioURL
        {
            get;
            set;
        }

        /// <summary>
        /// Query pieces already in name=value form; Iniciar joins them with '&amp;' after a '?', so
        /// ["a=1","b=2"] gives DomínioURL?a=1&amp;b=2, and an empty array adds no '?'.
        /// </summary>
        public string[] ParâmetrosURL
        {
            get;
            set;
        }

        /// <summary>
        /// Endereço da API de onde os arquivos são baixados.
        /// </summary>
        public string DomínioAPI
        {
            get;
            set;
        }

        public string LogoBase64
        {
            get;
            set;
        }

        /// <summary>
        /// Extra prefixes that ProcessaUrl checks with ComeçaCom and hands to the system instead of
        /// the web view.
        /// </summary>
        private  List<string> UrlsAbrirExternamente
        {
            get;
            set;
        }

        public bool AutoIdentificarArquivos
        {
            get;
            set;
        }

        /// <summary>
        /// Stored as the busy panel's background; the setter uses DimGray text and spinner on white
        /// and white on any other colour, so both stay readable.
        /// </summary>
        public Color CorPrincipal
        {
            get
            {
                return this.pnCentroBusy.BackgroundColor;
            }
            set
            {
                this.pnCentroBusy.BackgroundColor = value;
                this.lbBusy.TextColor = value == Color.White ? Color.DimGray : Color.White;
                this.busy.Color = value == Color.White ? Color.DimGray : Color.White;
            }
        }

        private MideroWebView webView;

        /// <summary>
        /// Bottom space reserved for the Android keyboard; it is static, so every page shares it,
        /// and the polling loop applies it rather than the setter.
        /// </summary>
        private static float HeightTecladoAndroid = 0;

        /// <summary>
        /// Counts the calls to Iniciar; a polling thread ends once a later call, on this or a new
        /// page, has started its own.
        /// </summary>
        private static int ExecuçãoPolling = 0;

        public Func<string, bool> VerificaçãoSeÉArquivo
        {
            get;
            set;
        }

        public MideroWebView ObterWebView() => webView;

        private void DefineSource(string url)
        {
            if (webView != null)
                webView.Source = url;
        }

        /// <summary>
        /// Adapts the Navigating event to a NavegaçãoHandler whose Cancelar is copied back to
        /// e.Cancel; each call adds another subscription, and nothing happens while webView is
        /// null.
        /// </summary>
        private void DefineAoNavegar(Action<NavegaçãoHandler> ação)
        {
            if (webView != null)
                webView.Navigating += (sender, e) =>
                {
                    NavegaçãoHandler hdlr = new NavegaçãoHandler()
                    {
                        Url = e.Url,
                        Cancelar = e.Cancel
                    };
                    ação(hdlr);

                    e.Cancel = hdlr.Cancelar;
                };
        }

        public void AddUrlAbrirExternamente(params string[] urls)
        {
            this.UrlsAbrirExternamente.AddRange(urls);
        }

        private class NavegaçãoHandler
        {
            public string Url
            {
                get;
                set;
            }

            public bool Cancelar
            {
                get;
                set;
            }
        }

        public void DefineEspacoTecladoAndroid(float height)
        {
            const float acréscimo = 64;

            var densidade = Android.Content.Res.Resources.System?.DisplayMetrics?.Density;

            // The offset is 64 divided by the screen density, e.g. 64 / 2.0 = 32; when the density
            // is unavailable the lifted division gives null and the offset falls back to 1.
            float offset = acréscimo / densidade ?? 1.0f;

            // A height of 0 means the keyboard closed and clears the space; otherwise, e.g. 300
            // with offset 32, it stores 332.
            HeightTecladoAndroid = height == 0 ? 0 : height + offset;
        }

        public async void Iniciar()
        {
            string link = this.DomínioURL;

            if (this.ParâmetrosURL.Length != 0)
            {
                string strPms = "";
                foreach (string strPm in this.ParâmetrosURL)
                {
                    strPms += (strPms == "" ? strPm : "&" + strPm);
                }
                link += "?" + strPms;
            }

            if (!string.IsNullOrEmpty(this.LogoBase64))
            {
                this.wvSplash.Source = new HtmlWebViewSource
                {
                    Html = string.Format(@"<html><img src=""{0}"" style=""width:100%; "" /></html>", this.LogoBase64)
                };
            }

            this.DefineAoNavegar(ppN =>
            {
                // Every navigation shows the splash again; ProcessaUrl decides whether it
                // closes.
                this.gdSplash.IsVisible = true;
                gdSplash.FadeTo(1, 500);

                var resultado = ProcessaUrl(ppN.Url);

                ppN.Cancelar = resultado.Cancelar;

                if (resultado.FechaSplash)
                    FechaSplash();
            });

            // Background loop polling the page every 2.5 s, or every 250 ms once the padding has
            // changed, until Iniciar runs again.
            int execução = ++ExecuçãoPolling;
            new Thread(() =>
            {
                bool tecladeou = false;
                string tagRegistrada = "";

                while (execução == ExecuçãoPolling)
                {
                    bool invocou = false;

                    Dispatcher.BeginInvokeOnMainThread(async () =>
                    {
                        try
                        {
                            AppNativaBase app = AppNativaBase.Corrente;

                            #region Define badgets
                            try
                            {
                                var jsonUsuário = await webView.EvaluateJavaScriptAsync("localStorage.getItem('UsuarioLogado')");
                                // Prefixing "0" turns a missing item into "0" and "5" into "05",
                                // which parses as 5; a value that still fails to parse is
                                // swallowed by the empty catch and skips that tick's badge update.
                                var notificações = Funções.ApenasNúmeros("0" + await webView.EvaluateJavaScriptAsync("localStorage.getItem('QtdeItensNaoVisualizados')"));

                                var usuário = string.IsNullOrEmpty(jsonUsuário) ? null :
                                    Newtonsoft.Json.JsonConvert.DeserializeObject<UsuarioLogadoJson>(jsonUsuário.Replace("\\\"", "\""));

                                // tagRegistrada belongs to this thread, so the push tag is
                                // registered again only when the logged-in identifier changes,
                                // plus once per Iniciar.
                                if (usuário != null && tagRegistrada != usuário.identificador)
                                {
                                    app.RegistrarTagPush(null, usuário.identificador);
                                    tagRegistrada = usuário.identificador;
                                }

                                app.DefineBadge(int.Parse(notificações));
                            }
                            catch { }
                            #endregion

                            float qtdePaddingInferior = Math.Max(0, HeightTecladoAndroid);

                            if (this.Padding.Bottom != qtdePaddingInferior)
                            {
                                this.Padding = new Thickness(0, 0, 0, qtdePaddingInferior);

                                // tecladeou is never reset, so this thread keeps the short
                                // interval from here on.
                                tecladeou = true;
                            }
                        }
                        finally { invocou = true; }
                    });

                    // invocou is set in the finally after every await in the callback, so the
                    // thread waits for the whole tick, errors included, before sleeping, and ticks
                    // never overlap.
                    while (!invocou)
                        Thread.Sleep(100);

                    Thread.Sleep(tecladeou ? 250 : 2500);
                }
            }).Start();

            // The first load only sets localStorage App=true and reloads, so the web app sees the
            // flag from its second load; later Navigated events hide the busy panel and the
            // splash.
            bool primeiraExecução = true;

            this.webView.Navigated += (a, b) =>
            {
                Device.InvokeOnMainThreadAsync(async () =>
                {
                    if (primeiraExecução)
                    {
                        await webView.EvaluateJavaScriptAsync("localStorage.setItem('App', 'true'); ");
                        primeiraExecução = false;
                        this.webView.Reload();
                    }
                    else
                    {
                        this.pnBusy.IsVisible = false;
                        FechaSplash();
                    }
                });
            };

            this.DefineSource(link);
        }

        private class ProcessaUrlResult
        {
            public bool Cancelar
            {
                get;
                private set;
            }
            public bool FechaSplash
            {
                get;
                private set;
            }

            public ProcessaUrlResult(bool cancelar, bool fechaSplash)
            {
                this.Cancelar = cancelar;
                // Any cancelled navigation also closes the splash, because no page will load to
                // close it through Navigated.
                this.FechaSplash = fechaSplash || cancelar;
            }
        }

        private ProcessaUrlResult ProcessaUrl(string url)
        {
            // For download links, the payload after the last /ad/ is decoded and the file is
            // fetched into Downloads/temp behind a progress panel; the navigation is always
            // cancelled.
            if (url.Contains("/ad/"))
            {
                using (WebClient wcDownload = new WebClient())
                {
                    // Recupera base64 do dado do download
                    string b64 = url.Replace("/ad/", "℧").Split('℧').LastOrDefault();

                    DadoJsonDownload dadosDownload = Newtonsoft.Json.JsonConvert.DeserializeObject<DadoJsonDownload>(
                        Encoding.UTF8.GetString(Convert.FromBase64String(b64)));

                    dadosDownload.LinkArquivo = this.DomínioAPI + dadosDownload.LinkArquivo;

                    if (AppNativaBase.Corrente == null)
                        throw new Exception("App não foi configurado com a app nativa.");

                    #region Realiza download sem preocupação de duplicidade
                    AppNativaBase.Corrente.SolicitarPermissõesDisco();
                    string pastaTemp = Path.GetFullPath(Path.Combine(
                        Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDownloads).Path,
                        "temp"));
                    string arquivoLocal = Path.GetFullPath(Path.Combine(pastaTemp, dadosDownload.NomeArquivo));

                    string prefixoPastaTemp = pastaTemp.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                    // Rejects names that resolve outside the temp folder: "../x.pdf" resolves to
                    // Downloads/x.pdf and fails the check, so the navigation is cancelled with no
                    // download; the trailing separator stops a sibling folder such as temp2 from
                    // matching.
                    if (!arquivoLocal.StartsWith(prefixoPastaTemp, StringComparison.Ordinal))
                        return new ProcessaUrlResult(true, true);

                    // The handlers are attached before DownloadFileAsync starts, and each is
                    // marshalled to the main thread before it touches views.
                    wcDownload.DownloadProgressChanged += (x, y) => Device.BeginInvokeOnMainThread(() =>
                        this.pbDownload.Progress = y.ProgressPercentage * 0.01f);

                    wcDownload.DownloadFileCompleted += (sender, e) => Device.BeginInvokeOnMainThread(async () =>
                    {
                        this.pnFundoDownload.IsVisible = false;
                        this.pnDownload.IsVisible = false;

                        if (e.Error == null)
                        {
                            // Choices are matched by exact text below; Cancelar or dismissing the
                            // sheet leaves the file where it is.
                            string ação = await DisplayActionSheet("O que deseja fazer?", "Cancelar", null, new string[]
                            {
                                "Abrir o arquivo",
                                "Compartilhar"
                            });

                            if (ação == "Abrir o arquivo")
                            {
                                FormsHelper.Corrente.VisualizarArquivo(arquivoLocal);
                            }
                            if (ação == "Compartilhar")
                            {
                                FormsHelper.Corrente.CompartilharArquivo(arquivoLocal);
                            }
                        }
                        else
                        {
                            await DisplayAlert("Erro", e.Error.Message, "Ok");
                        }
                    });

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        this.pbDownload.Progress = 0;
                        this.pnFundoDownload.IsVisible = true;
                        this.pnDownload.Scale = .1;
                        this.pnDownload.IsVisible = true;
                        this.pnDownload.ScaleTo(1, 250);
                    });

                    if (!Directory.Exists(Path.GetDirectoryName(arquivoLocal)))
                        Directory.CreateDirectory(Path.GetDirectoryName(arquivoLocal));

                    // A file with the same name is deleted first, so each download overwrites it.
                    if (File.Exists(arquivoLocal))
                        File.Delete(arquivoLocal);

                    wcDownload.DownloadFileAsync(new Uri(dadosDownload.LinkArquivo), arquivoLocal);
                    #endregion
                }

                return new ProcessaUrlResult(true, true);
            }

            if (url.Contains("/bah/"))
            {
                return new ProcessaUrlResult(true, true);
            }

            if (url.ComeçaCom("http") && !url.ComeçaCom(this.DomínioURL))
            {
                string host = this.DomínioURL.Split('/')[2];

                if (url.Contains("globalbot.ai"))
                {
                    return new ProcessaUrlResult(false, true);
                }

                // Other sites open in the system browser; http URLs that still contain the
                // domain's host, such as another scheme, fall through to the checks below.
                if (!url.Contains(host))
                {
                    Device.OpenUri(new Uri(url));
                    return new ProcessaUrlResult(true, true);
                }
            }

            // Messaging, phone and mail schemes, plus prefixes added with AddUrlAbrirExternamente,
            // are handed to the system.
            if (url.ComeçaCom("whatsapp://") || url.ComeçaCom("tel:") || url.ComeçaCom("mailto:") || url.ComeçaCom(this.UrlsAbrirExternamente.ToArray()))
            {
                Device.OpenUri(new Uri(url));
                return new ProcessaUrlResult(true, true);
            }

            // Everything else loads in the web view, and the splash stays until Navigated closes
            // it.
            return new ProcessaUrlResult(false, false);
        }

        private void FechaSplash()
        {
            // The grid is hidden only after the 500 ms fade, timed by a short-lived thread; a call
            // while it is already hidden does nothing.
            if (this.gdSplash.IsVisible)
            {
                this.gdSplash.FadeTo(0, 500);

                new Thread(() =>
                {
                    Thread.Sleep(500);
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        this.gdSplash.IsVisible = false;
                    });
                }).Start();
            }
        }

        public WebAppView()
        {
            InitializeComponent();

            this.webView = new MideroWebView();
            this.pnWebView.Content = this.webView;
            this.AutoIdentificarArquivos = true;
            this.ParâmetrosURL = new string[] { };
            this.DomínioAPI = "https://api.example";

            this.UrlsAbrirExternamente = new List<string>();
        }

        public void AddParâmetroUrl(string pp, string valor)
        {
            // The pair is appended as given, e.g. ("id", "7") adds "id=7"; only calls made before
            // Iniciar reach the URL, because Iniciar reads the array once.
            var parms = this.ParâmetrosURL.ToList();
            parms.Add($"{pp}={valor}");
            this.ParâmetrosURL = parms.ToArray();
        }

        /// <summary>
        /// Property names match the keys of the UsuarioLogado JSON in localStorage; only
        /// identificador is read here, and it becomes the push tag.
        /// </summary>
        public class UsuarioLogadoJson
        {
            public string nome { get; set; }
            public string tipo { get; set; }
            public int idUsuario { get; set; }
            public string identificador { get; set; }
        }
    }
}
