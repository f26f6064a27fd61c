/*
 * Tests how the page handles taps on ordinary links and download links, using the Aparelho device
 * log. LinkDownload builds a download address whose last segment is the Base64 of a JSON object
 * holding the file name and its link on the API. The download test runs a local HttpListener as
 * the API. It answers 200 with the body "guia" only for /arquivos/guia.pdf and 404 otherwise, and
 * counts requests to prove that a rejected name never reaches the server.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Jalmelix.Dispositivo;
using Xunit;
using static Jalmelix.Mobile.Tests.Celular;

namespace Jalmelix.Mobile.Tests
{
    public class NavegacaoTests
    {
        /// <summary>
        /// For example, ("guia.pdf", "/arquivos/guia.pdf") encodes
        /// {"NomeArquivo":"guia.pdf","LinkArquivo":"/arquivos/guia.pdf"}. The values are not
        /// escaped, so they must not contain quotes.
        /// </summary>
        private static string LinkDownload(string nome, string link) =>
            "https://app.contabil.example/ad/" + Convert.ToBase64String(Encoding.UTF8.GetBytes($"{{\"NomeArquivo\":\"{nome}\",\"LinkArquivo\":\"{link}\"}}"));

        [Fact]
        public void RotasDeNavegação()
        {
            Iniciar("1");
            Esperar("recarregou");
            // A prefix registered here makes a later tap on a deeper page, the last url below, go
            // outside as well.
            Aparelho.Executar(() => Página.AddUrlAbrirExternamente("https://app.contabil.example/manual"));
            // Each of these is cancelled in the web view and handed to Device.OpenUri, which the
            // log shows as "abre fora".
            foreach (var url in new[] { "https://www.google.com/", "whatsapp://send/?phone=5511", "tel:+5511999", "mailto:a@contabil.example", "https://app.contabil.example/manual/1" })
            {
                Aparelho.Tocar(url);
                Esperar("navegação cancelada " + url);
                Assert.True(Houve("abre fora " + url));
            }
            // This route is cancelled but not opened outside.
            Aparelho.Tocar("https://app.contabil.example/bah/1");
            Esperar("navegação cancelada https://app.contabil.example/bah/1");
            Assert.False(Houve("abre fora https://app.contabil.example/bah/1"));
            // Some external hosts and app routes load inside the web view instead of being
            // cancelled.
            Aparelho.Tocar("https://globalbot.ai/chat");
            Esperar("carregou https://globalbot.ai/chat");
            Aparelho.Tocar("https://app.contabil.example/dcnpj/1/guias");
            Esperar("carregou https://app.contabil.example/dcnpj/1/guias");
        }

        [Fact]
        public async Task DownloadAbertoOuCompartilhadoEErros()
        {
            // Binding to port 0 lets the system pick a free port. The listener is then stopped so
            // HttpListener can take that port.
            var porta = new TcpListener(IPAddress.Loopback, 0);
            porta.Start();
            var api = $"http://127.0.0.1:{((IPEndPoint)porta.LocalEndpoint).Port}";
            porta.Stop();
            using var servidor = new HttpListener();
            servidor.Prefixes.Add(api + "/");
            servidor.Start();
            int pedidos = 0;
            _ = Task.Run(async () =>
            {
                while (servidor.IsListening)
                {
                    var contexto = await servidor.GetContextAsync();
                    pedidos++;
                    contexto.Response.StatusCode = contexto.Request.Url.AbsolutePath == "/arquivos/guia.pdf" ? 200 : 404;
                    await contexto.Response.OutputStream.WriteAsync(Encoding.UTF8.GetBytes("guia"));
                    contexto.Response.Close();
                }
            });

            Iniciar("1", api: api);
            Esperar("recarregou");
            // The page saves downloads under Download/temp in the device storage.
            var arquivo = Path.Combine(Aparelho.Armazenamento, "Download", "temp", "guia.pdf");
            Aparelho.Tocar(LinkDownload("guia.pdf", "/arquivos/guia.pdf"));
            Esperar("diálogo O que deseja fazer? [Abrir o arquivo] [Compartilhar] [Cancelar]");
            Assert.Equal("guia", File.ReadAllText(arquivo));
            Aparelho.Escolher("Abrir o arquivo");
            Esperar("startActivity Intent { act=android.intent.action.VIEW dat=content://jalmelix.mobile.fileprovider/Download/temp/guia.pdf typ=application/pdf flg=0x1 }");

            lock (Aparelho.Registro) Aparelho.Registro.Clear();
            Aparelho.Tocar(LinkDownload("guia.pdf", "/arquivos/guia.pdf"));
            Esperar("diálogo O que deseja fazer?");
            Aparelho.Escolher("Compartilhar");
            Esperar("act=android.intent.action.SEND typ=application/pdf flg=0x1 extras={android.intent.extra.STREAM=content://jalmelix.mobile.fileprovider/Download/temp/guia.pdf}");

            Aparelho.Tocar(LinkDownload("nada.pdf", "/arquivos/nada.pdf"));
            Esperar("diálogo Erro: The remote server returned an error: (404) Not Found. [Ok]");

            var antes = pedidos;
            // A name that climbs out of the download folder is rejected before any request. The
            // request count stays the same, and no file appears outside.
            Aparelho.Tocar(LinkDownload("../fora.txt", "/arquivos/guia.pdf"));
            Esperar("navegação cancelada " + LinkDownload("../fora.txt", "/arquivos/guia.pdf"));
            // This waits so that a request arriving late would still be counted.
            await Task.Delay(300);
            Assert.Equal(antes, pedidos);
            Assert.False(File.Exists(Path.Combine(Aparelho.Armazenamento, "Download", "fora.txt")));
        }
    }
}
