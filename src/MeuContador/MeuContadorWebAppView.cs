/*
 * Sets the start URL of a white web app view on the production or beta domain. A stored user id
 * cookie picks the identifier path first. Otherwise a non-empty CNPJ picks the CNPJ path. URLs
 * containing "/ad/" in any case count as files.
 */
using System;
using Xamarin.Forms;

namespace Jalmelix.Mobile.MeuContador
{
    public class MeuContadorWebAppView : WebAppView
    {
        public MeuContadorWebAppView(string cnpj, bool versãoBeta = false)
        {
            CorPrincipal = Color.White;
            AutoIdentificarArquivos = false;
            DomínioURL = versãoBeta ? "https://beta.contabil.example" : "https://app.contabil.example";
            if (AppNativaBase.Corrente == null)
            {
                throw new Exception("AppNativa não configurada");
            }
            var cookies = AppNativaBase.Corrente.Cookies("https://contabil.example/");
            if (cookies.ContainsKey("usuario_id"))
            {
                DomínioURL = DomínioURL + "/identificador/" + cookies["usuario_id"];
            }
            else if (!string.IsNullOrEmpty(cnpj))
            {
                DomínioURL = DomínioURL + "/dcnpj/" + cnpj;
            }

            VerificaçãoSeÉArquivo = url => url.ToLower().Contains("/ad/");
        }
    }
}
