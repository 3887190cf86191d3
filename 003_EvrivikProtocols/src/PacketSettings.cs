/*
 * Per-packet addressing and protocol options passed between layers, with a nested group of RFi
 * radio options. GetRFiSettings packs the addresses and radio options into an 8-byte little-endian
 * block, and ParseRFiSettings unpacks the same layout into an RFiCommSettings. Field order and
 * widths must therefore stay the same in both methods.
 */
using System.Linq;
using System.IO;

namespace Evrivik.Protocols
{
	public class PacketSettings
	{
		private uint destinationPhysicalAddress, sourcePhysicalAddress;
		private uint destinationLogicalAddress, sourceLogicalAddress;
		/// <summary>
		/// Defaults to the SSP layer-2 protocol. The layer-3 protocol defaults to 0.
		/// </summary>
		private int layer2protocol = PacketL2.Protocol2_SSP;
		private int layer3protocol;
		private PacketSettings.RFiInterfaceSettings rfiSettings;
		private bool received;

		public PacketSettings()
		{
		}

		#region RFiSettings Subclass
		public class RFiInterfaceSettings
		{
			private byte channel;
			private bool powerAmplifierOn;
			private byte powerLevel;
			/// <summary>
			/// Speed defaults to 4. The other radio options default to zero or false.
			/// </summary>
			private int speed = 4;
			private bool promiscuous;

			public RFiInterfaceSettings()
			{
			}

			public byte Channel
			{
				get { return this.channel; }
				set { this.channel = value; }
			}

			public bool PowerAmplifierOn
			{
				get { return this.powerAmplifierOn; }
				set { this.powerAmplifierOn = value; }
			}

			public byte PowerLevel
			{
				get { return this.powerLevel; }
				set { this.powerLevel = value; }
			}

			public int Speed
			{
				get { return this.speed; }
				set { this.speed = value; }
			}

			public bool PromiscuousMode
			{
				get { return this.promiscuous; }
				set { this.promiscuous = value; }
			}
		}
		#endregion

		public bool Received
		{
			get { return this.received; }
			set { this.received = value; }
		}

		public uint DestinationPhysicalAddress
		{
			get { return this.destinationPhysicalAddress; }
			set { this.destinationPhysicalAddress = value; }
		}

		public uint SourcePhysicalAddress
		{
			get { return this.sourcePhysicalAddress; }
			set { this.sourcePhysicalAddress = value; }
		}

		public uint DestinationLogicalAddress
		{
			get { return this.destinationLogicalAddress; }
			set { this.destinationLogicalAddress = value; }
		}

		public uint SourceLogicalAddress
		{
			get { return this.sourceLogicalAddress; }
			set { this.sourceLogicalAddress = value; }
		}

		public int Layer2Protocol
		{
			get { return this.layer2protocol; }
			set { this.layer2protocol = value; }
		}

		public int Layer3Protocol
		{
			get { return this.layer3protocol; }
			set { this.layer3protocol = value; }
		}

		public RFiInterfaceSettings RFiSettings
		{
			get
			{
				// Created on first access, so this getter never returns null, and reading it
				// allocates the defaults.
				if (this.rfiSettings == null) this.rfiSettings = new RFiInterfaceSettings();
				return this.rfiSettings;
			}
		}

		public byte[] GetRFiSettings()
		{
			// Uses the source addresses, not the destination ones, together with the current radio
			// options.
			return GetRFiSettings(this.SourcePhysicalAddress, this.SourceLogicalAddress, this.RFiSettings.PowerLevel, this.RFiSettings.PowerAmplifierOn, this.RFiSettings.Channel, this.RFiSettings.Speed, this.RFiSettings.PromiscuousMode);
		}

		public static byte[] GetRFiSettings(Evrivik.Classes.RFiCommSettings settings)
		{
			// A null settings object gives null instead of a byte block.
			if (settings != null)
			{
				return GetRFiSettings(settings.PhysicalAddress, settings.LogicalAddress, settings.PowerLevel, settings.PowerAmplifierOn, settings.Channel, settings.Speed, settings.PromiscuousMode);
			}
			else
				return null;
		}

		public static byte[] GetRFiSettings(uint physicalAddress, uint logicalAddress, int powerLevel, bool powerAmplifierOn, int channel, int speed, bool promiscuousMode)
		{
			System.IO.MemoryStream ms = new System.IO.MemoryStream();
			System.IO.BinaryWriter writer = new System.IO.BinaryWriter(ms);

			try
			{
				// Only the low 16 bits of each address are kept. Example: a physical address of
				// 0x12345 is written as 0x2345.
				writer.Write((ushort)(physicalAddress & 0xffff));
				writer.Write((ushort)(logicalAddress & 0xffff));
				// The power level keeps only its low nibble, and the amplifier flag goes into bit
				// 7. Example: level 5 with the amplifier on gives 0x85, and level 0x15 with it off
				// gives 0x05.
				writer.Write((byte)(((powerLevel & 0x0f) | (powerAmplifierOn ? 0x80 : 0x00)) & 0xFF));
				writer.Write((byte)(channel & 0xff));
				writer.Write((byte)(speed & 0xff));
				writer.Write(promiscuousMode ? (byte)1 : (byte)0);

				return ms.ToArray();
			}
			finally
			{
				writer.Close();
				writer = null;
			}
		}

		/// <summary>
		/// Reverses GetRFiSettings, and any failed read, such as from a buffer shorter than 8
		/// bytes, returns null. The stream is created before the try, so a null buffer throws
		/// instead of returning null.
		/// </summary>
		public static Evrivik.Classes.RFiCommSettings ParseRFiSettings(byte[] data)
		{
			Evrivik.Classes.RFiCommSettings result = new Evrivik.Classes.RFiCommSettings();
			System.IO.MemoryStream ms = new System.IO.MemoryStream(data);
			System.IO.BinaryReader reader = new System.IO.BinaryReader(ms);

			try
			{
				result.PhysicalAddress = reader.ReadUInt16();
				result.LogicalAddress = reader.ReadUInt16();
				byte powerLevelValue = reader.ReadByte();
				// Bits 4 to 6 of the power byte are ignored when reading.
				result.PowerLevel = powerLevelValue & 0x0f;
				result.PowerAmplifierOn = ((powerLevelValue & 0x80) == 0x80);
				result.Channel = reader.ReadByte();
				result.Speed = reader.ReadByte();
				result.PromiscuousMode = reader.ReadByte() > 0;
				return result;
			}
			catch
			{
				return null;
			}
		}
	}
}
