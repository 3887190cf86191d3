using System;
using System.Globalization;
using System.IO.Ports;
using System.Text;
using System.Threading;
using Evrivik.Classes;

namespace Evrivik.Protocols
{
	/// <summary>
	/// Represents the implementation of SIP device protocol.
	/// </summary>
	public class RFiTelitDevice : IPhysicalDevice, IDisposable
	{
		#region .Nested types.
		/// <summary>
		/// Constains SIP module settings.
		/// </summary>
		public class RFiTelitDeviceSettings
		{
			/// <summary>
			/// Create settings with default values.
			/// </summary>
			public RFiTelitDeviceSettings()
			{
				// Default modem settings. AESKey defaults to sixteen '0' characters.
				this.Mode = 9;
				this.Subband = 10;
				this.Channel = 1;
				this.RFSpeed = 3;
				this.RFPower = 7;
				this.RFFlags = 0xF5;
				this.AESKey = "0000000000000000";
				this.LPMode = 5;
				this.WORPeriod = 1000;
				this.WORDuration = 10;
				this.WORTimeout = 2000;
				this.PLLong = 5000;
				this.PLShort = 8;
				this.WORTxDelay = 10;
				this.TXNumRetries = 2;
				this.TXLBT = 0;
				this.TXRndTime = 0;
				this.TXTimeout = 5;
				this.PromiscuousMode = false;
			}
			/// <summary>
			/// Create settings from common settings.
			/// </summary>
			/// <param name="settings">Common settings.</param>
			public RFiTelitDeviceSettings(RFiTelitCommSettings settings)
			{
				// Copies every field one by one. A new setting has to be added to both copy
				// constructors.
				this.Mode = settings.Mode;
				this.Subband = settings.Subband;
				this.Channel = settings.Channel;
				this.RFSpeed = settings.RFSpeed;
				this.RFPower = settings.RFPower;
				this.RFFlags = settings.RFFlags;
				this.AESKey = settings.AESKey;
				this.LPMode = settings.LPMode;
				this.WORPeriod = settings.WORPeriod;
				this.WORDuration = settings.WORDuration;
				this.WORTimeout = settings.WORTimeout;
				this.PLLong = settings.PLLong;
				this.PLShort = settings.PLShort;
				this.WORTxDelay = settings.WORTxDelay;
				this.TXNumRetries = settings.TXNumRetries;
				this.TXLBT = settings.TXLBT;
				this.TXRndTime = settings.TXRndTime;
				this.TXTimeout = settings.TXTimeout;
				this.PromiscuousMode = settings.PromiscuousMode;
			}
			/// <summary>
			/// Create clone.
			/// </summary>
			/// <param name="settings">Settings to be cloned.</param>
			public RFiTelitDeviceSettings(RFiTelitDeviceSettings settings)
			{
				this.Mode = settings.Mode;
				this.Subband = settings.Subband;
				this.Channel = settings.Channel;
				this.RFSpeed = settings.RFSpeed;
				this.RFPower = settings.RFPower;
				this.RFFlags = settings.RFFlags;
				this.AESKey = settings.AESKey;
				this.LPMode = settings.LPMode;
				this.WORPeriod = settings.WORPeriod;
				this.WORDuration = settings.WORDuration;
				this.WORTimeout = settings.WORTimeout;
				this.PLLong = settings.PLLong;
				this.PLShort = settings.PLShort;
				this.WORTxDelay = settings.WORTxDelay;
				this.TXNumRetries = settings.TXNumRetries;
				this.TXLBT = settings.TXLBT;
				this.TXRndTime = settings.TXRndTime;
				this.TXTimeout = settings.TXTimeout;
				this.PromiscuousMode = settings.PromiscuousMode;
			}
			/// <summary>
			/// Mode.
			/// </summary>
			public Int32 Mode { get; set; }
			/// <summary>
			/// Subband.
			/// </summary>
			public Int32 Subband { get; set; }
			/// <summary>
			/// Stock chaneel.
			/// </summary>
			public Int32 Channel { get; set; }
			/// <summary>
			/// RF speed.
			/// </summary>
			public Int32 RFSpeed { get; set; }
			/// <summary>
			/// RF power.
			/// </summary>
			public Int32 RFPower { get; set; }
			/// <summary>
			/// RF flags.
			/// </summary>
			public Int32 RFFlags { get; set; }
			/// <summary>
			/// AES encryption key.
			/// </summary>
			public String AESKey { get; set; }
			/// <summary>
			/// Low power mode.
			/// </summary>
			public Int32 LPMode { get; set; }
			/// <summary>
			/// WOR period.
			/// </summary>
			public Int32 WORPeriod { get; set; }
			/// <summary>
			/// WOR duration.
			/// </summary>
			public Int32 WORDuration { get; set; }
			/// <summary>
			/// WOR timeout.
			/// </summary>
			public Int32 WORTimeout { get; set; }
			/// <summary>
			/// Preamble long.
			/// </summary>
			public Int32 PLLong { get; set; }
			/// <summary>
			/// Preamble short.
			/// </summary>
			public Int32 PLShort { get; set; }
			/// <summary>
			/// WOR delay.
			/// </summary>
			public Int32 WORTxDelay { get; set; }
			/// <summary>
			/// Number of retries.
			/// </summary>
			public Int32 TXNumRetries { get; set; }
			/// <summary>
			/// LBT.
			/// </summary>
			public Int32 TXLBT { get; set; }
			/// <summary>
			/// Tx rnd time.
			/// </summary>
			public Int32 TXRndTime { get; set; }
			/// <summary>
			/// Tx ACK timeout.
			/// </summary>
			public Int32 TXTimeout { get; set; }
			/// <summary>
			/// Indicates whether receive all messages regardless of receiver address.
			/// </summary>
			public Boolean PromiscuousMode { get; set; }
		}
		#endregion

