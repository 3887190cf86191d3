/*
 * Supplies ready-made connection settings for four transports (serial, RFi, RFi Telit and TCP),
 * and for each transport a list of templates to choose from. Each settings object and each list is
 * built on first read of its property and cached in a static field, so later reads return the same
 * instance. A settings object is built by running the shared helpers in a fixed order: general
 * serial values, then SSP layer values, then transport values, and only then any per-template
 * override. Several model properties return one cached object, so a change made through one
 * template shows up in every template that shares it.
 */
using System.Collections.Generic;

namespace K2config {
	public static class ConnectionTemplateDefaults {
		/// <summary>
		/// Fixed ids carried into each record's Id. They skip 7 to 9, and Custom (0) comes first in
		/// every list, so an id is never a list index: in SerialDefaults, for example, Id_EldarixB
		/// (2) sits at index 1.
		/// </summary>
		const int Id_Custom = 0;
		const int Id_EldarixA = 1;
		const int Id_EldarixB = 2;
		const int Id_EldarixC = 3;
		const int Id_EldarixD = 4;
		const int Id_EldarixE = 5;
		const int Id_EldarixE_Opto = 6;
		const int Id_RFiInterface = 10;
		const int Id_EldarixF = 11;

		/// <summary>
		/// Each cache field stays null until its property is first read, then holds that one
		/// instance for the rest of the process.
		/// </summary>
		static List<ConnectionTemplateRecord> serialList;
		static Evrivik.Classes.SerialCommSettings serialEldarixB;
		static Evrivik.Classes.SerialCommSettings serialEldarixE_Opto;
		static Evrivik.Classes.SerialCommSettings serialRFiInterface;

		static List<ConnectionTemplateRecord> rfiList;
		static Evrivik.Classes.RFiCommSettings rfiEldarixB;
		static Evrivik.Classes.RFiTelitCommSettings rfiTelitEldarixC;
		static List<ConnectionTemplateRecord> rfiTelitList;

		static List<ConnectionTemplateRecord> tcpList;
		static Evrivik.Classes.TcpCommSettings tcpEldarixB;

		/// <summary>
		/// Fills in the SSP layer values shared by every transport: preamble use, packet window,
		/// error count and timeouts, and data segment size. The values depend on the runtime type
		/// of the object passed in, so the result differs by transport.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		static void SetDefaultSSPSettings(Evrivik.Classes.SSPCommSettings settings) {
			// The preamble is switched on only for TcpCommSettings. Serial, RFi and RFi Telit
			// objects get false, though length and byte are still stored.
			settings.Layer2UsePreamble = (settings is Evrivik.Classes.TcpCommSettings);
			settings.Layer2PreambleLength = 8;
			settings.Layer2PreambleByte = 0x0F;
			settings.Layer2MaxLenSize = 1;

			settings.Layer4MaxSentPackets = 1;
			settings.Layer4MaxReceivedPackets = 1;
			settings.Layer4MaxErrorCount = 5;
			settings.Layer4Timeout = 500;
			settings.Layer4RetryTimeout = 5000;
			settings.Layer4DestMaxReceivedPackets = 1;
			settings.Layer4DestTimeout = 1000;

			// RFi objects get 40 and all other types get 200. Serial_RFiInterface is a plain
			// SerialCommSettings, so it sets 40 itself afterwards.
			if (settings is Evrivik.Classes.RFiCommSettings) {
				settings.Layer7MaxDataSegmentLength = 40;
			} else {
				settings.Layer7MaxDataSegmentLength = 200;
			}
			settings.Layer7IOASize = Evrivik.Classes.Layer7IOASize.Size_2;
		}

