using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Collections;

namespace Evrivik.Protocols
{
	/// <summary>
	/// This class implements the XModem Protocol. The XModem can be used to send files in the different file formats.
	/// </summary>
    /// <example>
    /// The following example shows how to send a file and handle all events related to the XModem Layer.
    /// <code source="Examples/Evrivik.Protocols.XModem.cs" language="CS" title="XModem Protocol" />
    /// </example>
	public partial class XModem : ILayer
	{
		#region Private variables
		/// <summary>
		/// NAK control character.
		/// </summary>
		protected const byte NAK = 0x15;

		/// <summary>
		/// ACK control character.
		/// </summary>
		protected const byte ACK = 0x06;

		/// <summary>
		/// SOH control character.
		/// </summary>
		protected const byte SOH = 0x01;

		/// <summary>
		/// STX control character.
		/// </summary>
		protected const byte STX = 0x02;

		/// <summary>
		/// EOT control character.
		/// </summary>
		protected const byte EOT = 0x04;

		/// <summary>
		/// SUB control character.
		/// </summary>
		protected const byte SUB = 0x1A;

        /// <summary>
        /// CAN control character.
        /// </summary>
        protected const byte CAN = 0x18;
        
		/// <summary>
		/// C control character.
		/// </summary>
		protected const byte C = 0x43;
		#endregion

		/// <summary>
		/// Name of the XModem thread.
		/// </summary>
		public const string XModemThreadName = "DaltaNo_XModem_SendFile_Thread";

		private ILayer childLayer;
		private System.Threading.Thread thread;
		private System.Threading.ManualResetEvent stopThread;
		private Evrivik.Protocols.XModemType type;
		private XModemTransferResult transferResult;

        /// <summary>
        /// Handler for bytes that do not conform with the XModem protocol.
        /// </summary>
        /// <param name="sender">The XModem object.</param>
        /// <param name="data">The invalid bytes.</param>
		public delegate void InvalidBytesHandler(object sender, byte[] data);

        /// <summary>
        /// Handler for events that concern a single packet.
        /// </summary>
        /// <param name="sender">The XModem object.</param>
        /// <param name="id">The packet id.</param>
        /// <param name="pos">The position in the data.</param>
		public delegate void PacketEventHandler(object sender, int id, int pos);

        /// <summary>
        /// Event handler triggered when a transfer starts.
        /// </summary>
		public event System.EventHandler TransferStart;
        /// <summary>
        /// Event handler triggered when a transfer ends. Check the TransferResult property for any errors.
        /// </summary>
		public event System.EventHandler TransferEnd;

        /// <summary>
        /// Event handler for a packet sent successfully.
        /// </summary>
		public event XModem.PacketEventHandler PacketSent;
        /// <summary>
        /// Event handler for a packet acknowledge.
        /// </summary>
		public event XModem.PacketEventHandler PacketAck;
        /// <summary>
        /// Event handler for a packet unacknowledge.
        /// </summary>
		public event XModem.PacketEventHandler PacketNak;
        /// <summary>
        /// Event handler for any retransmission of a packet.
        /// </summary>
		public event XModem.PacketEventHandler PacketRetry;

        /// <summary>
        /// Event handler for invalid data received (not conforming with the XModem protocol.)
        /// </summary>
		public event XModem.InvalidBytesHandler InvalidBytes;

        /// <summary>
        /// Initializes a new instance of the <see cref="XModem"/> class.
        /// </summary>
		public XModem()
			: this(null)
		{
		}

		/// <summary>
		/// Synchronized because AppendBytes enqueues on the caller's thread while LayerThread
		/// dequeues on the transfer thread.
		/// </summary>
		private System.Collections.Queue receivedBytes = System.Collections.Queue.Synchronized(new System.Collections.Queue());

        /// <summary>
        /// Initializes a new instance of the <see cref="XModem"/> class.
        /// </summary>
        /// <param name="childLayer">The child layer.</param>
		public XModem(ILayer childLayer)
		{
			this.childLayer = childLayer;
		}

