/*
 * Test helpers around the Aparelho device. Iniciar clears the device log, points storage at a new
 * temporary folder and launches the app with the given intent extras. Houve and Esperar search
 * that log for a fragment. Parallel test runs are disabled because all tests share the device's
 * static log and storage and the app's static properties.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Android.Content;
using Jalmelix.Dispositivo;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Jalmelix.Mobile.Tests
{
    /// <summary>
    /// Starts the app on the stand-in device as stubs/AndroidHost does, and reads what the device shows.
    /// </summary>
    static class Celular
    {
        public static WebAppView Página => (WebAppView)Xamarin.Forms.Application.Current.MainPage;

        public static void Iniciar(string cnpj = null, bool beta = false, string api = null)
        {
            // Every access to Registro takes this lock, because other threads may append while a
            // test reads.
            lock (Aparelho.Registro)
                Aparelho.Registro.Clear();
            Aparelho.Armazenamento = Directory.CreateTempSubdirectory().FullName;
            var intent = new Intent();
            if (cnpj != null) intent.PutExtra("cnpj", cnpj);
            if (beta) intent.PutExtra("beta", true);
            if (api != null) intent.PutExtra("api", api);
            Aparelho.Iniciar(typeof(AppNativaBase).Assembly, intent);
        }

        public static bool Houve(string trecho)
        {
            lock (Aparelho.Registro)
                return Aparelho.Registro.Any(l => l.Contains(trecho));
        }

        public static void Esperar(string trecho, double segundos = 5)
        {
            // This polls every 50 ms. After the timeout (5 s by default) it fails with the whole
            // log, so the message shows what did appear.
            for (var fim = DateTime.Now.AddSeconds(segundos); !Houve(trecho); Thread.Sleep(50))
                if (DateTime.Now > fim)
                    lock (Aparelho.Registro)
                        Assert.Fail($"'{trecho}' não apareceu em:\n" + string.Join("\n", Aparelho.Registro));
        }
    }
}
