/*
 * Wraps a serial device behind an FTDI chip. The constructor finds the chip whose COM port name
 * matches the settings and turns the serial settings into FTDI codes. Open opens the chip by
 * location and starts a background reader thread, and Close stops that thread. The reader polls
 * the chip every millisecond, copies bytes into a 256 KiB ring buffer and raises DataReceived;
 * ReadByte and Read only drain that ring. syncFtdi guards the FTDI handle and syncObject guards
 * the ring state. When the reader ends it closes the handle, so later calls see IsOpen false and
 * throw ConnectionLostException.
 */
using System;
using System.IO.Ports;
using System.Threading;
using Evrivik.Classes;
using FTD2XX_NET;

namespace Evrivik.Protocols
{
	/// <summary>
	/// Represents the physical device connected via UART and witch include FTDI chip.
	/// </summary>
	public class FTD2XXDevice : IPhysicalDevice, IDisposable
	{
		/// <summary>
		/// Represents the minimum acceptable version of supported FTD2XX.dll library.
		/// </summary>
		public const UInt32 MinimumFTD2XXLibraryVersion = 0x030119;
		/// <summary>
		/// Name of FTD2XX library.
		/// </summary>
		public static readonly String FTD2XXLibraryFileName = @"FTD2XX.dll";
		/// <summary>
		/// Gets a value indicating whether a FTD2XX.dll library is present.
		/// </summary>
		public static bool IsFTD2XXLibraryPresent = GetFTD2XXLibraryPresent();

		/// <summary>
		/// Ring capacity (262144 bytes). The reader's write index wraps at this value and so does
		/// the read index.
		/// </summary>
		private const Int32 MaxBufferSize = 0x40000;

		UInt32 baudrate = 115200;
		Byte databits = 8;
		Byte parity;
		Byte stopbits;
		UInt16 flowcontrol;

		/// <summary>
		/// Null while closed. Open sets it and the reader thread clears it on exit, so IsOpen is
		/// just a null test under syncFtdi.
		/// </summary>
		FTDI ftdi;
		/// <summary>
		/// Found once by the constructor's port-name search and reused by every Open to reopen the
		/// same chip.
		/// </summary>
		UInt32 ftdiLocationId;
		private readonly Object syncFtdi = new Object();
		/// <summary>
		/// Guards buffer, bufferStart, bufferEnd and bytesToRead, which the reader thread writes
		/// and the Read methods consume.
		/// </summary>
		private readonly Object syncObject = new Object();

		Thread thread;
		/// <summary>
		/// Set by Close to ask the reader to finish, and by the reader itself after a failed FTDI
		/// call or an exception.
		/// </summary>
		Boolean stopThread;
		/// <summary>
		/// Lets the accessors tell apart a device that was never opened (InvalidOperationException)
		/// from one whose reader has since closed the handle (ConnectionLostException).
		/// </summary>
		Boolean wasOpened;
		Byte[] buffer = new Byte[MaxBufferSize];
		/// <summary>
		/// Read index. bufferEnd is the write index and bytesToRead the unread count.
		/// </summary>
		Int32 bufferStart;
		Int32 bufferEnd;
		Int32 bytesToRead;

		static Boolean GetFTD2XXLibraryPresent()
		{
			Boolean present;
			try
			{
				// Loads the native library only to test that it exists, then frees it at once. Any
				// exception counts as absent. This runs once, from the static field initializer.
				IntPtr handle = WinApi.LoadLibrary(FTD2XXLibraryFileName);
				present = handle != IntPtr.Zero;
				if (present)
					WinApi.FreeLibrary(handle);
			}
			catch
			{
				present = false;
			}
			return present;
		}