		/// <summary>
		/// Gets the name of the thread.
		/// </summary>
		/// <value>The name of the thread.</value>
		public string Name
		{
			get
			{
				if (this.thread == null)
					return null;

				return this.thread.Name;
			}
		}

		/// <summary>
		/// Gets a value indicating whether this protocol is currently transferring a file.
		/// </summary>
		/// <value><see langword="true"/> if this instance is active; otherwise, <see langword="false"/>.</value>
		public bool IsActive
		{
			get
			{
				// The transfer thread clears this field only after raising TransferEnd.
				// TransferEnd handlers therefore still see IsActive true, and SendFile throws if
				// called there.
				return this.thread != null;
			}
		}

        /// <summary>
        /// Gets or sets the type of the XModem to use when transferring a file. Some parameters on the connected device must be VERY specific.
        /// </summary>
        /// <value>The type of the x modem.</value>
		public XModemType Type
		{
			get
			{
				return this.type;
			}
			set
			{
				// LayerThread may rewrite the type during the handshake, so changes are refused
				// while it runs.
				if (this.IsActive)
					throw new InvalidOperationException("Cannot change XModem type while thread is active.");

				this.type = value;
			}
		}

        /// <summary>
        /// Gets the transfer result. The value is read after the TransferEnd event, until a new transfer is started using SendFile.
        /// </summary>
        /// <value>The transfer result.</value>
		public XModemTransferResult TransferResult
		{
			get
			{
				return this.transferResult;
			}
		}

        /// <summary>
        /// Sends the specified block of data as a file using the XModem protocol.
        /// </summary>
        /// <param name="data">The data.</param>
		public void SendFile(byte[] data)
		{
			if (this.IsActive)
				throw new InvalidOperationException("XModem thread is currently active.");

			if (data == null)
				throw new ArgumentNullException("Data cannot be null.");

			// Each transfer gets a fresh stop event, and Stop closes it afterwards.
			this.stopThread = new ManualResetEvent(false);
			this.thread = new Thread(new ParameterizedThreadStart(LayerThread));
			this.thread.Name = XModemThreadName;
			this.thread.CurrentCulture = System.Threading.Thread.CurrentThread.CurrentCulture;
			this.thread.CurrentUICulture = System.Threading.Thread.CurrentThread.CurrentUICulture;
			this.thread.Start(data);
		}

        /// <summary>
        /// Stops this instance.
        /// </summary>
		public void Stop()
		{
			System.Threading.Thread transferThread = this.thread;

			if (transferThread != null)
			{
				// On this signal the transfer thread sends CAN, records Canceled and raises
				// TransferEnd, all before Join returns.
				this.stopThread.Set();

				if (transferThread.IsAlive && transferThread != System.Threading.Thread.CurrentThread)
					transferThread.Join();

				this.thread = null;
				this.stopThread.Close();
				this.stopThread = null;
			}
		}

        /// <summary>
        /// Raises the <see cref="E:TransferStart"/> event.
        /// </summary>
		protected virtual void OnTransferStart()
		{
			if (this.TransferStart != null)
				this.TransferStart(this, new EventArgs());
		}

        /// <summary>
        /// Raises the <see cref="E:TransferEnd"/> event.
        /// </summary>
		protected virtual void OnTransferEnd()
		{
			if (this.TransferEnd != null)
				this.TransferEnd(this, new EventArgs());
		}

        /// <summary>
        /// Raises the <see cref="E:PacketSent"/> event.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="pos">The pos.</param>
		protected virtual void OnPacketSent(int id, int pos)
		{
			if (this.PacketSent != null)
				this.PacketSent(this, id, pos);
		}

        /// <summary>
        /// Raises the <see cref="E:PacketAck"/> event.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="pos">The pos.</param>
		protected virtual void OnPacketAck(int id, int pos)
		{
			if (this.PacketAck != null)
				this.PacketAck(this, id, pos);
		}

