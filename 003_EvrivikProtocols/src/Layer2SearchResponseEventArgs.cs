/*
 * Carries one search response: a physical address plus a logical address, link quality figures and
 * a count. These are either decoded from an 8-byte payload or passed in directly. RSSI and LQI are
 * kept raw and converted only in the getters, and what the getters return depends on
 * UseTelitFormat.
 */
using System;
using System.IO;

namespace Evrivik.Protocols
{
	public class Layer2SearchResponseEventArgs : System.EventArgs
	{
		private uint physicalAddress, logicalAddress;
		private int rssir, lqir, rssil, lqil;
		private uint arpCount;
		private System.DateTime timestamp;
		
		public Layer2SearchResponseEventArgs(uint PhysicalAddress, byte[] data)
		{
			this.physicalAddress = PhysicalAddress;
			this.Parse(data);
		}

		public Layer2SearchResponseEventArgs(uint PhysicalAddress, uint LogicalAddress, int RSSIr, int LQIr, int RSSIl, int LQIl, uint ARPCount)
		{
			this.physicalAddress = PhysicalAddress;
			this.logicalAddress = LogicalAddress;
			this.rssir = RSSIr;
			this.lqir = LQIr;
			this.rssil = RSSIl;
			this.lqil = LQIl;
			this.arpCount = ARPCount;
		}

		/// <summary>
		/// Reads 8 bytes in little-endian order: a ushort logical address, a signed RSSIr, LQIr
		/// with its top bit masked off, a signed RSSIl, a masked LQIl, and a ushort count. A
		/// shorter payload makes BinaryReader throw; the reader is closed first and the exception
		/// then leaves the constructor.
		/// </summary>
		protected void Parse(byte[] data)
		{
			BinaryReader reader = new BinaryReader(new MemoryStream(data));
			
			try
			{
				this.logicalAddress = reader.ReadUInt16();
				this.rssir = reader.ReadSByte();
				this.lqir = reader.ReadByte() & 0x7f;
				this.rssil = reader.ReadSByte();
				this.lqil = reader.ReadByte() & 0x7f;
				this.arpCount = reader.ReadUInt16();
			}
			finally
			{
				reader.Close();
				reader = null;
			}
		}

		/// <summary>
		/// Maps a raw value to half-unit steps offset by -74. Example: raw 40 gives 20 - 74 =
		/// -54.0.
		/// </summary>
		protected double RSSIToFloat(int RSSI)
		{
			return (RSSI / 2.0) - 74.0;
		}

		public uint PhysicalAddress { get { return this.physicalAddress; } }
		public uint LogicalAddress { get { return this.logicalAddress; } }
		/// <summary>
		/// In Telit format the raw RSSI is returned unconverted, and the LQI and ARPCount getters
		/// return 0.
		/// </summary>
		public double RSSIr { get { return this.UseTelitFormat ? this.rssir : RSSIToFloat(this.rssir); } }
		public int LQIr { get { return this.UseTelitFormat ? 0 : this.lqir; } }
		public double RSSIl { get { return this.UseTelitFormat ? this.rssil : RSSIToFloat(this.rssil); } }
		public int LQIl { get { return this.UseTelitFormat ? 0 : this.lqil; } }
		public uint ARPCount { get { return this.UseTelitFormat ? 0 : this.arpCount; } }
		public System.DateTime TimeStamp { get { return this.timestamp; } set { this.timestamp = value; } }
		public bool UseTelitFormat { get; set; }
	}
}
