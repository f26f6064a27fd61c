/*
 * Opens or shares a downloaded file through another app. The path becomes a content URI from the
 * app's FileProvider, and the MIME type comes from the file extension. The intent grants read
 * access to that URI. Both methods start from AppNativaBase.Corrente, so an activity must already
 * exist.
 */
using System.IO;

using Android.Content;
using Android.Webkit;

using AndroidX.Core.Content;

namespace Jalmelix.Mobile
{
    /// <summary>
    /// Abre ou compartilha com outros aplicativos os arquivos baixados.
    /// </summary>
    public class FormsHelper
    {
        public static FormsHelper Corrente { get; } = new FormsHelper();

        private static Android.Net.Uri UriArquivo(Context contexto, string arquivo)
        {
            // The authority is the package name plus ".fileprovider", for example
            // "a.b.fileprovider". It has to match the provider the app declares.
            return FileProvider.GetUriForFile(contexto, contexto.PackageName + ".fileprovider", new Java.IO.File(arquivo));
        }

        private static string TipoMime(string arquivo)
        {
            // "nota.PDF" gives the lookup key "pdf", so case does not matter. A file with no
            // extension looks up an empty string.
            return MimeTypeMap.Singleton.GetMimeTypeFromExtension(Path.GetExtension(arquivo).TrimStart('.').ToLower());
        }

        public void VisualizarArquivo(string arquivo)
        {
            var app = AppNativaBase.Corrente;
            var intent = new Intent(Intent.ActionView);
            intent.SetDataAndType(UriArquivo(app, arquivo), TipoMime(arquivo));
            intent.AddFlags(ActivityFlags.GrantReadUriPermission);
            app.StartActivity(intent);
        }

        public void CompartilharArquivo(string arquivo)
        {
            var app = AppNativaBase.Corrente;
            var intent = new Intent(Intent.ActionSend);
            intent.SetType(TipoMime(arquivo));
            intent.PutExtra(Intent.ExtraStream, UriArquivo(app, arquivo));
            intent.AddFlags(ActivityFlags.GrantReadUriPermission);
            app.StartActivity(Intent.CreateChooser(intent, "Compartilhar"));
        }
    }
}
