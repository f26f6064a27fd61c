/*
 * Creating the view asks the current native app for camera permissions and sets Brazilian
 * Portuguese as the default culture of new threads.
 */
using Android.App;
using Android.Content;
using Android.Net;
using Android.OS;
using Android.Webkit;
using Java.Lang;
using System.Globalization;
using Xamarin.Forms;
using Jalmelix.Mobile;

namespace Jalmelix.Mobile
{
    public class MideroWebView : Xamarin.Forms.WebView
    {
        public MideroWebView()
        {
            AppNativaBase.Corrente.SolicitarPermissõesCâmera();
            // The default thread culture applies to the whole app domain and is set again on each
            // construction.
            CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("pt-br");
        }
    }
}