		SerialPort serialPort;
		bool wasOpened;
		RFiTelitCommSettings settings;
		/// <summary>
		/// Volatile because it is read in the SerialPort event thread and written by the thread
		/// running Open.
		/// </summary>
		volatile bool isInitialization;
		readonly StringBuilder initializationProgress = new StringBuilder();

		/// <summary>
		/// Set in the receive handler once AwaitedCRCount carriage returns have arrived for the
		/// current AT request. It is replaced for each request.
		/// </summary>
		ManualResetEvent ATRequestWait;
		Int32 AwaitedCRCount;
		BinaryBuffer ATResponseData = new BinaryBuffer();

		/// <summary>
		/// Create device with specified settings.
		/// </summary>
		/// <param name="settings">Device settings.</param>
		public RFiTelitDevice(RFiTelitCommSettings settings)
		{
			if (settings == null) throw new ArgumentNullException("settings cannot be null");
			// Works on a clone, so later changes to the caller's settings have no effect on this
			// device.
			this.settings = (RFiTelitCommSettings)settings.Clone();

			this.serialPort = settings.GetSerialPort(false);
			this.serialPort.DataReceived += SerialPortDataReceived;
		}
		/// <summary>
		/// Occures when executing command, with data.
		/// </summary>
		public event DeviceOperationEventHandler OperationOccured;
		/// <summary>
		/// Gets the port for communications, include all necessary fields for establish a seral communication.
		/// </summary>
		public SerialPort SerialPort { get { return this.serialPort; } }
		/// <summary>
		/// Gets the firmware version of telit modem.
		/// </summary>
		public String VersionFirmware { get; private set; }
		/// <summary>
		/// Gets the bootlaoder version of telit modem.
		/// </summary>
		public String VersionBootloader { get; private set; }
		/// <summary>
		/// Gets the serial number of telit modem.
		/// </summary>
		public String SerialNumber { get; private set; }
		/// <summary>
		/// Gets a value indicating whether telit modem is in initialization mode.
		/// </summary>
		public Boolean IsInitialization { get { return this.isInitialization; } private set { this.isInitialization = value; } }

		/// <summary>
		/// Gets all communication data with devices in initialization phase.
		/// </summary>
		public String InitializationProgressHistory { get { return this.initializationProgress.ToString(); } }