		/// <summary>
		/// Create device with specified settings.
		/// </summary>
		/// <param name="settings">Device settings.</param>
		public FTD2XXDevice(SerialCommSettings settings)
		{
			if (settings == null) throw new ArgumentNullException("settings cannot be null");

			if (!FTD2XXDevice.IsFTD2XXLibraryPresent)
				throw new InvalidOperationException(String.Format("{0} library missing", FTD2XXDevice.FTD2XXLibraryFileName));

			Boolean found = false;

			// A temporary FTDI instance used only to check the version and enumerate chips; it is
			// closed after each probe and never kept.
			FTDI library = new FTDI();
			UInt32 version = 0;
			FTDI.FT_STATUS status = library.GetLibraryVersion(ref version);
			if (status != FTDI.FT_STATUS.FT_OK)
				throw new Exception(String.Format("FTDI.GetLibraryVersion error {0}", status));
			if (version < FTD2XXDevice.MinimumFTD2XXLibraryVersion)
				throw new InvalidOperationException(String.Format("Unsupported FTD2XX library version 0x{0:X6}", version));

			UInt32 ndevices = 0;
			status = library.GetNumberOfDevices(ref ndevices);
			if (status != FTDI.FT_STATUS.FT_OK)
				throw new Exception(String.Format("FTDI.GetNumberOfDevices error {0}", status));

			FTDI.FT_DEVICE_INFO_NODE[] devices = new FTDI.FT_DEVICE_INFO_NODE[ndevices];
			status = library.GetDeviceList(devices);
			if (status != FTDI.FT_STATUS.FT_OK)
				throw new Exception(String.Format("FTDI.GetDeviceList error {0}", status));

			// Opens each listed chip in turn, reads its COM port name and closes it again. The
			// loop stops at the first name that matches ignoring case, so a chip that fails to
			// open is simply skipped.
			for (Int32 index = 0; (found == false) && (index < devices.Length); index++)
			{
				status = library.OpenByLocation(devices[index].LocId);
				if (status == FTDI.FT_STATUS.FT_OK)
				{
					String comport;
					status = library.GetCOMPort(out comport);
					if ((status == FTDI.FT_STATUS.FT_OK) && comport.Equals(settings.PortName, StringComparison.InvariantCultureIgnoreCase))
					{
						this.ftdiLocationId = devices[index].LocId;
						found = true;
					}
					library.Close();
				}
			}

			if (!found)
				throw new Exception(String.Format("FTDI - Invalid COM port {0}", settings.PortName));

			this.baudrate = (UInt32)settings.BaudRate;

			if (settings.DataBits == 7)
				this.databits = 7;
			else if (settings.DataBits == 8)
				this.databits = 8;
			else
				throw new ArgumentException(String.Format("Unsupported DataBits value: {0}", settings.DataBits));

			// Maps the .NET Parity values onto the byte codes passed to SetDataCharacteristics in
			// Open: None 0, Odd 1, Even 2, Mark 3, Space 4.
			if (settings.Parity == Parity.None)
				this.parity = 0;
			else if (settings.Parity == Parity.Even)
				this.parity = 2;
			else if (settings.Parity == Parity.Mark)
				this.parity = 3;
			else if (settings.Parity == Parity.Odd)
				this.parity = 1;
			else if (settings.Parity == Parity.Space)
				this.parity = 4;
			else
				throw new ArgumentException(String.Format("Unsupported Parity value: {0}", settings.Parity));

			// Only one or two stop bits are accepted; they become codes 0 and 2.
			if (settings.StopBits == StopBits.One)
				this.stopbits = 0;
			else if (settings.StopBits == StopBits.Two)
				this.stopbits = 2;
			else
				throw new ArgumentException(String.Format("Unsupported StopBits value: {0}", settings.StopBits));

			if (settings.Handshake == Handshake.None)
				this.flowcontrol = FTDI.FT_FLOW_CONTROL.FT_FLOW_NONE;
			else if (settings.Handshake == Handshake.RequestToSend)
				this.flowcontrol = FTDI.FT_FLOW_CONTROL.FT_FLOW_RTS_CTS;
			else if (settings.Handshake == Handshake.XOnXOff)
				this.flowcontrol = FTDI.FT_FLOW_CONTROL.FT_FLOW_XON_XOFF;
			else
				throw new ArgumentException(String.Format("Unsupported Handshake value: {0}", settings.Handshake));
		}

