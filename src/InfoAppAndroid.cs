/*
 * Holds push-notification settings: ParâmetrosConexãoPush carries a small-icon resource id, a hub
 * connection string and a hub path. InfoAppAndroid pairs an icon id of its own with one of those
 * parameter sets.
 */
using System;

using Android.App;

namespace Jalmelix.Mobile
{
    [Serializable]
    public class ParâmetrosConexãoPush
    {
        public int ÍconePush { get; set; }
        public string ConnectionStringEndpoint { get; set; }
        public string HubPathName { get; set; }

        /// <summary>
        /// The parameterless constructor leaves the icon at 0 and both strings null.
        /// </summary>
        public ParâmetrosConexãoPush()
        {

        }

        public ParâmetrosConexãoPush(int iconePush, string connectionStringEndpoint, string hubPathName)
        {
            this.ÍconePush = iconePush;
            this.ConnectionStringEndpoint = connectionStringEndpoint;
            this.HubPathName = hubPathName;
        }
    }

    [Service]
    public class InfoAppAndroid
    {
        public int ÍconePush { get; set; }
        public ParâmetrosConexãoPush ConexãoPush { get; set; }
    }
}
