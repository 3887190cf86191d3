using System;
using System.IO.Ports;

namespace Evrivik.Classes
{
	/// <summary>
	/// Contains settings for a serial communications device like data bits, stop bits etc.
	/// </summary>
    [Serializable]
	public class SerialCommSettings : SSPCommSettings
	{
		protected const string ParamPortName = "PortName";
		protected const string ParamBaudRate = "BaudRate";
		protected const string ParamDataBits = "DataBits";
		protected const string ParamParity = "Parity";
		protected const string ParamStopBits = "StopBits";
		protected const string ParamHandshake = "Handshake";
		protected const string ParamReadTimeout = "ReadTimeout";
		protected const string ParamWriteTimeout = "WriteTimeout";
        protected const string ParamUseAsTerminal = "UseAsTerminal";
        protected const string RTSSettings = "RTSSettings";
        protected const string RTSChangeTime = "RTSChangeTime";
        protected const string ParamDTR = "DTR";
        protected const string ParamRTS = "RTS";


		private string portname = "COM1";
		private int baudrate = 115200;
		private int databits = 8;
		private Parity parity = Parity.None;
		private StopBits stopbits = StopBits.One;
		private Handshake handshake = Handshake.None;
		private int readtimeout = 1000;
		private int writetimeout = 1000;
        private bool useAsTerminal = false;
        private bool dtr = true;
        private bool rts = false;

		/// <summary>
		/// Default constructor prior serialization.
		/// </summary>
		public SerialCommSettings()
		{
		}
		
		/// <summary>
		/// Port name, e.g. COM1.
		/// </summary>
		public string PortName
		{
			get { return this.portname; }
			set { this.portname = value; }
		}
		
		/// <summary>
		/// Port baud rate in bps.
		/// </summary>
		public int BaudRate
		{
			get { return this.baudrate; }
			set { this.baudrate = value; }
		}
		
		/// <summary>
		/// Number of data bits (5-8).
		/// </summary>
		public int DataBits
		{
			get { return this.databits; }
			set { this.databits = value; }
		}
		
		/// <summary>
		/// Parity type.
		/// </summary>
		public Parity Parity
		{
			get { return this.parity; }
			set { this.parity = value; }
		}
		
		/// <summary>
		/// Number of stop bits used at the end of a character (1-2).
		/// </summary>
		public StopBits StopBits
		{
			get { return this.stopbits; }
			set { this.stopbits = value; }
		}
		
		/// <summary>
		/// Handshake used.
		/// </summary>
		public Handshake Handshake
		{
			get { return this.handshake; }
			set { this.handshake = value; }
		}
		
		/// <summary>
		/// Timeout for read operations in milliseconds.
		/// </summary>
		public int ReadTimeout
		{
			get { return this.readtimeout; }
			set { this.readtimeout = value; }
		}
		
		/// <summary>
		/// Timeout for write operations in milliseconds.
		/// </summary>
		public int WriteTimeout
		{
			get { return this.writetimeout; }
			set { this.writetimeout = value; }
		}
		
		/// <summary>
		/// Serial connection string as a textual description.
		/// </summary>
		public override string ConnectionString
		{
			get
			{
				// Example: 8 data bits, Parity.None and StopBits.One give "8N1". Unknown enum
				// values show as "?" instead of throwing.
				string s = this.databits.ToString();
				
				// parity
				switch (this.parity)
				{
					case Parity.Even:
						s += "E";
						break;
					case Parity.Mark:
						s += "M";
						break;
					case Parity.None:
						s += "N";
						break;
					case Parity.Odd:
						s += "O";
						break;
					case Parity.Space:
						s += "S";
						break;
					default:
						s += "?";
						break;
				}
				
				// stopbits
				switch (this.stopbits)
				{
					case StopBits.None:
						s += "0";
						break;
					case StopBits.One:
						s += "1";
						break;
					case StopBits.OnePointFive:
						s += "1.5";
						break;
					case StopBits.Two:
						s += "2";
						break;
					default:
						s += "?";
						break;
				}
				
				return s;
			}
		}

        /// <summary>
        /// If true, the device should be used as a normal terminal.
        /// </summary>
        public bool UseAsTerminal
        {
            get { return this.useAsTerminal; }
            set { this.useAsTerminal = value; }
        }

        /// <summary>
        /// DTR signal.
        /// </summary>
        public bool DTR
        {
            get { return this.dtr; }
            set { this.dtr = value; }
        }

        /// <summary>
        /// RTS signal.
        /// </summary>
        public bool RTS
        {
            get { return this.rts; }
            set { this.rts = value; }
        }

