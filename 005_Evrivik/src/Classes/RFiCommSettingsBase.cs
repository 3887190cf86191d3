/*
 * Adds source and destination physical and logical addresses and a promiscuous flag to the serial
 * settings, and puts the destination logical address in front of the base text in ToString. The
 * unsigned addresses are stored as integer keys by casting to int and cast back when loaded; each
 * address load sits in its own try block, so one failing key leaves that address unchanged while
 * the others still load.
 */
using System;

namespace Evrivik.Classes
{
	[Serializable()]
	public abstract class RFiCommSettingsBase: SerialCommSettings
	{
		protected const string ParamPhysicalAddress = "PhysicalAddress";
		protected const string ParamLogicalAddress = "LogicalAddress";
		protected const string ParamPromiscuousMode = "PromiscuousMode";
		protected const string ParamDestinationPhysicalAddress = "DestinationPhysicalAddress";
		protected const string ParamDestinationLogicalAddress = "DestinationLogicalAddress";

		/// <summary>
		/// All addresses start at 0 until set or loaded.
		/// </summary>
		private UInt32 physicalAddress = 0;
		private UInt32 logicalAddress = 0;
		private UInt32 destinationPhysicalAddress = 0;
		private UInt32 destinationLogicalAddress = 0;
		private bool promiscuousMode = false;

		public RFiCommSettingsBase()
		{
		}
	
		public UInt32 PhysicalAddress
		{
			get
			{
				return physicalAddress;
			}
			set
			{
				physicalAddress = value;
			}
		}

		public UInt32 LogicalAddress
		{
			get
			{
				return logicalAddress;
			}
			set
			{
				logicalAddress = value;
			}
		}

		public bool PromiscuousMode
		{
			get
			{
				return promiscuousMode;
			}
			set
			{
				promiscuousMode = value;
			}
		}

		public UInt32 DestinationPhysicalAddress
		{
			get
			{
				return destinationPhysicalAddress;
			}
			set
			{
				destinationPhysicalAddress = value;
			}
		}

		public UInt32 DestinationLogicalAddress
		{
			get
			{
				return destinationLogicalAddress;
			}
			set
			{
				destinationLogicalAddress = value;
			}
		}

		public override string ToString()
		{
			// A destination logical address of 5 gives "LA: 5 [" followed by the base text and
			// "]".
			return "LA: " + DestinationLogicalAddress.ToString() + " [" + base.ToString() + "]";
		}

		protected internal override void ToSettings(Settings settings, string section, string param)
		{
			base.ToSettings(settings, section, param);
			// In an unchecked context the cast keeps the bit pattern, so 4294967295 is stored as
			// -1 and becomes 4294967295 again when loaded.
			settings.SetInteger(section, param + ParamPhysicalAddress, (int)this.PhysicalAddress);
			settings.SetInteger(section, param + ParamLogicalAddress, (int)this.LogicalAddress);
			settings.SetInteger(section, param + ParamDestinationPhysicalAddress, (int)this.DestinationPhysicalAddress);
			settings.SetInteger(section, param + ParamDestinationLogicalAddress, (int)this.DestinationLogicalAddress);
			settings.SetBool(section, param + ParamPromiscuousMode, this.PromiscuousMode);
		}

		protected internal override void FromSettings(Settings settings, string section, string param)
		{
			base.FromSettings(settings, section, param);
			try
			{
				// Any exception from reading or converting this key is swallowed, keeping the
				// previous address.
				this.PhysicalAddress = (UInt32)settings.GetInteger(section, param + ParamPhysicalAddress, (int)this.PhysicalAddress);
			}
			catch { }
			try
			{
				this.LogicalAddress = (UInt32)settings.GetInteger(section, param + ParamLogicalAddress, (int)this.LogicalAddress);
			}
			catch { }
			try
			{
				this.DestinationPhysicalAddress = (UInt32)settings.GetInteger(section, param + ParamDestinationPhysicalAddress, (int)this.DestinationPhysicalAddress);
			}
			catch { }
			try
			{
				this.DestinationLogicalAddress = (UInt32)settings.GetInteger(section, param + ParamDestinationLogicalAddress, (int)this.DestinationLogicalAddress);
			}
			catch { }
			// The flag is read outside any try block, so a failure here propagates to the caller.
			this.PromiscuousMode = settings.GetBool(section, param + ParamPromiscuousMode, this.PromiscuousMode);
		}
	}
}
