// Stand-in for Azure Notification Hubs (WindowsAzure.Messaging): a small hub that keeps the registrations of each
// hub path on this device, with their token and tags; it accepts any connection string.
using System;
using System.Collections.Generic;
using Jalmelix.Dispositivo;

namespace WindowsAzure.Messaging
{
    public class Registration
    {
        public string RegistrationId { get; set; }
        public string PNSHandle { get; set; }
        public string[] Tags { get; set; }
    }

    public class NotificationHub
    {
        private static readonly Dictionary<string, List<Registration>> registros = new Dictionary<string, List<Registration>>();
        private readonly string caminho;

        public NotificationHub(string notificationHubPath, string connectionString, Android.Content.Context context)
        {
            caminho = notificationHubPath;
        }

        /// <summary>
        /// A token registers once: registering it again replaces its tags.
        /// </summary>
        public Registration Register(string pnsHandle, params string[] tags)
        {
            var registro = new Registration { RegistrationId = Guid.NewGuid().ToString("N"), PNSHandle = pnsHandle, Tags = tags };
            lock (registros)
            {
                if (!registros.ContainsKey(caminho))
                    registros[caminho] = new List<Registration>();
                registros[caminho].RemoveAll(r => r.PNSHandle == pnsHandle);
                registros[caminho].Add(registro);
            }
            Aparelho.Imprimir($"hub {caminho}: registro {registro.RegistrationId} token {pnsHandle} tags {string.Join(",", tags)}");
            return registro;
        }
    }
}