		/// <summary>
		/// During initialization, all incoming bytes are taken as AT response and counted by
		/// carriage return (13). Otherwise the event is forwarded to DataReceived.
		/// </summary>
		void SerialPortDataReceived(object sender, SerialDataReceivedEventArgs e)
		{
			if (this.IsInitialization)
			{
				// Data arriving before the first request has created the event is left unread in
				// the port.
				if (ATRequestWait == null)
					return;
				Byte[] received = new Byte[this.BytesToRead];
				this.Read(received, 0, received.Length);
				ATResponseData.SetBlock(ATResponseData.Size, received);
				foreach (byte b in received)
				{
					if (b == 13)
					{
						Interlocked.Decrement(ref AwaitedCRCount);
					}
				}
				// More carriage returns than expected also release the waiter, because the count
				// may go below zero.
				if (AwaitedCRCount <= 0)
				{
					try { ATRequestWait.Set(); }
					catch (ObjectDisposedException) { }
				}
			}
			else
			{
				if (this.DataReceived != null)
					this.DataReceived(this, new EventArgs());
			}
		}

		/// <summary>
		/// Gets a value indicating whether device is open.
		/// </summary>
		public Boolean IsOpen { get { return this.serialPort != null && this.serialPort.IsOpen; } }

		/// <summary>
		/// Gets an amount of data available in the device's buffer.
		/// </summary>
		public Int32 BytesToRead
		{
			get
			{
				if (this.IsOpen)
					return this.serialPort.BytesToRead;
				if (wasOpened)
					throw new ConnectionLostException();
				throw new System.InvalidOperationException();
			}
		}
		/// <summary>
		/// Synchronously read one byte from the device.
		/// </summary>
		/// <returns>Byte value, EOF if EOF break.</returns>
		public Int32 ReadByte()
		{
			if (this.IsOpen)
				return this.serialPort.ReadByte();
			if (wasOpened) throw new ConnectionLostException();
			throw new InvalidOperationException();
		}
		/// <summary>
		/// Synchronously reads a number of bytes from the device buffer.
		/// </summary>
		/// <param name="buffer">An array of bytes. This method copies the data to array.</param>
		/// <param name="offset">The location in buffer to begin storing the read data.</param>
		/// <param name="count">The number of bytes to read.</param>
		/// <returns>The number of bytes read.</returns>
		public Int32 Read(Byte[] buffer, Int32 offset, Int32 count)
		{
			if (this.IsOpen)
				return this.serialPort.Read(buffer, offset, count);
			if (wasOpened) throw new ConnectionLostException();
			throw new InvalidOperationException();
		}
		/// <summary>
		/// Write one byte to the device.
		/// </summary>
		/// <param name="b">Byte value.</param>
		public void WriteByte(Byte b)
		{
			this.Write(new Byte[] { b }, 0, 1);
		}

		/// <summary>
		/// Write data to the device.
		/// </summary>
		/// <param name="buffer">Data to be written.</param>
		/// <param name="offset">Starting index.</param>
		/// <param name="count">Length of data.</param>
		public void Write(Byte[] buffer, Int32 offset, Int32 count)
		{
			if (this.IsOpen)
			{
				this.serialPort.Write(buffer, offset, count);
				// After each write outside initialization, the thread sleeps for TXTimeout
				// milliseconds, so AT commands are not delayed by it.
				if (!this.IsInitialization)
					Thread.Sleep(this.settings.TXTimeout);
			}
			else if (wasOpened) throw new ConnectionLostException();
			else throw new InvalidOperationException();
		}

		/// <summary>
		/// Open device.
		/// </summary>
		public void Open()
		{
			try
			{
				if (this.serialPort != null && !this.serialPort.IsOpen)
				{
					serialPort.Open();
					// DTR and RTS are applied after Open, and then initialization runs straight
					// away. A ConnectionException from it is rethrown unwrapped.
					serialPort.DtrEnable = settings.DTR;
					serialPort.RtsEnable = settings.RTS;

					Initialization();
					
					// Only set after initialization succeeds. A failed initialization leaves the
					// port open but wasOpened false.
					wasOpened = true;
				}
			}
			catch (ConnectionException)
			{
				throw;
			}
			catch(Exception exception)
			{
				throw new ConnectionException(exception.Message, exception);
			}
		}

