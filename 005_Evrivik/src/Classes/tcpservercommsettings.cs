using System;
using System.Net;

namespace Evrivik.Classes
{
    /// <summary>
    /// Contains settings for a hosted communication over a TCP/IP network.
    /// </summary>
    [Serializable]
    public class TcpServerCommSettings : TcpCommSettings
    {
        protected const string ParamSubGuid = "SubGuid";
        protected const string ParamMaxClients = "MaxClients";

        /// <summary>
        /// Each new instance gets a fresh Guid. Loading keeps it when the store has no SubGuid, and
        /// the next save writes it, so it stays the same from then on.
        /// </summary>
        private Guid subguid = Guid.NewGuid();
        private int maxClients = 1;

        /// <summary>
        /// Constructor.
        /// </summary>
        public TcpServerCommSettings()
            : base()
        {
        }

        /// <summary>
        /// Unique Guid to identify this device as a parent for children devices.
        /// </summary>
        public Guid SubGuid
        {
            get { return this.subguid; }
            set { this.subguid = value; }
        }

        /// <summary>
        /// Maximum connected clients. If this number is exceeded, the server
        /// disconnects from the last added client. A least 1 client is always allowed.
        /// </summary>
        public int MaxClients
        {
            get { return this.maxClients; }
            // Values below 1 are raised to 1: for example 0 or -5 becomes 1. This also applies to
            // values read in FromSettings.
            set { this.maxClients = Math.Max(value, 1); }
        }

        /// <summary>
        /// Returns a 'ADDRESS:PORT' textual description.
        /// </summary>
        public override string ToString()
        {
            return String.Format("{0}:{1}", IPAddress.Any, Port);
        }

        /// <summary>
        /// Writes the settings to a Settings structure.
        /// </summary>
        protected override internal void ToSettings(Settings settings, string section, string param)
        {
            base.ToSettings(settings, section, param);
            
            settings.SetGuid(section, param + ParamSubGuid, this.SubGuid);
            settings.SetInteger(section, param + ParamMaxClients, this.MaxClients);
        }

        /// <summary>
        /// Reads the settings from a Settings structure.
        /// </summary>
        protected override internal void FromSettings(Settings settings, string section, string param)
        {
            base.FromSettings(settings, section, param);

            this.SubGuid = settings.GetGuid(section, param + ParamSubGuid, this.SubGuid);
            this.MaxClients = settings.GetInteger(section, param + ParamMaxClients, this.MaxClients);
        }
    }
}
