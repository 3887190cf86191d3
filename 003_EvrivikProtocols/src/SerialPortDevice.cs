using System;
using System.IO.Ports;
using Evrivik.Classes;

namespace Evrivik.Protocols
{
	/// <summary>
	/// Represents the implementation of UART protocol.
	/// </summary>
	public class SerialPortDevice : IPhysicalDevice, IDisposable
	{
		SerialPort serialPort;
		bool wasOpened;
		SerialCommSettings settings;

		/// <summary>
		/// Create device with specified settings.
		/// </summary>
		/// <param name="settings">Device settings.</param>
		public SerialPortDevice(SerialCommSettings settings)
		{
			if (settings == null)
				throw new ArgumentNullException("settings cannot be null");
			
			// Keeps a clone of the settings, so DTR and RTS used by Open do not follow later
			// changes by the caller.
			this.settings = (SerialCommSettings)settings.Clone();
			
			// The port comes from the settings and is created unopened. The handler is attached
			// once here and so survives Close and Open.
			this.serialPort = settings.GetSerialPort(false);
			this.serialPort.DataReceived += SerialPortDataReceived;
		}

		/// <summary>
		/// Gets the port for communications, include all necessary fields for establish a seral communication.
		/// </summary>
		public SerialPort SerialPort
		{
			get { return this.serialPort; }
		}
		/// <summary>
		/// Raised on the SerialPort worker thread, not the caller's thread.
		/// </summary>
		void SerialPortDataReceived(object sender, SerialDataReceivedEventArgs e)
		{
			if (this.DataReceived != null)
				this.DataReceived(this, new EventArgs());
		}
		/// <summary>
		/// Gets a value indicating whether device is open.
		/// </summary>
		public Boolean IsOpen { get { return this.serialPort != null && this.serialPort.IsOpen; } }

		/// <summary>
		/// Gets or sets a value indicating whether device is send DTR.
		/// </summary>
		public Boolean DTR { get { return this.serialPort.DtrEnable; } set { this.serialPort.DtrEnable = value; } }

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
				this.serialPort.Write(buffer, offset, count);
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
					serialPort.DtrEnable = settings.DTR;
					serialPort.RtsEnable = settings.RTS;
					// Set only after the port opened and the lines were set.
					wasOpened = true;
				}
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
				// An IOException while closing is ignored and leaves wasOpened unchanged.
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
			// Dispose closes the port through SerialPort.Dispose. Afterwards, calls throw
			// InvalidOperationException.
			this.serialPort.Dispose();
			wasOpened = false;
		}
	}
}