		/// <summary>
		/// Close device.
		/// </summary>
		public void Close()
		{
			try
			{
				if (this.IsOpen)
				{
					this.serialPort.Close();
					wasOpened = false;
				}
			}
			catch (System.IO.IOException)
			{
				// An IOException during Close is ignored and wasOpened stays as it was.
				return;
			}
			catch (Exception exception)
			{
				throw new ConnectionException(exception.Message, exception);
			}
		}
		/// <summary>
		/// Occurs when data received in a device.
		/// </summary>
		public event PhysicalDeviceDataReceivedEventHandler DataReceived;

		/// <summary>
		/// Close device and release all resources.
		/// </summary>
		public void Dispose()
		{
			this.serialPort.Dispose();
			wasOpened = false;
		}

		/// <summary>
		/// Puts the modem in command mode, resets it, reads its versions and serial number, writes
		/// each S-register from the settings, then returns to online mode with ATO. The order is
		/// kept as sent.
		/// </summary>
		void Initialization()
		{
			this.IsInitialization = true;
			try
			{
				CultureInfo provider = CultureInfo.InvariantCulture;

				// The pause before +++ and after ATR leave the modem idle time around those commands.
				// Shortening them changes the timing the modem sees.
				Thread.Sleep(100);
				// +++ has no carriage return but still waits for one carriage return in the reply.
				SendATRequest("+++", "OK", 100);

				SendATRequest("ATR\r", "OK", 500);
				Thread.Sleep(200);

				// Waits for two carriage-return-terminated lines: the first is stored as the firmware
				// version and the second as the bootloader version.
				String[] split = SendATRequest("AT/V\r", 2, 100).TrimEnd().Split('\r');
				if (split.Length >= 1)
					this.VersionFirmware = split[0];
				if (split.Length >= 2)
					this.VersionBootloader = split[1];
				this.SerialNumber = SendATRequest("ATS192?\r", 1, 100).TrimEnd();

				// All numbers are formatted with the invariant culture, so the modem always receives
				// ASCII digits.
				SendATRequest(String.Format(provider, "ATS252={0}\r", this.settings.PhysicalAddress), "OK", 100);
				SendATRequest("ATS256=0\r", "OK", 100);

				SendATRequest(String.Format(provider, "ATS206={0}\r", this.settings.Subband), "OK", 100);
				SendATRequest(String.Format(provider, "ATS201={0}\r", this.settings.RFSpeed), "OK", 100);
				SendATRequest(String.Format(provider, "ATS200={0}\r", this.settings.Channel), "OK", 100);
				SendATRequest(String.Format(provider, "ATS202={0}\r", this.settings.RFPower), "OK", 100);
				SendATRequest(String.Format(provider, "ATS255={0}\r", this.settings.RFFlags), "OK", 100);
				SendATRequest(String.Format(provider, "ATS280={0}\r", this.settings.AESKey), "OK", 100);
				SendATRequest(String.Format(provider, "ATS220={0}\r", this.settings.Mode), "OK", 100);
				SendATRequest(String.Format(provider, "ATS240={0}\r", this.settings.LPMode), "OK", 100);
				SendATRequest(String.Format(provider, "ATS243={0}\r", this.settings.WORPeriod), "OK", 100);
				SendATRequest(String.Format(provider, "ATS245={0}\r", this.settings.WORDuration), "OK", 100);
				SendATRequest(String.Format(provider, "ATS247={0}\r", this.settings.WORTimeout), "OK", 100);
				SendATRequest(String.Format(provider, "ATS204={0}\r", this.settings.PLLong), "OK", 100);
				SendATRequest(String.Format(provider, "ATS207={0}\r", this.settings.PLShort), "OK", 100);
				SendATRequest(String.Format(provider, "ATS223={0}\r", this.settings.TXNumRetries), "OK", 100);
				SendATRequest(String.Format(provider, "ATS226={0}\r", this.settings.TXLBT), "OK", 100);
				SendATRequest(String.Format(provider, "ATS227={0}\r", this.settings.TXRndTime), "OK", 100);
				SendATRequest(String.Format(provider, "ATS214={0}\r", this.settings.TXTimeout), "OK", 100);
				SendATRequest("ATO\r", "OK", 100);
			}
			finally
			{
				this.IsInitialization = false;
			}
		}