		/// <summary>
		/// Runs on the background thread started by Open and resets the ring first. Each pass asks
		/// the chip how many bytes wait, reads at most 8192 of them and appends them to the ring.
		/// Any non-OK status ends the loop.
		/// </summary>
		void Reader()
		{
			Byte[] rxBuffer = new Byte[8192];

			this.bufferStart = 0;
			this.bufferEnd = 0;
			this.bytesToRead = 0;

			try
			{
				while (!stopThread)
				{
					UInt32 availableBytes = 0;
					FTDI.FT_STATUS status;
					lock (this.syncFtdi)
						status = ftdi.GetRxBytesAvailable(ref availableBytes);

					if ((status == FTDI.FT_STATUS.FT_OK) && (availableBytes > 0))
					{
						UInt32 bytesRead = 0;
						lock (this.syncFtdi)
							status = ftdi.Read(rxBuffer, Math.Min(availableBytes, (UInt32)8192), ref bytesRead);
						if ((status == FTDI.FT_STATUS.FT_OK) && (bytesRead > 0))
						{
							Int32 read1 = (Int32)bytesRead;
							lock (this.syncObject)
							{
								// The chunk fits before the end of the array. Worked example:
								// start 10, end 110 gives 100 unread; with start 0x3FF00 and end
								// 0x80 the count wraps to 0x100 + 0x80 = 0x180.
								if (MaxBufferSize - this.bufferEnd >= read1)
								{
									Array.Copy(rxBuffer, 0, this.buffer, this.bufferEnd, read1);
									this.bufferEnd += read1;
									this.bytesToRead = (this.bufferEnd >= this.bufferStart) ? this.bufferEnd - this.bufferStart : MaxBufferSize - this.bufferStart + this.bufferEnd;
								}
								else
								{
									// Splits the chunk: the first part fills the array to its end
									// and the remainder goes to index 0. If the new end passes the
									// read index, the start is moved up to it, dropping the oldest
									// unread bytes, and the count becomes the full capacity.
									Int32 spaceEOB = MaxBufferSize - this.bufferEnd;

									Array.Copy(rxBuffer, 0, this.buffer, this.bufferEnd, spaceEOB);
									read1 -= spaceEOB;
									Array.Copy(rxBuffer, spaceEOB, this.buffer, 0, read1);
									this.bufferEnd = read1;

									if (this.bufferEnd > this.bufferStart)
										this.bufferStart = this.bufferEnd;

									this.bytesToRead = MaxBufferSize - this.bufferStart + this.bufferEnd;
								}
							}

							// Here read1 is the number of bytes copied, or in the split case the
							// part copied at index 0. The event is raised outside syncObject so
							// handlers can call Read.
							if ((read1 > 0) && (this.DataReceived != null))
								this.DataReceived(this, new EventArgs());
						}
						else if (status != FTDI.FT_STATUS.FT_OK)
							this.stopThread = true;
					}
					else if (status != FTDI.FT_STATUS.FT_OK)
						this.stopThread = true;

					Thread.Sleep(1);
				}
			}
			catch
			{
			}

			// Shutdown path for both a Close request and a failure. Closing and nulling ftdi under
			// both locks makes IsOpen false and lets Open create a new handle later.
			this.stopThread = true;
			lock (this.syncObject)
			{
				lock (this.syncFtdi)
				{
					try
					{
						this.ftdi.Close();
					}
					catch
					{
					}
					this.ftdi = null;
				}
			}
		}

		/// <summary>
		/// Gets a value indicating whether device is open.
		/// </summary>
		public Boolean IsOpen { get { lock (this.syncFtdi) return this.ftdi != null; } }

		/// <summary>
		/// Gets an amount of data available in the device's buffer.
		/// </summary>
		public Int32 BytesToRead
		{
			get
			{
				Int32 bytes;
				// The count is taken under syncObject so it matches what the reader last stored.
				if (this.IsOpen)
				{
					lock (this.syncObject)
						bytes = this.bytesToRead;
				}
				else if (wasOpened)
					throw new ConnectionLostException();
				else
					throw new InvalidOperationException();
				return bytes;
			}
		}

		/// <summary>
		/// Synchronously read one byte from the device.
		/// </summary>
		/// <returns>Byte value, EOF if EOF break.</returns>
		public Int32 ReadByte()
		{
			if (this.IsOpen)
			{
				lock (syncObject)
				{
					// Returns -1 when the ring is empty and does not wait for data.
					if (this.bytesToRead > 0)
					{
						Byte ret = this.buffer[this.bufferStart];
						this.bufferStart++;
						if (this.bufferStart >= MaxBufferSize)
							this.bufferStart = 0;
						this.bytesToRead--;
						return ret;
					}
					else
						return -1;
				}
			}
			else if (wasOpened) throw new ConnectionLostException();
			else throw new InvalidOperationException();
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
			{
				if (buffer == null) throw new ArgumentNullException("buffer cannot be null");
				// Rejects an offset equal to the array length even when count is 0.
				if ((offset < 0) || (offset >= buffer.Length) || (count < 0) || (count > (buffer.Length - offset)))
					throw new ArgumentException();

				lock (syncObject)
				{
					// Copies at most what is buffered, so the result can be smaller than count,
					// including 0.
					Int32 read = Math.Min(this.bytesToRead, count);
					if (MaxBufferSize - this.bufferStart >= read)
					{
						Array.Copy(this.buffer, this.bufferStart, buffer, offset, read);
						this.bufferStart += read;
						if (this.bufferStart >= MaxBufferSize)
							this.bufferStart = 0;
					}
					else
					{
						// Wrapped copy. Example: start 0x3FFF0 and read 40 copies 16 bytes from
						// the tail, then 24 from index 0, leaving the start at 24.
						Int32 spaceEOB = MaxBufferSize - this.bufferStart;
						Array.Copy(this.buffer, this.bufferStart, buffer, offset, spaceEOB);
						Array.Copy(this.buffer, 0, buffer, offset + spaceEOB, read - spaceEOB);
						this.bufferStart = read - spaceEOB;
					}
					this.bytesToRead -= read;
					return read;
				}
			}
			else if (wasOpened) throw new ConnectionLostException();
			else throw new InvalidOperationException();
		}