        /// <summary>
        /// Raises the <see cref="E:PacketNak"/> event.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="pos">The pos.</param>
		protected virtual void OnPacketNak(int id, int pos)
		{
			if (this.PacketNak != null)
				this.PacketNak(this, id, pos);
		}

        /// <summary>
        /// Raises the <see cref="E:PacketRetry"/> event.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="pos">The pos.</param>
		protected virtual void OnPacketRetry(int id, int pos)
		{
			if (this.PacketRetry != null)
				this.PacketRetry(this, id, pos);
		}

        /// <summary>
        /// Raises the <see cref="E:InvalidBytes"/> event.
        /// </summary>
        /// <param name="data">The data.</param>
		protected virtual void OnInvalidBytes(byte[] data)
		{
			if (this.InvalidBytes != null)
				this.InvalidBytes(this, data);
		}

        /// <summary>
        /// Calculates the 16-bit CRC for the specified data.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="offset">The offset.</param>
        /// <param name="count">The count.</param>
        /// <returns></returns>
		public static UInt16 CRC_XModem(byte[] data, int offset, int count)
		{
			UInt16 crc = 0;
			int bitCount = 0;
			int index = 0;

			while (--count >= 0)
			{
				crc = (UInt16)(crc ^ (UInt16)(data[offset + index++] << 8));
				bitCount = 8;

				do
				{
					if ((crc & 0x8000) != 0)
					{
						crc = (UInt16)((UInt16)(crc << 1) ^ 0x1021);
					}
					else
					{
						crc = (UInt16)(crc << 1);
					}
				}
				while (--bitCount != 0);
			}

			return crc;
		}

        /// <summary>
        /// Prepares the packet to send.
        /// </summary>
        /// <param name="packet">The packet.</param>
        /// <param name="id">The id.</param>
        /// <param name="data">The data.</param>
        /// <param name="pos">The pos.</param>
		private void SetPacket(ref byte[] packet, int id, byte[] data, int pos)
		{
			// Packet sizes are 132 bytes for plain XModem, 133 with CRC and 1029 for 1K.
			int end = Math.Min(data.Length, pos + this.MaxDataSegmentLength);
			int checksum = 0;
			int packetLength;

			// Past the end of the data the packet is a single EOT, so empty data sends EOT as the
			// first packet.
			if (pos >= data.Length)
				packetLength = 1;
			else
				packetLength = 3 + this.MaxDataSegmentLength + ((this.Type == XModemType.XModem) ? 1 : 2);

			// The buffer is reused while its length matches, so retransmits and later blocks share
			// one array.
			if (packet == null || packet.Length != packetLength)
				packet = new byte[packetLength];

			if (packetLength == 1)
			{
				packet[0] = EOT;
				return;
			}

			packet[0] = (this.Type == XModemType.XModem_1K) ?
				STX :
				SOH;

			packet[1] = (byte)(id & 0xFF);
			// Block number and its complement, so block 1 gives 0xFE.
			packet[2] = (byte)(0xFF - packet[1]);

			int i;

			for (i = pos; i < end; i++)
			{
				packet[3 + i - pos] = data[i];
				checksum += data[i];
			}

			// The last block is padded with SUB to the full segment length, and the padding counts
			// in the checksum.
			for (i = end - pos; i < this.MaxDataSegmentLength; i++)
			{
				packet[3 + i] = SUB;
				checksum += SUB;
			}

			if (this.type == XModemType.XModem)
			{
				// Sum of the payload modulo 256. For example, 128 SUB bytes sum to 3328, which is
				// sent as 0x00.
				packet[packet.Length - 1] = (byte)(checksum & 0xFF);
			}
			else
			{
				// The CRC covers the payload only and is sent high byte first, so 0x31C3 goes out
				// as 0x31 then 0xC3.
				int crc = CRC_XModem(packet, 3, this.MaxDataSegmentLength);
				packet[packet.Length - 1] = (byte)(crc % 256);
				packet[packet.Length - 2] = (byte)(((crc / 256) & 0xFF));
			}
		}

