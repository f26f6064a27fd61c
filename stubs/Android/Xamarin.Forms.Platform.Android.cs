// Stand-in for Xamarin.Forms.Platform.Android: Forms.Init and FormsAppCompatActivity. Instead of renderers, it joins
// the pages to the device of Dispositivo.cs: main thread, web views, dialogs and the page's padding.
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.IO;
using Jalmelix.Dispositivo;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static void Init(Android.Content.Context activity, Android.OS.Bundle bundle)
        {
            Device.PlatformServices = new ServiçosPlataforma();
            DependencyService.Register<ISystemResourcesProvider, RecursosSistema>();
        }

        private class RecursosSistema : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }

        /// <summary>
        /// Animation ticks every 16 ms on the main thread.
        /// </summary>
        private class Relógio : Ticker
        {
            private Timer timer;
            protected override void EnableTimer() => timer = new Timer(_ => Aparelho.Postar(() => SendSignals()), null, 0, 16);
            protected override void DisableTimer() => timer?.Dispose();
        }

        private class ServiçosPlataforma : IPlatformServices
        {
            public bool IsInvokeRequired => !Aparelho.NaThreadPrincipal;
            /// <summary>
            /// The theme is always Light here, whatever the system setting.
            /// </summary>
            public OSAppTheme RequestedTheme => OSAppTheme.Light;
            public string RuntimePlatform => Device.Android;
            public void BeginInvokeOnMainThread(Action action) => Aparelho.Postar(action);
            public Ticker CreateTicker() => new Relógio();
            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
            public string GetHash(string input) => throw new NotSupportedException();
            public string GetMD5Hash(string input) => throw new NotSupportedException();
            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => 14;
            public Color GetNamedColor(string name) => Color.Default;
            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException();
            public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
            /// <summary>
            /// Device.OpenUri only logs the URI here. On Android, Xamarin.Forms starts an activity
            /// to view it.
            /// </summary>
            public void OpenUriAction(Uri uri) => Aparelho.Imprimir("abre fora " + uri);
            /// <summary>
            /// Device.StartTimer throws in this stub. On Android, Xamarin.Forms calls the callback
            /// at each interval until it returns false.
            /// </summary>
            public void StartTimer(TimeSpan interval, Func<bool> callback) => throw new NotSupportedException();
            public void QuitApplication() => throw new NotSupportedException();
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest();
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        protected void LoadApplication(Application application)
        {
            var página = application.MainPage;
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (p, a) =>
                Aparelho.MostrarDiálogo(a.Title, a.Buttons.Append(a.Cancel).Where(b => b != null).ToArray(), a.SetResult), página);
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (p, a) =>
                Aparelho.MostrarDiálogo(a.Title + ": " + a.Message, new[] { a.Accept, a.Cancel }.Where(b => b != null).ToArray(), b => a.SetResult(b == a.Accept)), página);
            página.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(Page.Padding))
                    Aparelho.Imprimir("padding inferior " + página.Padding.Bottom.ToString(System.Globalization.CultureInfo.InvariantCulture));
            };
            foreach (var webView in página.Descendants().OfType<WebView>())
                new NavegadorWeb(webView);
            página.IsPlatformEnabled = true;
            página.SendAppearing();
        }
    }
}
