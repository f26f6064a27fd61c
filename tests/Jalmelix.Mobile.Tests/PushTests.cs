/*
 * Drives a simulated device through the static Celular helpers, then checks its event log. One
 * test checks that token registration waits for a stored logged-in user and tags the token with
 * that user's identifier. The other checks how incoming messages become notifications.
 */
using System.Collections.Generic;
using System.Threading;
using Firebase.Iid;
using Jalmelix.Dispositivo;
using Xunit;
using static Jalmelix.Mobile.Tests.Celular;

namespace Jalmelix.Mobile.Tests
{
    public class PushTests
    {
        [Fact]
        public void TokenRegistradoNoHubComATagDoUsuário()
        {
            Iniciar("1");
            Esperar("recarregou");
            var serviço = Aparelho.NovoToken();
            // The registration thread must still be blocked here, because no logged-in user has
            // been stored yet.
            Assert.False(serviço.Join(1000));
            Aparelho.Armazenar("UsuarioLogado", "{\"identificador\":\"ana-1\"}");
            Assert.True(serviço.Join(5000));
            Assert.True(Houve($"token {FirebaseInstanceId.Instance.Token} tags ana-1"));
            Assert.True(Houve("hub meucontador: registro "));
        }

        [Fact]
        public void MensagensViramNotificação()
        {
            Iniciar("1");
            Esperar("canal de notificação jalmelix.mobile.push (Meu Contador)");
            Aparelho.Mensagem("Guia disponível", new Dictionary<string, string>());
            Esperar("notificação 0: título \"Meu Contador\" texto \"Guia disponível\" ícone 17301623 canal jalmelix.mobile.push autoCancel ao tocar Intent { flg=0x4000000 cmp=AppNativaBase }");
            // With a null notification text, the text comes from the "corpo" data entry. The title
            // stays "Meu Contador" even though "titulo" is set.
            Aparelho.Mensagem(null, new Dictionary<string, string> { ["titulo"] = "Aviso", ["corpo"] = "Nova mensagem" });
            Esperar("notificação 0: título \"Meu Contador\" texto \"Nova mensagem\"");
            Assert.False(Houve("descartada"));
        }
    }
}