        /// <summary>
        /// The logic of the protocol.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
		private void LayerThread(object parameter)
		{
			// Bytes left over from an earlier transfer would otherwise be read as this handshake.
			this.receivedBytes.Clear();

			byte[] data = parameter as byte[];

			if (data == null)
				return;

			// Block numbers start at 1 and wrap after 255 to 0.
			int id = 1;
			int pos = 0;
			byte[] packet = null;
			bool endSent = false;
			bool quit = false;
			int timeoutCount = 0;

			// Ends on Stop, on the ACK after EOT, or after 10 NAKs or silent waits with no ACK
			// between them.
			while (this.stopThread.WaitOne(TimeSpan.Zero) == false && quit == false && timeoutCount < 10)
			{
				int startTime = Environment.TickCount;

				// Waits up to 15 seconds for one reply byte.
				while (this.stopThread.WaitOne(TimeSpan.Zero) == false && this.receivedBytes.Count == 0 && startTime + 15000 > Environment.TickCount)
				{
					System.Threading.Thread.Sleep(1);
				}

				// No reply arrived and nothing was sent, so the receiver never started. This is
				// reported below as Timeout.
				if (this.stopThread.WaitOne(TimeSpan.Zero) == true || (this.receivedBytes.Count == 0 && packet == null))
					break;

				if (this.receivedBytes.Count > 0)
				{
					byte b = (byte)this.receivedBytes.Dequeue();

					switch (b)
					{
						case ACK:
							// The ACK to EOT completes the transfer.
							if (endSent)
							{
								quit = true;
								break;
							}
							else
							{
								timeoutCount = 0;

								if (packet != null)
								{
									this.OnPacketAck(id, pos);

									id = (id + 1) % 0x100;
									pos += this.MaxDataSegmentLength;
								}
								else
								{
									this.OnTransferStart();
								}

								// An ACK before any block starts in checksum mode, so the CRC and
								// 1K types fall back to plain XModem.
								if (b == ACK && this.type != XModemType.XModem && packet == null)
									this.type = XModemType.XModem;

								this.SetPacket(ref packet, id, data, pos);
								// Once EOT is out, the next ACK ends the loop.
								endSent = packet[0] == EOT;

								this.childLayer.SendBytes(packet, null);
								this.OnPacketSent(id, pos);
							}

							break;

						case NAK:

							// A NAK as the first byte requests checksum mode, and 1K falls back to
							// 128-byte blocks.
							if (packet == null)
							{
								this.OnTransferStart();

								if (this.type != XModemType.XModem)
									this.type = XModemType.XModem;

								this.SetPacket(ref packet, id, data, pos);
								endSent = packet[0] == EOT;
							}
							else
							{
								// A NAK after a block resends the same block and counts toward the
								// limit of 10.
								timeoutCount++;
								this.OnPacketNak(id, pos);
							}

							this.childLayer.SendBytes(packet, null);
							this.OnPacketSent(id, pos);
							break;

						default:

							// A 'C' before any block requests CRC mode. Plain XModem becomes
							// XModem_CRC and 1K stays 1K. A later 'C' is reported as invalid.
							if (b == C)
							{
								if (packet == null)
								{
									this.OnTransferStart();

									if (this.type == XModemType.XModem)
										this.type = XModemType.XModem_CRC;

									this.SetPacket(ref packet, id, data, pos);
									this.childLayer.SendBytes(packet, null);
									this.OnPacketSent(id, pos);
								}
								else
								{
									this.OnInvalidBytes(new byte[] { b });
								}
							}
							else
							{
								this.OnInvalidBytes(new byte[] { b });
							}
							break;
					}
				}
				else
				{
					// After 15 seconds of silence the last packet is resent, and this counts
					// toward the limit.
					timeoutCount++;
					this.childLayer.SendBytes(packet, null);
					this.OnPacketRetry(id, pos);
				}
			
				System.Threading.Thread.Sleep(1);
			}

			// A cancel sends a single CAN to the receiver.
			if (this.stopThread.WaitOne(TimeSpan.Zero) == true)
			{
				this.transferResult = XModemTransferResult.Canceled;
				this.childLayer.SendBytes(new byte[] { CAN }, null);
			}
			else
			if (packet == null)
			{
				// Raised here so that TransferStart also precedes TransferEnd on this timeout
				// path.
				this.OnTransferStart();
				this.transferResult = XModemTransferResult.Timeout;
			}
			else
				if (timeoutCount >= 10)
				{
					this.transferResult = XModemTransferResult.Timeout;
				}
				else
				{
					this.transferResult = XModemTransferResult.OK;
				}

			this.OnTransferEnd();
			this.thread = null;
		}