		/// <summary>
		/// Sends a command and returns the raw reply once awaitedCRcount carriage returns are seen.
		/// The reply content is not checked. It throws ConnectionException on timeout.
		/// </summary>
		String SendATRequest(String atcommand, Int32 awaitedCRcount, int timeout = 100)
		{
			Byte[] atcommandBinary = System.Text.Encoding.Default.GetBytes(atcommand);

			// Drops stale input, so the reply buffer holds only data received after this command.
			this.serialPort.DiscardInBuffer();

			// The event is published before Write, so the receive handler can signal it as soon as
			// the reply arrives.
			ManualResetEvent wait = this.ATRequestWait = new ManualResetEvent(false);
			try
			{
				ATResponseData.Clear();
				AwaitedCRCount = awaitedCRcount;
				initializationProgress.AppendLine(atcommand.TrimEnd());
				OnOperationOccured(new DeviceOperationEventArgs(DeviceOperationDirection.Write, atcommand.TrimEnd()));
				this.Write(atcommandBinary, 0, atcommandBinary.Length);
				if (ATRequestWait.WaitOne(timeout))
				{
					var received = ATResponseData.ToArray();
					String result = null;
					if (received != null)
					{
						result = System.Text.Encoding.Default.GetString(received);
						initializationProgress.AppendLine(result.TrimEnd());
						OnOperationOccured(new DeviceOperationEventArgs(DeviceOperationDirection.Read, result.TrimEnd()));
						return result;
					}
					else
						throw new ConnectionException("Telit initialization error (no response): " + atcommand);
				}
				else
					throw new ConnectionException("Telit initialization error (timeout): " + atcommand);
			}
			finally
			{
				if (wait != null)
					wait.Dispose();
			}
		}

		/// <summary>
		/// Waits for one carriage return. If awaitedResponse is given, the trimmed reply must match
		/// it exactly or ConnectionException is thrown. With null, any reply is accepted.
		/// </summary>
		String SendATRequest(String atcommand, String awaitedResponse = null, int timeout = 100)
		{
			Byte[] atcommandBinary = System.Text.Encoding.Default.GetBytes(atcommand);

			this.serialPort.DiscardInBuffer();

			ManualResetEvent wait = this.ATRequestWait = new ManualResetEvent(false);
			try
			{
				ATResponseData.Clear();
				AwaitedCRCount = 1;
				initializationProgress.AppendLine(atcommand.TrimEnd());
				OnOperationOccured(new DeviceOperationEventArgs(DeviceOperationDirection.Write, atcommand.TrimEnd()));
				this.Write(atcommandBinary, 0, atcommandBinary.Length);
				if (ATRequestWait.WaitOne(timeout))
				{
					var received = ATResponseData.ToArray();
					String result = null;
					if (received != null)
					{
						result = System.Text.Encoding.Default.GetString(received);
						initializationProgress.AppendLine(result.TrimEnd());
						OnOperationOccured(new DeviceOperationEventArgs(DeviceOperationDirection.Read, result.TrimEnd()));
						if (awaitedResponse != null && awaitedResponse != result.Trim())
							throw new ConnectionException("Telit initialization error (invalid response): " + atcommand + " " + result);
						return result;
					}
					else
						throw new ConnectionException("Telit initialization error (no response): " + atcommand);
				}
				else
					throw new ConnectionException("Telit initialization error (timeout): " + atcommand);
			}
			finally
			{
				if (wait != null)
					wait.Dispose();
			}
		}

		void OnOperationOccured(DeviceOperationEventArgs e)
		{
			if (this.OperationOccured != null)
				this.OperationOccured(this, e);
		}
	}
}