		/// <summary>
		/// Write one byte to the device.
		/// </summary>
		/// <param name="b">Byte value.</param>
		public void WriteByte(Byte b) { this.Write(new Byte[] { b }, 0, 1); }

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
				try
				{
					UInt32 written = 0;
					Int32 i = offset;
					// Each pass copies the unsent remainder into a fresh array and advances by the
					// bytes the driver reports written, until count reaches 0.
					while (count > 0)
					{
						FTDI.FT_STATUS status;
						Byte[] chunk = new Byte[count];
						Array.Copy(buffer, i, chunk, 0, count);
						lock (this.syncFtdi)
							status = this.ftdi.Write(chunk, count, ref written);

						if (status != FTDI.FT_STATUS.FT_OK)
							throw new Exception(String.Format("FTDI.Write error {0}", status));

						count -= (Int32)written;
						i += (Int32)written;
					}
				}
				catch
				{
					// Any failure, including a non-OK status, is reported as a lost connection.
					throw new ConnectionLostException();
				}
			}
			else if (wasOpened) throw new ConnectionLostException();
			else throw new InvalidOperationException();
		}

		/// <summary>
		/// Open device.
		/// </summary>
		public void Open()
		{
			Boolean created = false;
			try
			{
				if (!FTD2XXDevice.IsFTD2XXLibraryPresent)
					throw new Exception(String.Format("Missing library {0} !", FTD2XXDevice.FTD2XXLibraryFileName));

				// A second Open while the handle exists does nothing.
				if (this.ftdi == null)
				{
					this.ftdi = new FTDI();
					// Stays true until the reader thread has started, so the catch block closes
					// only a handle this call created.
					created = true;
					FTDI.FT_STATUS status = this.ftdi.OpenByLocation(this.ftdiLocationId);
					if (status != FTDI.FT_STATUS.FT_OK)
						throw new Exception(String.Format("FTDI.OpenByLocation({0}) error {1}", this.ftdiLocationId, status));

					status = this.ftdi.SetBaudRate(this.baudrate);
					if (status != FTDI.FT_STATUS.FT_OK)
						throw new Exception(String.Format("FTDI.SetBaudRate error {0}", status));

					status = this.ftdi.SetDataCharacteristics(this.databits, this.stopbits, this.parity);
					if (status != FTDI.FT_STATUS.FT_OK)
						throw new Exception(String.Format("FTDI.SetDataCharacteristics error {0}", status));

					status = this.ftdi.SetFlowControl(this.flowcontrol, (Byte)0x11, (Byte)0x13);
					if (status != FTDI.FT_STATUS.FT_OK)
						throw new Exception(String.Format("FTDI.SetFlowControl error {0}", status));

					status = this.ftdi.SetDTR(true);
					if (status != FTDI.FT_STATUS.FT_OK)
						throw new Exception(String.Format("FTDI.SetDTR error {0}", status));

					// Set before the reader starts, so a reader failure is reported as a lost
					// connection rather than as never opened.
					this.wasOpened = true;

					this.stopThread = false;
					this.thread = new Thread(this.Reader);
					this.thread.IsBackground = true;
					this.thread.Start();
					created = false;
				}
			}
			catch (Exception exception)
			{
				if (created)
				{
					lock (this.syncFtdi)
					{
						try
						{
							this.ftdi.Close();
						}
						catch
						{
						}
						this.ftdi = null;
					}
				}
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
				// The join happens only while the reader is still running; the reader then closes
				// the handle itself. If it had already stopped after a failure, the handle is
				// already gone and only the fields are reset.
				if ((this.thread != null) && (!this.stopThread))
				{
					this.stopThread = true;
					this.thread.Join();
				}
				this.thread = null;
				// After Close, the accessors throw InvalidOperationException again instead of
				// ConnectionLostException.
				this.wasOpened = false;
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
			try
			{
				// Exceptions from Close are discarded so Dispose does not throw.
				this.Close();
			}
			catch
			{
			}
		}
	}
}
