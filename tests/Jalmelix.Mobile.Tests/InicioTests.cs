/*
 * Tests start-up and the page's native hooks on the Aparelho device. They cover which address
 * loads for the beta flag, a CNPJ or a user cookie, and how query parameters and a splash logo
 * reach the page. They also cover the push tag and badge updates driven by values the page stores,
 * keyboard padding, the string helpers in Funções, and cookie parsing. Each test relaunches the
 * app through Celular.Iniciar and checks lines in the device log rather than page internals.
 */
using System.Threading;
using Android.Webkit;
using Jalmelix.Dispositivo;
using Xamarin.Forms;
using Xunit;
using static Jalmelix.Mobile.Tests.Celular;

namespace Jalmelix.Mobile.Tests
{
    public class InicioTests
    {
        [Fact]
        public void AbreOEndereçoDoContadorEEscondeSplashSóNaSegundaCarga()
        {
            // Cookies live in one shared CookieManager instance, so they are cleared before and
            // after to keep other tests unaffected.
            CookieManager.Instance.RemoveAllCookies(null);
            Iniciar(beta: true);
            Esperar("recarregou https://beta.contabil.example");
            Iniciar();
            Esperar("recarregou https://app.contabil.example");
            Iniciar("12345678000199");
            Esperar("carregou https://app.contabil.example/dcnpj/12345678000199");
            Esperar("recarregou https://app.contabil.example/dcnpj/12345678000199");
            Assert.True(Houve("requestPermissions android.permission.CAMERA"));
            Assert.Equal("true", NavegadorWeb.Principal.LocalStorage["App"]);
            // This gives the page time to hide the busy and splash grids after the reload. The
            // grids are then checked inside Aparelho.Executar.
            Thread.Sleep(700);
            Aparelho.Executar(() =>
            {
                Assert.False(Página.FindByName<Grid>("pnBusy").IsVisible);
                Assert.False(Página.FindByName<Grid>("gdSplash").IsVisible);
            });

            // The stubs' CookieManager returns a parent-host cookie for the app's subdomain. The
            // usuario_id value therefore switches the address to the identifier route.
            CookieManager.Instance.SetCookie("https://contabil.example/", "usuario_id=42");
            Iniciar("12345678000199");
            Esperar("recarregou https://app.contabil.example/identificador/42");
            CookieManager.Instance.RemoveAllCookies(null);
        }

        [Fact]
        public void ParâmetrosDaUrlELogoNoSplash()
        {
            Iniciar();
            Aparelho.Executar(() =>
            {
                var página = new WebAppView { DomínioURL = "https://app.contabil.example", LogoBase64 = "data:image/png;base64,AAAA" };
                página.AddParâmetroUrl("a", "1");
                página.AddParâmetroUrl("b", "2");
                foreach (var webView in página.Descendants())
                    if (webView is WebView w)
                        new NavegadorWeb(w);
                página.Iniciar();
            });
            Esperar("carregou https://app.contabil.example?a=1&b=2");
            Assert.True(Houve("carregou html <html><img src=\"data:image/png;base64,AAAA\""));
        }

        [Fact]
        public void UsuárioLogadoRegistraTagEMostraBadge()
        {
            Iniciar("1");
            Esperar("recarregou");
            // The first badge broadcast carries 0. Its extras appear in key order because the
            // Intent keeps them sorted.
            Esperar("badge_count=0, badge_count_class_name=Jalmelix.Mobile.AppNativaBase, badge_count_package_name=jalmelix.mobile");
            Aparelho.Armazenar("UsuarioLogado", "{\"nome\":\"Ana\",\"identificador\":\"ana-1\"}");
            Aparelho.Armazenar("QtdeItensNaoVisualizados", "7");
            Esperar("sendBroadcast Intent { act=android.intent.action.BADGE_COUNT_UPDATE extras={badge_count=7,");
            // The tag is taken from the "identificador" field of the stored user JSON.
            Assert.Equal("ana-1", AppNativaBase.Corrente.TagRegistrada);
            Aparelho.Armazenar("UsuarioLogado", "{\"identificador\":\"bia-2\"}");
            // The second change has no log line to wait on, so the tag is polled for up to 6 s (60
            // × 100 ms).
            for (int i = 0; i < 60 && AppNativaBase.Corrente.TagRegistrada != "bia-2"; i++)
                Thread.Sleep(100);
            Assert.Equal("bia-2", AppNativaBase.Corrente.TagRegistrada);
        }

        [Fact]
        public void TecladoEmpurraOConteúdo()
        {
            Iniciar("1");
            Esperar("recarregou");
            // The keyboard is opened and then closed with 0, checking that the bottom padding
            // follows it both ways.
            Aparelho.AbrirTeclado(600);
            Esperar("padding inferior 221.33"); // 200 + 64 / 3
            Aparelho.AbrirTeclado(0);
            Esperar("padding inferior 0");
        }

        [Fact]
        public void Funções()
        {
            // The asserts show that ComeçaCom ignores case, is true when any prefix matches, and
            // is false with no prefixes. TerminaCom behaves the same for suffixes.
            Assert.True("HTTPS://App".ComeçaCom("tel:", "https://app"));
            Assert.False("https://app".ComeçaCom());
            Assert.True(Mobile.Funções.TerminaCom("nota.PDF", ".pdf"));
            Assert.False(Mobile.Funções.TerminaCom("nota.pdf"));
            Assert.Equal("123456", Mobile.Funções.ApenasNúmeros("12.345-6"));
            // The optional character is kept along with the digits, and null gives an empty
            // string.
            Assert.Equal("1,5", Mobile.Funções.ApenasNúmeros("1,5 kg", ','));
            Assert.Equal("", Mobile.Funções.ApenasNúmeros(null));
        }

        [Fact]
        public void CookiesPorNome()
        {
            CookieManager.Instance.SetCookie("https://loja.example/", "a=1");
            CookieManager.Instance.SetCookie("https://loja.example/", "b=2");
            // Cookies set for the parent host are read back from a subdomain. An unrelated host
            // gives an empty dictionary.
            var cookies = new AppNativaBase().Cookies("https://www.loja.example/");
            Assert.Equal("1", cookies["a"]);
            Assert.Equal("2", cookies["b"]);
            Assert.Empty(new AppNativaBase().Cookies("https://outra.example/"));
            CookieManager.Instance.RemoveAllCookies(null);
        }
    }
}
