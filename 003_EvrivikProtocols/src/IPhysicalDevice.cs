using System;

namespace Evrivik.Protocols
{
	/// <summary>
    /// This interface defines all functions required to create a physical device which inherit to all layers included in the protocol.
	/// </summary>
	public interface IPhysicalDevice : IDisposable
	{
        /// <summary>
        /// Gets or sets a value indicating whether this device is open.
        /// </summary>
        /// <value><c>true</c> if this instance is open; otherwise, <c>false</c>.</value>
		bool IsOpen { get; }

        /// <summary>
        /// Gets the bytes to read.
        /// </summary>
        /// <value>The bytes to read.</value>
		int BytesToRead { get; }

        /// <summary>
        /// Reads a byte from the device.
        /// </summary>
        /// <returns></returns>
		int ReadByte();

        /// <summary>
        /// Reads bytes from the interface.
        /// </summary>
        /// <param name="buffer">The buffer which holds the bytes.</param>
        /// <param name="offset">The offset.</param>
        /// <param name="count">The count.</param>
        /// <returns></returns>
		int Read(byte[] buffer, int offset, int count);

        /// <summary>
        /// Writes a byte to the device.
        /// </summary>
        /// <param name="b">The b.</param>
		void WriteByte(byte b);

		/// <summary>
		/// Writes the specified bytes to the device.
		/// </summary>
		/// <param name="buffer">The buffer array.</param>
		/// <param name="offset">The offset.</param>
		/// <param name="count">The count.</param>
		void Write(byte[] buffer, int offset, int count);

        /// <summary>
        /// Opens the port.
        /// </summary>
		void Open();

        /// <summary>
        /// Closes the port.
        /// </summary>
		void Close();

        /// <summary>
        /// Occurs when data is received.
        /// </summary>
		event PhysicalDeviceDataReceivedEventHandler DataReceived;
	}
}