		/// <summary>
		/// Sets 115200 baud, 8 data bits, no parity, one stop bit and no handshake. Builders call
		/// this first, so any override they apply later wins.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		static void SetDefaultSerialSettings(Evrivik.Classes.SerialCommSettings settings) {
			settings.BaudRate = 115200;
			settings.DataBits = 8;
			settings.Parity = System.IO.Ports.Parity.None;
			settings.StopBits = System.IO.Ports.StopBits.One;
			settings.Handshake = System.IO.Ports.Handshake.None;
		}

		/// <summary>
		/// Returns the same cached object as Serial_EldarixB, as do Serial_EldarixC, D and E.
		/// </summary>
		public static Evrivik.Classes.SerialCommSettings Serial_EldarixA {
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			get {
				return Serial_EldarixB;
			}
		}

		/// <summary>
		/// Creates the shared serial object on first read: serial defaults first, then SSP
		/// defaults, which give it no preamble and a segment length of 200.
		/// </summary>
		public static Evrivik.Classes.SerialCommSettings Serial_EldarixB {
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			get {
				if (serialEldarixB == null) {
					serialEldarixB = new Evrivik.Classes.SerialCommSettings();

					// General settings
					SetDefaultSerialSettings(serialEldarixB);

					// SSP Settings
					SetDefaultSSPSettings(serialEldarixB);
				}
				return serialEldarixB;
			}
		}

		public static Evrivik.Classes.SerialCommSettings Serial_EldarixC {
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			get {
				return Serial_EldarixB;
			}
		}

		public static Evrivik.Classes.SerialCommSettings Serial_EldarixD {
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			get {
				return Serial_EldarixB;
			}
		}

		public static Evrivik.Classes.SerialCommSettings Serial_EldarixE {
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			get {
				return Serial_EldarixB;
			}
		}

		public static Evrivik.Classes.SerialCommSettings Serial_EldarixE_Opto {
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			get {
				if (serialEldarixE_Opto == null) {
					serialEldarixE_Opto = new Evrivik.Classes.SerialCommSettings();

					// General settings
					SetDefaultSerialSettings(serialEldarixE_Opto);
					// This must follow SetDefaultSerialSettings, because that call would reset the
					// rate to 115200.
					serialEldarixE_Opto.BaudRate = 9600;

					// SSP Settings
					SetDefaultSSPSettings(serialEldarixE_Opto);
				}
				return serialEldarixE_Opto;
			}
		}

		public static Evrivik.Classes.SerialCommSettings Serial_RFiInterface {
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			get {
				if (serialRFiInterface == null) {
					serialRFiInterface = new Evrivik.Classes.SerialCommSettings();

					// General settings
					SetDefaultSerialSettings(serialRFiInterface);

					// SSP Settings
					SetDefaultSSPSettings(serialRFiInterface);
					// This must follow SetDefaultSSPSettings. That call sets 200 for a plain
					// SerialCommSettings and would overwrite an earlier 40.
					serialRFiInterface.Layer7MaxDataSegmentLength = 40;
				}
				return serialRFiInterface;
			}
		}

		/// <summary>
		/// Builds six records once: Custom with null settings, then B, C, E, E_Opto and
		/// RFiInterface. B, C and E hold the same settings object, and later reads return this same
		/// list.
		/// </summary>
		public static List<ConnectionTemplateRecord> SerialDefaults { 
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			get {
				if (serialList == null) {
					serialList = new List<ConnectionTemplateRecord>();
					serialList.Add(new ConnectionTemplateRecord(Id_Custom, Strings.CustomSettings, null));
					serialList.Add(new ConnectionTemplateRecord(Id_EldarixB, Strings.EldarixB, Serial_EldarixB));
					serialList.Add(new ConnectionTemplateRecord(Id_EldarixC, Strings.EldarixC, Serial_EldarixC));
					serialList.Add(new ConnectionTemplateRecord(Id_EldarixE, Strings.EldarixE, Serial_EldarixE));
					serialList.Add(new ConnectionTemplateRecord(Id_EldarixE_Opto, Strings.EldarixE_Opto, Serial_EldarixE_Opto));
					serialList.Add(new ConnectionTemplateRecord(Id_RFiInterface, Strings.RFiInterface, Serial_RFiInterface));
				}
				return serialList;
			}
		}

		/// <summary>
		/// Radio defaults: channel 6, power amplifier off, power level 8, user-defined speed and
		/// promiscuous mode off.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		static void SetDefaultRFiSettings(Evrivik.Classes.RFiCommSettings settings) {
			settings.Channel = 6;
			settings.PowerAmplifierOn = false;
			settings.PowerLevel = 8;
			settings.Speed = Evrivik.Classes.RFiSpeed.UserDefined;
			settings.PromiscuousMode = false;
		}

		/// <summary>
		/// RFi_EldarixA, C, D and E all return the object cached by RFi_EldarixB.
		/// </summary>
		public static Evrivik.Classes.RFiCommSettings RFi_EldarixA {
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			get {
				return RFi_EldarixB;
			}
		}

		/// <summary>
		/// Builds in three steps: serial, then SSP, then radio. Because the runtime type is
		/// RFiCommSettings, the SSP step sets a segment length of 40 and no preamble.
		/// </summary>
		public static Evrivik.Classes.RFiCommSettings RFi_EldarixB {
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			get {
				if (rfiEldarixB == null) {
					rfiEldarixB = new Evrivik.Classes.RFiCommSettings();

					// General settings
					SetDefaultSerialSettings(rfiEldarixB);

					// SSP Settings
					SetDefaultSSPSettings(rfiEldarixB);

					// RFi Settings
					SetDefaultRFiSettings(rfiEldarixB);
				}
				return rfiEldarixB;
			}
		}

		public static Evrivik.Classes.RFiCommSettings RFi_EldarixC {
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			get {
				return RFi_EldarixB;
			}
		}

		public static Evrivik.Classes.RFiCommSettings RFi_EldarixD {
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			get {
				return RFi_EldarixB;
			}
		}

		public static Evrivik.Classes.RFiCommSettings RFi_EldarixE {
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			get {
				return RFi_EldarixB;
			}
		}

		/// <summary>
		/// Five records: Custom with null settings, then B, C, D and E, which all point to the
		/// single RFi_EldarixB object.
		/// </summary>
		public static List<ConnectionTemplateRecord> RFiDefaults {
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			get {
				if (rfiList == null) {
					rfiList = new List<ConnectionTemplateRecord>();
					rfiList.Add(new ConnectionTemplateRecord(Id_Custom, Strings.CustomSettings, null));
					rfiList.Add(new ConnectionTemplateRecord(Id_EldarixB, Strings.EldarixB, RFi_EldarixB));
					rfiList.Add(new ConnectionTemplateRecord(Id_EldarixC, Strings.EldarixC, RFi_EldarixC));
					rfiList.Add(new ConnectionTemplateRecord(Id_EldarixD, Strings.EldarixD, RFi_EldarixD));
					rfiList.Add(new ConnectionTemplateRecord(Id_EldarixE, Strings.EldarixE, RFi_EldarixE));
				}
				return rfiList;
			}
		}

		/// <summary>
		/// Builds a fresh RFiTelitCommSettings and copies its eighteen radio and timing properties
		/// onto the target. The defaults therefore come from that type's own construction and are
		/// not written out here.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		static void SetDefaultRFiTelitSettings(Evrivik.Classes.RFiTelitCommSettings settings) {
			var defaults = new Evrivik.Classes.RFiTelitCommSettings();
			settings.Mode = defaults.Mode;
			settings.Subband = defaults.Subband;
			settings.Channel = defaults.Channel;
			settings.RFSpeed = defaults.RFSpeed;
			settings.RFPower = defaults.RFPower;
			settings.RFFlags = defaults.RFFlags;
			settings.AESKey = defaults.AESKey;
			settings.LPMode = defaults.LPMode;
			settings.WORPeriod = defaults.WORPeriod;
			settings.WORDuration = defaults.WORDuration;
			settings.WORTimeout = defaults.WORTimeout;
			settings.PLLong = defaults.PLLong;
			settings.PLShort = defaults.PLShort;
			settings.WORTxDelay = defaults.WORTxDelay;
			settings.TXNumRetries = defaults.TXNumRetries;
			settings.TXLBT = defaults.TXLBT;
			settings.TXRndTime = defaults.TXRndTime;
			settings.TXTimeout = defaults.TXTimeout;
		}

		/// <summary>
		/// Every RFi Telit model property returns the object cached by RFiTelit_EldarixC, not one
		/// built for B.
		/// </summary>
		public static Evrivik.Classes.RFiTelitCommSettings RFiTelit_EldarixA {
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			get {
				return RFiTelit_EldarixC;
			}
		}

		public static Evrivik.Classes.RFiTelitCommSettings RFiTelit_EldarixB {
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			get {
				return RFiTelit_EldarixC;
			}
		}

		/// <summary>
		/// Builds in the same order as the other radio templates, with the Telit radio properties
		/// set last.
		/// </summary>
		public static Evrivik.Classes.RFiTelitCommSettings RFiTelit_EldarixC {
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			get {
				if (rfiTelitEldarixC == null) {
					rfiTelitEldarixC = new Evrivik.Classes.RFiTelitCommSettings();

					// General settings
					SetDefaultSerialSettings(rfiTelitEldarixC);

					// SSP Settings
					SetDefaultSSPSettings(rfiTelitEldarixC);

					// RFi Telit Settings
					SetDefaultRFiTelitSettings(rfiTelitEldarixC);
				}
				return rfiTelitEldarixC;
			}
		}

		public static Evrivik.Classes.RFiTelitCommSettings RFiTelit_EldarixD {
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			get {
				return RFiTelit_EldarixC;
			}
		}

		public static Evrivik.Classes.RFiTelitCommSettings RFiTelit_EldarixE {
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			get {
				return RFiTelit_EldarixC;
			}
		}

		public static Evrivik.Classes.RFiTelitCommSettings RFiTelit_EldarixF {
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			get {
				return RFiTelit_EldarixC;
			}
		}

		/// <summary>
		/// The only list with all seven model ids, A to F. All six non-custom records share the
		/// RFiTelit_EldarixC object.
		/// </summary>
		public static List<ConnectionTemplateRecord> RFiTelitDefaults {
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			get {
				if (rfiTelitList == null) {
					rfiTelitList = new List<ConnectionTemplateRecord>();
					rfiTelitList.Add(new ConnectionTemplateRecord(Id_Custom, Strings.CustomSettings, null));
					rfiTelitList.Add(new ConnectionTemplateRecord(Id_EldarixA, Strings.EldarixA, RFiTelit_EldarixA));
					rfiTelitList.Add(new ConnectionTemplateRecord(Id_EldarixB, Strings.EldarixB, RFiTelit_EldarixB));
					rfiTelitList.Add(new ConnectionTemplateRecord(Id_EldarixC, Strings.EldarixC, RFiTelit_EldarixC));
					rfiTelitList.Add(new ConnectionTemplateRecord(Id_EldarixD, Strings.EldarixD, RFiTelit_EldarixD));
					rfiTelitList.Add(new ConnectionTemplateRecord(Id_EldarixE, Strings.EldarixE, RFiTelit_EldarixE));
					rfiTelitList.Add(new ConnectionTemplateRecord(Id_EldarixF, Strings.EldarixF, RFiTelit_EldarixF));
				}
				return rfiTelitList;
			}
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		static void SetDefaultTcpSettings(Evrivik.Classes.TcpCommSettings settings) {
			// Nothing here
		}

		/// <summary>
		/// Tcp_EldarixA, C, D and E return the object cached by Tcp_EldarixB.
		/// </summary>
		public static Evrivik.Classes.TcpCommSettings Tcp_EldarixA {
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			get {
				return Tcp_EldarixB;
			}
		}

		/// <summary>
		/// Skips SetDefaultSerialSettings. The SSP step turns the preamble on because the runtime
		/// type is TcpCommSettings, and it sets a segment length of 200.
		/// </summary>
		public static Evrivik.Classes.TcpCommSettings Tcp_EldarixB {
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			get {
				if (tcpEldarixB == null) {
					tcpEldarixB = new Evrivik.Classes.TcpCommSettings();

					// SSP Settings
					SetDefaultSSPSettings(tcpEldarixB);

					// TCP Settings
					SetDefaultTcpSettings(tcpEldarixB);
				}
				return tcpEldarixB;
			}
		}

		public static Evrivik.Classes.TcpCommSettings Tcp_EldarixC {
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			get {
				return Tcp_EldarixB;
			}
		}

		public static Evrivik.Classes.TcpCommSettings Tcp_EldarixD {
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			get {
				return Tcp_EldarixB;
			}
		}

		public static Evrivik.Classes.TcpCommSettings Tcp_EldarixE {
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			get {
				return Tcp_EldarixB;
			}
		}

		/// <summary>
		/// Four records: Custom with null settings, then B, C and E, all sharing the Tcp_EldarixB
		/// object.
		/// </summary>
		public static List<ConnectionTemplateRecord> TcpDefaults {
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			get {
				if (tcpList == null) {
					tcpList = new List<ConnectionTemplateRecord>();
					tcpList.Add(new ConnectionTemplateRecord(Id_Custom, Strings.CustomSettings, null));
					tcpList.Add(new ConnectionTemplateRecord(Id_EldarixB, Strings.EldarixB, Tcp_EldarixB));
					tcpList.Add(new ConnectionTemplateRecord(Id_EldarixC, Strings.EldarixC, Tcp_EldarixC));
					tcpList.Add(new ConnectionTemplateRecord(Id_EldarixE, Strings.EldarixE, Tcp_EldarixE));
				}
				return tcpList;
			}
		}
	}

	/// <summary>
	/// Pairs a template id and a display caption with a settings object. All three are set in the
	/// constructor and exposed read-only afterwards.
	/// </summary>
	public class ConnectionTemplateRecord {
		int id;
		string caption;
		/// <summary>
		/// Null for the Custom record. Code reading Settings must allow for that.
		/// </summary>
		Evrivik.Classes.SSPCommSettings settings;

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public ConnectionTemplateRecord(int id, string caption, Evrivik.Classes.SSPCommSettings settings) {
			this.id = id;
			this.caption = caption;
			this.settings = settings;
		}

		public int Id {
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			get { return id; }
		}

		public string Caption {
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			get { return caption; }
		}

		public Evrivik.Classes.SSPCommSettings Settings {
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			get { return settings; }
		}

		/// <summary>
		/// Returning the caption means anything that formats a record through ToString shows its
		/// caption.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public override string ToString() {
			return Caption;
		}
	}
}
