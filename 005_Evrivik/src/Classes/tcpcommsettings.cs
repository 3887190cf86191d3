using System;
using System.Text;
using System.Net.Sockets;

namespace Evrivik.Classes
{
    /// <summary>
    /// Contains settings for a communication over a TCP/IP network.
    /// </summary>
    [Serializable]
	public class TcpCommSettings : SSPCommSettings
    {
        public const AddressFamily DefaultAddressFamily = AddressFamily.InterNetwork;
        protected const string ParamAddressFamily = "AddressFamily";
        protected const string ParamAddress = "Address";
        protected const string ParamPort = "Port";

        protected const string AddressFamilyIPv4 = "IPv4";
        protected const string AddressFamilyIPv6 = "IPv6";
        
        private int port;
        private AddressFamily addressFamily = AddressFamily.InterNetwork;
        private string address = String.Empty;

        /// <summary>
        /// Constructor.
        /// </summary>
        public TcpCommSettings(): base()
        {
        }

        /// <summary>
        /// Address family.
        /// </summary>
		public AddressFamily AddressFamily
		{
			get { return this.addressFamily; }
            set 
            {
                // Only IPv4 and IPv6 are accepted. Any other family throws, so the field never
                // holds anything else through this setter.
                if (value == AddressFamily.InterNetwork || value == AddressFamily.InterNetworkV6)
                {
                    this.addressFamily = value;
                }
                else
                {
                    throw new ArgumentException("AddressFamily can be only IPv4 or IPv6");
                }
            }
        }

        /// <summary>
        /// Address of the partner device or PC. It can be dns name or IP - 4 bytes or 16 bytes
        /// depending on the <see cref="AddressFamily"/>.
        /// </summary>
        public string Address 
        {
            get { return this.address; }
            set 
            {
                if (value == null)
                {
                    // Null is refused, but an empty string is allowed and is the default.
                    throw new ArgumentNullException(ParamAddress);
                }

                this.address = value; 
            }
        }

        /// <summary>
        /// TCP Port on which to send the packet.
        /// </summary>
        public int Port
        {
            get { return this.port; }
            set { this.port = value; }
        }

        /// <summary>
        /// Returns a 'ADDRESS:PORT' textual description.
        /// </summary>
        public override string ToString()
        {
            return String.Format("{0}:{1}", Address, Port);
        }

        /// <summary>
        /// Returns the name of the address family.
        /// </summary>
        /// <returns></returns>
        private string GetAddressFamilyAsString()
        {
            switch (this.addressFamily)
            {
                case AddressFamily.InterNetwork:
                    return AddressFamilyIPv4;
                case AddressFamily.InterNetworkV6:
                    return AddressFamilyIPv6;
                default:
                    // Any family other than the two supported ones is reset to IPv4. The method
                    // then calls itself once, which returns "IPv4".
                    this.addressFamily = AddressFamily.InterNetwork;
                    return GetAddressFamilyAsString();
            }
        }

        /// <summary>
        /// Sets the address family by the specified name.
        /// </summary>
        private void SetAddressFamilyFromString(string family)
        {
            // The comparison ignores case, so "ipv6" is accepted. An unknown or null name quietly
            // selects IPv4 rather than throwing.
            if (AddressFamilyIPv4.Equals(family, StringComparison.InvariantCultureIgnoreCase))
            {
                this.AddressFamily = AddressFamily.InterNetwork;
            }
            else if (AddressFamilyIPv6.Equals(family, StringComparison.InvariantCultureIgnoreCase))
            {
                this.AddressFamily = AddressFamily.InterNetworkV6;
            }
            else
            {
                this.AddressFamily = AddressFamily.InterNetwork;
            }
        }

        /// <summary>
		/// Writes the settings to a Settings structure.
		/// </summary>
    	protected override internal void ToSettings(Settings settings, string section, string param)
    	{
    		base.ToSettings(settings, section, param);

            settings.SetString(section, param + ParamAddressFamily, this.GetAddressFamilyAsString());
            settings.SetString(section, param + ParamAddress, this.Address);
			settings.SetInteger(section, param+ParamPort, this.Port);
        }

        /// <summary>
        /// Reads the settings from a Settings structure.
        /// </summary>
        protected override internal void FromSettings(Settings settings, string section, string param)
        {
            base.FromSettings(settings, section, param);

            // The current family's name is the fallback, so a missing key keeps the family
            // unchanged.
            this.SetAddressFamilyFromString(settings.GetString(section, param + ParamAddressFamily, this.GetAddressFamilyAsString()));
            // The current address is the fallback, so a missing key keeps it.
            this.Address = settings.GetString(section, param + ParamAddress, this.Address);
            this.Port = settings.GetInteger(section, param + ParamPort, this.Port);
        }

    }
}
