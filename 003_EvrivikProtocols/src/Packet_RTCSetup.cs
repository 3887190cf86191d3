/*
 * Builds and reads an 8-byte clock setup block. Byte 0 holds change requests, byte 2 status flags,
 * byte 3 a signed time zone, and bytes 4 to 7 a 32-bit time converted through Utils. ToShortBinary
 * writes all of these, but ParseFrom reads back only the status flags, time zone and time. The
 * change requests and UseActualDateTime keep the constructor's values.
 */
using System;
using System.Linq;
using Evrivik.Classes;

namespace Evrivik.Protocols
{
	public sealed class Packet_RTCSetup
	{
		/// <summary>
		/// Status bits live in byte 2 and change bits in byte 0, so values used in both groups,
		/// such as 2 and 1, do not clash.
		/// </summary>
		private const byte BIT_IsSwitchingBetweenDaylightSavingTimeAndStandardTimeEnabled = 128;
		private const byte BIT_IsDaylightSavingTime = 64;
		private const byte BIT_IsSynchronizationFromConfigurationEnabled = 2;
		private const byte BIT_IsTimeZoneFromConfigurationEnabled = 1;
		private const byte BIT_SwitchToStandardTime = 8;
		private const byte BIT_SwitchToDaylightSavingTime = 4;
		private const byte BIT_ChangeTimeZone = 2;
		private const byte BIT_ChangeDateTime = 1;

		public const int PACKET_LENGTH = 8;

		public static Packet_RTCSetup ParseFrom(byte[] Buffer)
		{
			if (Buffer == null)
				throw new ArgumentNullException("Buffer");

			// Longer buffers are accepted; only the first PACKET_LENGTH bytes are read.
			if (Buffer.Length < PACKET_LENGTH)
				throw new ArgumentException("Buffer too short.");

			BinaryBuffer b = new BinaryBuffer(Buffer, 0, PACKET_LENGTH);
			Packet_RTCSetup result = new Packet_RTCSetup();

			byte statusFlags = b.GetByte(2);

			result.IsTimeZoneFromConfigurationEnabled = (statusFlags & BIT_IsTimeZoneFromConfigurationEnabled) == BIT_IsTimeZoneFromConfigurationEnabled;
			result.IsSynchronizationFromConfigurationEnabled = (statusFlags & BIT_IsSynchronizationFromConfigurationEnabled) == BIT_IsSynchronizationFromConfigurationEnabled;
			result.IsDaylightSavingTime = (statusFlags & BIT_IsDaylightSavingTime) == BIT_IsDaylightSavingTime;
			result.IsSwitchingBetweenDaylightSavingTimeAndStandardTimeEnabled = (statusFlags & BIT_IsSwitchingBetweenDaylightSavingTimeAndStandardTimeEnabled) == BIT_IsSwitchingBetweenDaylightSavingTimeAndStandardTimeEnabled;

			// The byte is read as signed, so 0xFE becomes -2, which matches the cast in
			// ToShortBinary.
			result.TimeZone = (sbyte)b.GetByte(3);
			result.DateTime = Utils.EvrivikTimeToDateTime(b.GetUInt32(4));

			return result;
		}

		/// <summary>
		/// By default no changes are requested, switching between daylight saving and standard time
		/// is enabled, and the current time is sent.
		/// </summary>
		public Packet_RTCSetup()
		{
			this.DateTime = System.DateTime.Now;
			this.TimeZone = 0;
			this.IsSwitchingBetweenDaylightSavingTimeAndStandardTimeEnabled = true;
			this.IsDaylightSavingTime = false;
			this.IsSynchronizationFromConfigurationEnabled = false;
			this.IsTimeZoneFromConfigurationEnabled = false;
			this.SwitchToStandardTime = false;
			this.SwitchToDaylightSavingTime = false;
			this.ChangeTimeZone = false;
			this.ChangeDateTime = false;
			// While this is true, ToShortBinary ignores DateTime and encodes the clock at the
			// moment of serialising. A packet from ParseFrom therefore writes the current time
			// unless this is cleared.
			this.UseActualDateTime = true;
		}

		public DateTime DateTime { get; set; }
		public sbyte TimeZone { get; set; }
		public bool IsSwitchingBetweenDaylightSavingTimeAndStandardTimeEnabled { get; set; }
		public bool IsDaylightSavingTime { get; set; }
		public bool IsSynchronizationFromConfigurationEnabled { get; set; }
		public bool IsTimeZoneFromConfigurationEnabled { get; set; }
		public bool SwitchToStandardTime { get; set; }
		public bool SwitchToDaylightSavingTime { get; set; }
		public bool ChangeTimeZone { get; set; }
		public bool ChangeDateTime { get; set; }
		public bool UseActualDateTime { get; set; }

		public byte[] ToShortBinary()
		{
			BinaryBuffer b = new BinaryBuffer();
			// The packet length is zero-filled first, so byte 1, which nothing sets, goes out as
			// zero.
			b.FillBlock(0, PACKET_LENGTH, 0);

			byte changeFlags = 0;

			// Example: with ChangeDateTime and ChangeTimeZone both set, byte 0 becomes 1 | 2 =
			// 0x03.
			if (this.ChangeDateTime)
				changeFlags |= BIT_ChangeDateTime;
			if (this.ChangeTimeZone)
				changeFlags |= BIT_ChangeTimeZone;
			if (this.SwitchToDaylightSavingTime)
				changeFlags |= BIT_SwitchToDaylightSavingTime;
			if (this.SwitchToStandardTime)
				changeFlags |= BIT_SwitchToStandardTime;

			b.SetByte(0, changeFlags);

			byte statusFlags = 0;

			if (this.IsTimeZoneFromConfigurationEnabled)
				statusFlags |= BIT_IsTimeZoneFromConfigurationEnabled;
			if (this.IsSynchronizationFromConfigurationEnabled)
				statusFlags |= BIT_IsSynchronizationFromConfigurationEnabled;
			if (this.IsDaylightSavingTime)
				statusFlags |= BIT_IsDaylightSavingTime;
			// Example: with switching enabled and daylight saving time active, byte 2 becomes 64 |
			// 128 = 0xC0.
			if (this.IsSwitchingBetweenDaylightSavingTimeAndStandardTimeEnabled)
				statusFlags |= BIT_IsSwitchingBetweenDaylightSavingTimeAndStandardTimeEnabled;

			b.SetByte(2, statusFlags);

			b.SetByte(3, (byte)this.TimeZone);
			if (this.UseActualDateTime)
				b.SetUInt32(4, Utils.DateTimeToEvrivikTime(System.DateTime.Now));
			else
				b.SetUInt32(4, Utils.DateTimeToEvrivikTime(this.DateTime));

			return b.ToArray();
		}
	}
}