        /// <summary>
        /// True if all set properties are valid.
        /// Also updates dynamic settings, like Port Name
        /// </summary>
        public override bool IsValid
        {
            get
            {
                if (this.PortName != null && this.PortName.Length > 0)
                {
                    String[] names = System.IO.Ports.SerialPort.GetPortNames();
                    foreach (string name in names)
                    {
                        // A display name such as "USB Serial (COM3)" is reduced to "COM3" here.
                        // This getter therefore rewrites PortName as a side effect, and later
                        // reads see the bare name.
                        if (this.PortName.IndexOf("(" + name + ")") != -1) 
                        {
                            this.PortName = name;
                            return true;
                        }

                        // Checked after the bracket match for the same system name. The comparison
                        // ignores case, so "com3" matches "COM3", but PortName keeps the user's
                        // spelling.
                        if (name.Equals(this.PortName, StringComparison.CurrentCultureIgnoreCase))
                            return true;
                    }

                    // No matching port, or no ports on the machine at all, makes the settings
                    // invalid.
                    return false;
                }

                return false;
            }
        }

        /// <summary>
        /// Returns a textual description of these communication parameters.
        /// </summary>
        public override string ToString()
        {
            // Example: "COM1 (115200 bps, 8N1)".
            return this.PortName + " (" + this.BaudRate.ToString() + " bps, " + this.ConnectionString + ")";
        }

        /// <summary>
        /// Creates a new instance of a SerialPort with the current settings.
		/// </summary>
		/// <param name="open">If true, port is opened.</param>
        public SerialPort GetSerialPort(bool open)
        {
            SerialPort port = new SerialPort();

            port.PortName = this.PortName;
            port.BaudRate = this.BaudRate;
            port.DataBits = this.DataBits;
            port.Parity = this.Parity;
            port.StopBits = this.StopBits;
            port.Handshake = this.Handshake;
            port.ReadTimeout = this.ReadTimeout;
            port.WriteTimeout = this.WriteTimeout;

            // DTR and RTS are applied only after Open. A port returned unopened keeps SerialPort's
            // own line defaults, and the caller must set DTR and RTS after opening it.
            if (open)
            {
                port.Open();
                port.DtrEnable = this.DTR;
                port.RtsEnable = this.RTS;
            }

            return port;
        }

        /// <summary>
        /// Writes the settings to a <see cref="Settings"/> structure.
        /// </summary>
        protected override internal void ToSettings(Settings settings, string section, string param)
        {
            base.ToSettings(settings, section, param);

            settings.SetString(section, param + ParamPortName, this.PortName);
            settings.SetInteger(section, param + ParamBaudRate, this.BaudRate);
            settings.SetInteger(section, param + ParamDataBits, this.DataBits);
            settings.SetInteger(section, param + ParamParity, (int)this.Parity);
            settings.SetInteger(section, param + ParamStopBits, (int)this.StopBits);
            settings.SetInteger(section, param + ParamHandshake, (int)this.Handshake);
            settings.SetInteger(section, param + ParamReadTimeout, this.ReadTimeout);
            settings.SetInteger(section, param + ParamWriteTimeout, this.WriteTimeout);
            settings.SetBool(section, param + ParamDTR, this.DTR);
            settings.SetBool(section, param + ParamRTS, this.RTS);
            settings.SetBool(section, param + ParamUseAsTerminal, this.UseAsTerminal);
        }

        /// <summary>
        /// Reads the settings from a <see cref="Settings"/> structure.
        /// </summary>
        protected override internal void FromSettings(Settings settings, string section, string param)
        {
            base.FromSettings(settings, section, param);

            // Unlike the other values, the port name gets no explicit fallback here.
            this.PortName = settings.GetString(section, param + ParamPortName);
            // Baud rate, data bits and timeouts fall back to the fixed class defaults, not to the
            // current values. Subclass constructor defaults, such as the Telit 19200, are
            // therefore replaced when the key is missing.
            this.BaudRate = settings.GetInteger(section, param + ParamBaudRate, 115200);
            this.DataBits = settings.GetInteger(section, param + ParamDataBits, 8);

            try
            {
                this.Parity = (Parity)settings.GetInteger(section, param + ParamParity, 0);
            }
            catch
            {
                this.Parity = Parity.None;
            }
            
            try
            {
                this.StopBits = (StopBits)settings.GetInteger(section, param + ParamStopBits, 1);
            }
            catch
            {
                this.StopBits = StopBits.One;
            }
            
            try
            {
                this.Handshake = (Handshake)settings.GetInteger(section, param + ParamHandshake, 0);
            }
            catch
            {
                this.Handshake = Handshake.None;
            }
            
            this.ReadTimeout = settings.GetInteger(section, param + ParamReadTimeout, 1000);
            this.WriteTimeout = settings.GetInteger(section, param + ParamWriteTimeout, 1000);
            // DTR, RTS and UseAsTerminal keep their current values when the key is missing, so the
            // Telit DTR = false default survives loading.
            this.DTR = settings.GetBool(section, param + ParamDTR, this.DTR);
            this.RTS = settings.GetBool(section, param + ParamRTS, this.RTS);
            this.UseAsTerminal = settings.GetBool(section, param + ParamUseAsTerminal, this.UseAsTerminal);
        }
	}
}
