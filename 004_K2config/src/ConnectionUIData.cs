using System.Collections.Generic;
using Evrivik.Config5;
using Evrivik.Protocols;

namespace K2config
{
    /// <summary>
    /// What the device menus of one connection share: the service binaries read from the device,
    /// its configuration and the window that edits it, and its SPL sources.
    /// </summary>
    public class ConnectionUIData
    {
        private readonly Connection connection;
        private readonly Dictionary<uint, byte[]> binaries = new Dictionary<uint, byte[]>();

        private readonly SPLSourceList splSources;

        public ConnectionUIData(Connection connection)
        {
            this.connection = connection;
            this.splSources = new SPLSourceList(this) { Connection = connection };
        }

        public Connection Connection
        {
            get { return this.connection; }
        }

        /// <summary>The service binaries read from the device or written to it, by IOA (configuration 2, users 12, calibration 13, EEPROM 24).</summary>
        public Dictionary<uint, byte[]> Binaries
        {
            get { return this.binaries; }
        }

        /// <summary>The device's configuration, read with the definition its binary names; null until it is read.</summary>
        public Configuration Configuration { get; set; }

        /// <summary>The window that edits the device's configuration; null while none is open.</summary>
        public ConfigurationForm ConfigurationForm { get; set; }

        /// <summary>The SPL sources read from the device.</summary>
        internal SPLSourceList SPLSources
        {
            get { return this.splSources; }
        }
    }
}
