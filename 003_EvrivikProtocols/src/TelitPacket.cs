using System;
using System.Linq;

using Evrivik.Classes;
using Evrivik.Conversion;

namespace Evrivik.Protocols
{
	/// <summary>
	/// Represents telit radio modem layer 1 packet with payload being SpinelPacket.
	/// </summary>
	public class TelitPacket : IPacket
	{
		#region Constants
		/// <summary>
		/// Telit radio modem packet start sequence for long preamble.
		/// </summary>
		public const byte LongPreambleType = 0x4C;

		/// <summary>
		/// Telit radio modem packet start sequences for short preamble.
		/// </summary>
		public const byte ShortPreambleType = 0x53;

		/// <summary>
		/// Character that marks the start of Telit radio modem packet data after 
		/// Address (to be precise) and optional RSSI values and short/long preamble
		/// header.
		/// </summary>
		public const byte DataFrameStart = 0x3D;

		/// <summary>
		/// UID that indicates a broadcast packet
		/// </summary>
		public const uint Address_Broadcast = 0;
		#endregion

		#region Properties

		/// <summary>
		/// Device which sent the packet or which is recipient of the packet
		/// </summary>
		public uint Address { get; set; }

		/// <summary>
		/// Packet contained within this Telit packet encapsulation.
		/// </summary>
		public PacketL2 Packet
		{
			get
			{
				return packet;
			}
			set
			{
				// The packet can be set only once. A non-null value cannot be replaced, although
				// the first assignment may be null, which leaves it settable.
				if (packet != null)
				{
					throw new InvalidOperationException("Packet property cannot be changed once it was set.");
				}
				packet = value;
			}
		}

		/// <summary>
		/// RSSI value of the packet that this packet represents.
		/// </summary>
		public int? RSSI { get; set; }
		/// <summary>
		/// Must be set before encoding. ToBytes throws if this is null.
		/// </summary>
		public TelitPacketPreambleType? PreambleType { get; set; }

		/// <summary>
		/// Time when the packet was received.
		/// </summary>
		public DateTime TimeStamp { get; set; }
		#endregion

		private PacketL2 packet;

		/// <summary>
		/// Constructs new telit packet.
		/// </summary>
		public TelitPacket()
		{
			TimeStamp = DateTime.Now;
		}

		#region IPacket members

		public byte[] ToBytes()
		{
			if (Packet == null)
			{
				throw new InvalidOperationException("Layer2 packet is null");
			}
			if (PreambleType == null)
			{
				throw new InvalidOperationException("Preamble type must be specified");
			}
			var buffer = new BinaryBuffer();
			// With the None preamble no prefix byte is written, so the frame begins directly with
			// the address.
			switch (PreambleType)
			{
				case TelitPacketPreambleType.None:
					break;

				case TelitPacketPreambleType.Short:
					buffer.SetByte(buffer.Size, ShortPreambleType);
					break;

				case TelitPacketPreambleType.Long:
					buffer.SetByte(buffer.Size, LongPreambleType);
					break;

				default:
					throw new ArgumentException(string.Format("Unsupported Telit packet preamble type: {0}", this.PreambleType));
			}
			// The address is cut to its low 16 bits and written big-endian. For example,
			// 0x00012345 is sent as 0x23 0x45.
			buffer.SetUInt16(buffer.Size, (ushort)Address, EndianBitConverter.Big);
			buffer.SetByte(buffer.Size, DataFrameStart);
			// The inner packet is encoded at each call, so changes to it after assignment are
			// reflected in the output.
			buffer.SetBlock(buffer.Size, Packet.ToBytes());
			return buffer.ToArray();
		}
		#endregion
	}
}