        /// <summary>
        /// Gets or sets the parent layer.
        /// </summary>
        /// <value>The parent layer.</value>
		public ILayer ParentLayer
		{
			get
			{
				// This layer has no parent, and assignments are ignored.
				return null;
			}
			set
			{
			}
		}

        /// <summary>
        /// Gets or sets the child layer.
        /// </summary>
        /// <value>The child layer.</value>
		public ILayer ChildLayer
		{
			get
			{
				return this.childLayer;
			}
			set
			{
				if (this.IsActive)
					throw new InvalidOperationException("Cannot change child layer while thread is active.");

				this.childLayer = value;
			}
		}

        /// <summary>
        /// Gets the max length of the data segment.
        /// </summary>
        /// <value>The length of the max data segment.</value>
		public int MaxDataSegmentLength
		{
			get
			{
				if (this.type != XModemType.XModem_1K)
					return 128;
				else
					return 1024;
			}
		}

        /// <summary>
        /// Appends the packet.
        /// </summary>
        /// <param name="packet">The packet.</param>
        /// <param name="settings">The settings.</param>
		public void AppendPacket(IPacket packet, PacketSettings settings)
		{
			if (packet != null)
				this.AppendBytes(packet.ToBytes(), settings);
		}

        /// <summary>
        /// Appends the bytes.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="settings">The settings.</param>
		public void AppendBytes(byte[] data, PacketSettings settings)
		{
			if (data != null)
				this.AppendBytes(data, 0, data.Length, settings);
		}

        /// <summary>
        /// Appends the bytes.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="offset">The offset.</param>
        /// <param name="count">The count.</param>
        /// <param name="settings">The settings.</param>
		public void AppendBytes(byte[] data, int offset, int count, PacketSettings settings)
		{
			// Replies must arrive one byte per call. Any multi-byte chunk goes to InvalidBytes and
			// never reaches the handshake, and a count of zero is ignored.
			if (count > 1)
			{
				byte[] bogus = new byte[count];
				Array.Copy(data, offset, bogus, 0, count);
				this.OnInvalidBytes(bogus);
			}
			else
				if (count == 1)
				{
					this.receivedBytes.Enqueue(data[offset]);
				}
		}
		
		/// <summary>
		/// Sends the specified packet.
		/// </summary>
		/// <param name="packet">The packet.</param>
		/// <param name="settings">The settings.</param>
		public void SendPacket(IPacket packet, PacketSettings settings)
		{
			if (packet != null)
				this.SendBytes(packet.ToBytes(), settings);
		}

        /// <summary>
        /// Sends the specified data.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="settings">The settings.</param>
		public void SendBytes(byte[] data, PacketSettings settings)
		{
			if (data != null)
				this.SendBytes(data, 0, data.Length, settings);
		}

        /// <summary>
        /// Sends the specified part of the data through the child layer.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="offset">The offset.</param>
        /// <param name="count">The count.</param>
        /// <param name="settings">The settings.</param>
		public void SendBytes(byte[] data, int offset, int count, PacketSettings settings)
		{
			this.childLayer.SendBytes(data, offset, count, settings);
		}

        /// <summary>
        /// Reinitializes the specified value.
        /// </summary>
        /// <param name="value">if set to <c>true</c> [value].</param>
        /// <param name="settings">The settings.</param>
		public void Reinitialize(bool value, PacketSettings settings)
		{
		}
	}
}
