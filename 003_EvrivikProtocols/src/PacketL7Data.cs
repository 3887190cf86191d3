/*
 * Holds one information item of a PacketL7 packet: an object address, a typed value, a 16-bit
 * state and an optional time. Type, COA and IOASize are read from the owning packet when one is
 * attached, and from the item's own fields when it stands alone. Several typed properties share
 * one backing field, so the Type decides which view is meaningful. ToBytes and Parse write and
 * read the same layout: the IOA first, then the type-specific payload, then State and an optional
 * Time for most types.
 */
using System;
using System.Text;
using System.IO;
using Evrivik.Classes;
using Evrivik.Encoding;

namespace Evrivik.Protocols
{
    public class PacketL7Data
    {
        /// <summary>
        /// Width in bytes of the serialized state word. It also doubles as the IOA width reported
        /// by a detached item.
        /// </summary>
        public const int StateSize = 2;

        /// <summary>
        /// Owning packet. When non-null it supplies Type, COA, IOASize and the timestamp flag, and
        /// the local valueType and coa fields are ignored.
        /// </summary>
        private PacketL7 packet = null;
        private DateTime creationTime;
        private PacketL7ValueType valueType;
        private uint coa = 0;
        private uint ioa = 0;
        /// <summary>
        /// Backing store for IntegerValue only.
        /// </summary>
        private long intValue = 0;
        /// <summary>
        /// Shared backing store for DigitalValue, DoubleDigitalValue, CounterValue,
        /// LongCounterValue and LongBinaryHeaderValue. Setting one of them changes what all the
        /// others read.
        /// </summary>
        private ulong uintValue = 0;
        /// <summary>
        /// Shared backing store for AnalogValue and DoubleValue.
        /// </summary>
        private double floatValue = 0;
        private byte[] data = null;
        private uint state = 0;
        /// <summary>
        /// Shared by Time and TimeFrom. For GetData items it holds the range start, and for other
        /// types it holds the sample time.
        /// </summary>
        private uint time = 0;
        private uint timeto = 0;
        string filename = string.Empty;

        /// <summary>
        /// A packet's timestamp becomes the creation time. A detached item is stamped with the
        /// local clock instead.
        /// </summary>
        public PacketL7Data(PacketL7 packet)
        {
            this.packet = packet;
            if (packet != null)
                creationTime = packet.TimeStamp;
            else
                creationTime = DateTime.Now;
        }

        /// <summary>
        /// Copies every value field from Source and deep-copies its byte array, so the two items
        /// never share Data. COA and Type are copied through Source's properties, so they come from
        /// Source's packet if it has one. If the new packet is non-null, these copied fields are
        /// hidden behind that packet's own values.
        /// </summary>
        public PacketL7Data(PacketL7 packet, PacketL7Data Source)
        {
            this.packet = packet;
            creationTime = Source.creationTime;

            coa = Source.COA;
            ioa = Source.IOA;
            intValue = Source.intValue;
            uintValue = Source.uintValue;
            floatValue = Source.floatValue;
            if (Source.data != null)
            {
                data = new byte[Source.data.Length];
                Array.Copy(Source.data, data, Source.data.Length);
            }
            state = Source.State;
            time = Source.Time;
            timeto = Source.TimeTo;
            filename = Source.LongBinaryHeaderFileName;
            valueType = Source.Type;
        }

        public DateTime CreationTime
        {
            get { return creationTime; }
        }

        /// <summary>
        /// Writable only while detached. Once a packet is attached, the packet's ValueType wins and
        /// any set throws.
        /// </summary>
        public PacketL7ValueType Type
        {
            get
            {
                if (packet != null)
                    return packet.ValueType;
                else
                    return valueType;
            }
            set
            {
                if (packet != null)
                    throw new InvalidOperationException("Cannot set Type when Packet is not null");
                else
                    valueType = value;
            }
        }


        /// <summary>
        /// Follows the same rule as Type: the value is read from the packet when attached, and
        /// assigning it then throws.
        /// </summary>
        public uint COA
        {
            get
            {
                if (packet != null)
                    return packet.COA;
                else
                    return coa;
            }
            set
            {
                if (packet != null)
                    throw new InvalidOperationException("Cannot set COA when Packet is not null");
                else
                    coa = value;
            }
        }

        /// <summary>
        /// Number of bytes the IOA occupies on the wire. A detached item reports StateSize, so it
        /// serializes a 2-byte IOA.
        /// </summary>
        public int IOASize
        {
            get
            {
                if (packet != null)
                    return packet.IOASize;
                else
                    return StateSize;
            }
        }

        /// <summary>
        /// Unlike COA, the IOA is always stored on the item itself, even when a packet is attached.
        /// </summary>
        public uint IOA
        {
            get { return ioa; }
            set
            {
                ioa = value;
            }
        }


        public byte DigitalValue
        {
            // Only the low byte of the shared unsigned field is returned. For example, after
            // LongCounterValue = 0x1234 this reads 0x34.
            get { return (byte)(uintValue & 0xff); }
            set
            {
                uintValue = value;
            }
        }

        public byte DoubleDigitalValue
        {
            get { return (byte)(uintValue & 0xff); }
            set
            {
                uintValue = value;
            }
        }

        /// <summary>
        /// Narrows the stored double to float, falling back to 0 if the conversion throws.
        /// </summary>
        public float AnalogValue
        {
            get 
            {
                try
                {
                    return Convert.ToSingle(floatValue);
                }
                catch
                {
                    return 0f;
                } 
            }
            set
            {
                floatValue = value;
            }
        }

        public double DoubleValue
        {
            get { return floatValue; }
            set
            {
                floatValue = value;
            }
        }

        /// <summary>
        /// Convert.ToUInt32 throws OverflowException above uint.MaxValue, so this returns 0
        /// instead. For example, after LongCounterValue = 5000000000 this reads 0.
        /// </summary>
        public uint CounterValue
        {
            get 
            {
                try
                {
                    return Convert.ToUInt32(uintValue);
                }
                catch
                {
                    return 0u;
                } 
            }
            set
            {
                uintValue = value;
            }
        }

        public ulong LongCounterValue
        {
            get { return uintValue; }
            set
            {
                uintValue = value;
            }
        }

        public byte[] Data
        {
            // Returns the stored array itself rather than a copy, so changes made by the caller
            // affect this item.
            get { return data; }
            set
            {
                data = value;
            }
        }

        public uint FragmentLength
        {
            // Returns 0 when no data has been assigned.
            get
            {
                if (data == null)
                    return 0;
                else
                    return (uint)data.Length;
            }
        }

        /// <summary>
        /// Goes through CounterValue, so it inherits its 32-bit range and its 0 fallback on
        /// overflow.
        /// </summary>
        public uint LongBinaryHeaderValue
        {
            get { return CounterValue; }
            set
            {
                CounterValue = value;
            }
        }

        public string LongBinaryHeaderFileName
        {
            get { return filename; }
            set
            {
                filename = value;
            }
        }


        /// <summary>
        /// Falls back to 0 if the stored long does not fit an int.
        /// </summary>
        public int IntegerValue
        {
            get 
            {
                try
                {
                    return Convert.ToInt32(intValue);
                }
                catch
                {
                    return 0;
                } 
            }
            set
            {
                intValue = value;
            }
        }

        /// <summary>
        /// Same field as Time, so setting TimeFrom also changes Time.
        /// </summary>
        public uint TimeFrom
        {
            get { return time; }
            set
            {
                time = value;
            }
        }

        public uint TimeTo
        {
            get { return timeto; }
            set
            {
                timeto = value;
            }
        }

        public uint State
        {
            get { return state; }
            set
            {
                state = value;
            }
        }

        public uint Time
        {
            get { return time; }
            set
            {
                time = value;
            }
        }

        /// <summary>
        /// Converts the protocol's numeric Time through Utils.EvrivikTimeToDateTime. The ToString
        /// overloads pass this value to custom formatters.
        /// </summary>
        public DateTime TimeAsDateTime
        {
            get
            {
                return Utils.EvrivikTimeToDateTime(Time);
            }
        }

        /// <summary>
        /// Boxes whichever typed view matches Type. Both binary types return the byte array, and
        /// GetData, None and any unlisted type return null.
        /// </summary>
        public object Value
        {
            get
            {
                switch (Type)
                {
                    case PacketL7ValueType.Digital:
                        return DigitalValue;
                    case PacketL7ValueType.DoubleDigital:
                        return DoubleDigitalValue;
                    case PacketL7ValueType.Analog:
                        return AnalogValue;
                    case PacketL7ValueType.Double:
                        return DoubleValue;
                    case PacketL7ValueType.Counter:
                        return CounterValue;
                    case PacketL7ValueType.LongCounter:
                        return LongCounterValue;
                    case PacketL7ValueType.ShortBinary:
                        return Data;
                    case PacketL7ValueType.LongBinaryHeader:
                        return LongBinaryHeaderValue;
                    case PacketL7ValueType.LongBinaryFragment:
                        return Data;
                    case PacketL7ValueType.Integer:
                        return IntegerValue;
                    default:
                        return null;
                }
            }
        }

        /// <summary>
        /// Only Digital and Double items can report NaN. Digital uses a sentinel byte from Consts,
        /// while Double uses IEEE NaN; every other type, including Analog, reports false.
        /// </summary>
        public bool IsValueNaN
        {
            get 
            {
                switch (Type)
                {
                    case PacketL7ValueType.Digital:
                        return DigitalValue == Evrivik.Consts.DigitalNaNValue;
                    case PacketL7ValueType.Double:
                        return double.IsNaN(DoubleValue);
                    default:
                        return false;
                }
            }
        }

        /// <summary>
        /// Formats with the current culture and no custom formatter.
        /// </summary>
        public override string ToString()
        {
            return ToString(null, (System.Globalization.CultureInfo)null);
        }
        /// <summary>
        /// When a ValueToString delegate is given, the numeric types pass their typed value and
        /// TimeAsDateTime to it. Otherwise the value is formatted with the given culture, or the
        /// current culture if none is given.
        /// </summary>
        public string ToString(Evrivik.Classes.ValueToStringDelegate ValueToString, System.Globalization.CultureInfo culture = null)
        {
            if (culture == null)
                culture = System.Globalization.CultureInfo.CurrentCulture;
            switch (Type)
            {
                case PacketL7ValueType.Digital:
                    if (ValueToString != null)
                        return ValueToString(DigitalValue, TimeAsDateTime);
                    else
                        return DigitalValue.ToString(culture);
                case PacketL7ValueType.DoubleDigital:
                    if (ValueToString != null)
                        return ValueToString(DoubleDigitalValue, TimeAsDateTime);
                    else
                        return DoubleDigitalValue.ToString(culture);
                case PacketL7ValueType.Analog:
                    if (ValueToString != null)
                        return ValueToString(AnalogValue, TimeAsDateTime);
                    else
                        return AnalogValue.ToString(culture);
                case PacketL7ValueType.Double:
                    if (ValueToString != null)
                        return ValueToString(DoubleValue, TimeAsDateTime);
                    else
                        return DoubleValue.ToString(culture);
                case PacketL7ValueType.Counter:
                    if (ValueToString != null)
                        return ValueToString(CounterValue, TimeAsDateTime);
                    else
                        return CounterValue.ToString(culture);
                case PacketL7ValueType.LongCounter:
                    if (ValueToString != null)
                        return ValueToString(LongCounterValue, TimeAsDateTime);
                    else
                        return LongCounterValue.ToString(culture);
                case PacketL7ValueType.Integer:
                    if (ValueToString != null)
                        return ValueToString(IntegerValue, TimeAsDateTime);
                    else
                        return IntegerValue.ToString(culture);
                // Binary types ignore both the delegate and the culture and are rendered as hex.
                case PacketL7ValueType.ShortBinary:
                    return HexEncoding.ToString(Data);
                case PacketL7ValueType.LongBinaryHeader:
                    // With a file name the result is "name value", and the value is formatted
                    // without the culture. Without a name only the culture-formatted value is
                    // returned.
                    if ((filename != null) && (filename.Length > 0))
                        return string.Format("{0} {1}", filename, LongBinaryHeaderValue.ToString());
                    else
                        return LongBinaryHeaderValue.ToString(culture);
                case PacketL7ValueType.LongBinaryFragment:
                    // Shows at most the first 8 bytes. For example, a 10-byte fragment prints 8
                    // bytes of hex followed by "...", while a 5-byte fragment prints all 5 with no
                    // ellipsis.
                    return HexEncoding.ToString(Data, 0, Math.Min(Data.Length, 8)) + ((Data.Length > 8) ? "..." : string.Empty);
                case PacketL7ValueType.GetData:
                    // A GetData request is shown as its TimeFrom–TimeTo range.
                    return Utils.EvrivikTimeToString(TimeFrom) + " - " + Utils.EvrivikTimeToString(TimeTo);
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Appends the unit after a space. A NaN item gets no unit, so a NaN marker is not followed
        /// by a meaningless unit.
        /// </summary>
        public string ToString(Evrivik.Classes.ValueToStringDelegate ValueToString, string unit)
        {

            if (string.IsNullOrEmpty(unit) || IsValueNaN)
                return ToString(ValueToString, (System.Globalization.CultureInfo)null);
            else
                return string.Format("{0} {1}", ToString(ValueToString, (System.Globalization.CultureInfo)null), unit);
        }

        /// <summary>
        /// Instance shortcuts that pass this item's State and Type to the static overloads.
        /// </summary>
        public string StateToString()
        {
            return PacketL7Data.StateToString(State, Type);
        }

        public string StateToString(Evrivik.Classes.Enum SetBitsEnum, Evrivik.Classes.Enum UnsetBitsEnum, int[] BitsPriority=null)
        {
            return PacketL7Data.StateToString(State, Type, SetBitsEnum, UnsetBitsEnum, BitsPriority);
        }

        /// <summary>
        /// Reduces the state to OK or Invalid based only on bit 0x80, so a state of 0x81 yields
        /// Invalid. Fragment and GetData items carry no state here, so they yield an empty string.
        /// </summary>
        public static string StateToString(uint state, PacketL7ValueType type)
        {
            switch (type)
            {
                case PacketL7ValueType.LongBinaryFragment:
                case PacketL7ValueType.GetData:
                    return string.Empty;
            }

            if ((state & 0x80) == 0x80)
                return Strings.Invalid;
            else
                return Strings.OK;
        }

        /// <summary>
        /// Builds a comma-separated list of captions for the state bits. Fragment and GetData
        /// items, and calls without SetBitsEnum, fall back to the simple OK/Invalid form.
        /// </summary>
        public static string StateToString(uint state, PacketL7ValueType type, Evrivik.Classes.Enum SetBitsEnum, Evrivik.Classes.Enum UnsetBitsEnum, int[] BitsPriority)
        {
            switch (type)
            {
                case PacketL7ValueType.LongBinaryFragment:
                case PacketL7ValueType.GetData:
                    return PacketL7Data.StateToString(state, type);
            }
            if (SetBitsEnum == null)
                return PacketL7Data.StateToString(state, type);

            StringBuilder sb = new StringBuilder();

            // Without a priority list, every SetBitsEnum value is checked in its enum order.
            if (BitsPriority == null)
            {
                for (int i = 0; i < SetBitsEnum.Values.Count; i++)
                {
                    Evrivik.Classes.EnumValue value = SetBitsEnum.Values.At(i);
                    string stateBitText = GetStateBitText(state, value, UnsetBitsEnum);
                    if (stateBitText != null)
                    {
                        // Commas go only between entries, and values that add no text leave no
                        // empty slot.
                        if (sb.Length > 0)
                            sb.Append(",");
                        sb.Append(stateBitText);
                    }
                }
            }
            else
            {
                // With a priority list, the indices pick which enum values are checked and in what
                // order. Indices at or beyond the enum's count are skipped.
                for (int i = 0; i < BitsPriority.Length; i++)
                {
                    if (BitsPriority[i] < SetBitsEnum.Values.Count)
                    {
                        Evrivik.Classes.EnumValue value = SetBitsEnum.Values.At(BitsPriority[i]);
                        string stateBitText = GetStateBitText(state, value, UnsetBitsEnum);
                        if (stateBitText != null)
                        {
                            if (sb.Length > 0)
                                sb.Append(",");
                            sb.Append(stateBitText);
                        }
                    }
                }
            }
            return sb.ToString();
        }

        // Return EnumValue Caption if the Bit is set in the given state, return the UnsetBitsEnum Caption if exist and the value is not set in the given state
        // or return null if nothing to add to the statetext frin the given value.
        static string GetStateBitText(uint state, Evrivik.Classes.EnumValue value, Evrivik.Classes.Enum UnsetBitsEnum)
        {
            // Every bit of the value's mask must be present. For example, state 0x81 matches a
            // mask of 0x01 but not 0x03. A mask of 0 matches any state.
            if ((state & value.UValue) == value.UValue)
                return value.Caption;
            else if (UnsetBitsEnum != null)
            {
                // The unset caption is found by matching the same Value in UnsetBitsEnum, not the
                // same position.
                int idx = UnsetBitsEnum.Values.IndexOfValue(value.Value);
                if (idx >= 0)
                    return UnsetBitsEnum.Values.At(idx).Caption;
                else
                    return null; // Not found.

            }
            return null;
        }

        /// <summary>
        /// Renders the state as binary with a width of 2*8 = 16, matching the two bytes StateSize
        /// writes on the wire.
        /// </summary>
        public static string StateToBinaryString(uint state, PacketL7ValueType type)
        {
            switch (type)
            {
                case PacketL7ValueType.LongBinaryFragment:
                case PacketL7ValueType.GetData:
                    return string.Empty;
            }

            return Utils.IntToBin(state, 2 * 8);
        }

        /// <summary>
        /// Returns null for None and throws for unknown types. The field order here must mirror
        /// Parse.
        /// </summary>
        public byte[] ToBytes()
        {
            // None has no wire form and yields null instead of throwing.
            if (Type == PacketL7ValueType.None)
                return null;

            BinaryBuffer buffer = new BinaryBuffer();

            // The IOA width comes from IOASize: 1, 2, 3, or 4 bytes for any size of 4 or more.
            if (IOASize == 2)
                buffer.SetUInt16(buffer.Size, (ushort)(IOA & 0xffffu));
            else if (IOASize == 3)
            {
                // For a 3-byte IOA the value is masked to 24 bits and written as a 32-bit word,
                // then the buffer is shrunk by one byte. This keeps three bytes, matching Parse's
                // read of a UInt16 followed by a high byte.
                buffer.SetUInt32(buffer.Size, IOA & 0xffffffu);
                buffer.Size = buffer.Size - 1;
            }
            else if  (IOASize >= 4)
                buffer.SetUInt32(buffer.Size, IOA);
            else
                buffer.SetByte(buffer.Size, (byte)(IOA & 0xffu));

            switch (Type)
            {
                case PacketL7ValueType.Digital:
                    buffer.SetByte(buffer.Size, DigitalValue);
                    break;
                case PacketL7ValueType.DoubleDigital:
                    buffer.SetByte(buffer.Size, DoubleDigitalValue);
                    break;
                case PacketL7ValueType.Analog:
                    buffer.SetSingle(buffer.Size, AnalogValue);
                    break;
                case PacketL7ValueType.Double:
                    buffer.SetDouble(buffer.Size, DoubleValue);
                    break;
                case PacketL7ValueType.Counter:
                    buffer.SetUInt32(buffer.Size, CounterValue);
                    break;
                case PacketL7ValueType.LongCounter:
                    buffer.SetUInt64(buffer.Size, LongCounterValue);
                    break;
                case PacketL7ValueType.ShortBinary:
                    buffer.SetBlock(buffer.Size, Data);
                    break;
                // A 32-bit header value followed by the file name written as a null-terminated
                // string. Parse reads it back byte by byte up to the zero.
                case PacketL7ValueType.LongBinaryHeader:
                    buffer.SetUInt32(buffer.Size, LongBinaryHeaderValue);
                    buffer.SetNullString(buffer.Size, filename);
                    break;
                case PacketL7ValueType.LongBinaryFragment: // State and Time are placed in the ProtocolInfo part.
                    // The fragment length is written as a 16-bit prefix, which Parse reads to size
                    // its array.
                    buffer.SetUInt16(buffer.Size, (ushort)Data.Length);
                    buffer.SetBlock(buffer.Size, Data);
                    break;
                case PacketL7ValueType.Integer:
                    buffer.SetInt32(buffer.Size, IntegerValue);
                    break;
                case PacketL7ValueType.GetData: // State and Time are placed in the ProtocolInfo part.
                    buffer.SetUInt32(buffer.Size, TimeFrom);
                    buffer.SetUInt32(buffer.Size, TimeTo);
                    break;
                default:
                    throw (new Exception(string.Format("Invalid PacketL7ValueType value {0}", Type)));
            }

            if ((Type != PacketL7ValueType.LongBinaryFragment) && (Type != PacketL7ValueType.GetData)) // State and Time are not placed in the ProtocolInfo part.
            {
                // Only the low 16 bits of State are written, matching StateSize. Time follows only
                // when the owning packet flags a timestamp, which is the same condition Parse
                // checks.
                buffer.SetUInt16(buffer.Size, (ushort)(State & 0xffff));
                // A detached item has no packet timestamp flag, so no time bytes are written.
                if ((packet != null) && packet.TimeStampPresent)
                    buffer.SetUInt32(buffer.Size, Time);
            }
            return buffer.ToArray();
        }

        /// <summary>
        /// Produces a copy attached to the given packet, with Data deep-copied. The local valueType
        /// is filled in only when the clone is detached, because an attached clone reads Type from
        /// its packet.
        /// </summary>
        public PacketL7Data Clone(PacketL7 packet)
        {
            PacketL7Data clone = new PacketL7Data(packet);

            clone.creationTime = creationTime;

            // Copied through the COA property, so a source attached to a packet passes on that
            // packet's COA.
            clone.coa = COA;
            clone.ioa = IOA;
            clone.intValue = intValue;
            clone.uintValue = uintValue;
            clone.floatValue = floatValue;
            clone.creationTime = creationTime;
            if (data != null)
            {
                clone.data = new byte[data.Length];
                Array.Copy(data, clone.data, data.Length);
            }
            else
                clone.data = null;
            clone.state = state;
            clone.time = time;
            clone.timeto = timeto;
            clone.filename = filename;
            if (packet == null)
                clone.valueType = Type;
            return clone;
        }

        /// <summary>
        /// Reads one item from the reader for the given packet and advances pos by the number of
        /// bytes consumed. It returns null when either argument is null, or when any read or type
        /// check throws, for example on end of stream or an unknown type.
        /// </summary>
        public static PacketL7Data Parse(BinaryReader reader, PacketL7 packet, ref uint pos)
        {
            if ((reader == null) || (packet == null))
                return null;
            try
            {
                // The result is attached to the packet before reading, so Type, IOASize and the
                // timestamp flag all come from the packet.
                PacketL7Data result = new PacketL7Data(packet);

                if (result.IOASize == 2)
                    result.IOA = reader.ReadUInt16();
                else if (result.IOASize == 3)
                    result.IOA = (uint)(reader.ReadUInt16() + 65536 * reader.ReadByte());
                else if (result.IOASize >= 4)
                    result.IOA = reader.ReadUInt32();
                else
                    result.IOA = reader.ReadByte();
                // The offset advances by IOASize even when it exceeds 4, although only four bytes
                // are read in that case.
                pos += (uint)result.IOASize;
                switch (result.Type)
                {
                    case PacketL7ValueType.Digital:
                        result.DigitalValue = reader.ReadByte();
                        pos += 1;
                        break;
                    case PacketL7ValueType.DoubleDigital:
                        result.DoubleDigitalValue = reader.ReadByte();
                        pos += 1;
                        break;
                    case PacketL7ValueType.Analog:
                        result.AnalogValue = reader.ReadSingle();
                        pos += 4;
                        break;
                    case PacketL7ValueType.Double:
                        result.DoubleValue = reader.ReadDouble();
                        pos += 8;
                        break;
                    case PacketL7ValueType.Counter:
                        result.CounterValue = reader.ReadUInt32();
                        pos += 4;
                        break;
                    case PacketL7ValueType.LongCounter:
                        result.LongCounterValue = reader.ReadUInt64();
                        pos += 8;
                        break;
                    case PacketL7ValueType.ShortBinary:
                        // ShortBinary has no length prefix. Its size is whatever the packet length
                        // leaves after the type, COT, COA, IOA and state fields, and after 4 bytes
                        // of time if present. For example, with a 2-byte IOA and a timestamp, the
                        // block is Length minus TypeSize, COTSize and COASize, minus 2, minus 2,
                        // minus 4.
                        ushort dataBlockLength = (ushort)(packet.Length - PacketL7.TypeSize - PacketL7.COTSize - PacketL7.COASize - result.IOASize - StateSize - ((packet.TimeStampPresent) ? 4 : 0));
                        result.Data = new byte[dataBlockLength];
                        // Assumes the reader returns the whole block in a single Read call. pos is
                        // advanced by the requested length, not by the returned count.
                        reader.Read(result.Data, 0, dataBlockLength);
                        pos += dataBlockLength;
                        break;
                    case PacketL7ValueType.LongBinaryHeader:
                        result.LongBinaryHeaderValue = reader.ReadUInt32();
                        pos += 4;
                        string name = string.Empty;
                        byte chr = reader.ReadByte();
                        // Each byte is decoded on its own with Encoding.Default until a zero byte.
                        // pos counts every character plus the terminator, so "ab" followed by 0
                        // advances pos by 3.
                        while (chr != 0)
                        {
                            name += System.Text.Encoding.Default.GetString(new byte[] { chr });
                            pos++;
                            chr = reader.ReadByte();
                        }
                        pos++;
                        result.LongBinaryHeaderFileName = name;
                        break;
                    case PacketL7ValueType.LongBinaryFragment:
                        // Reads the 16-bit length prefix written by ToBytes, then exactly that
                        // many data bytes.
                        ushort fragmentLength = reader.ReadUInt16();
                        // State and Time are placed in the ProtocolInfo part.
                        pos += 2;
                        result.Data = new byte[fragmentLength];
                        reader.Read(result.Data, 0, fragmentLength);
                        pos += fragmentLength;
                        break;
                    case PacketL7ValueType.Integer:
                        result.IntegerValue = reader.ReadInt32();
                        pos += 4;
                        break;
                    case PacketL7ValueType.GetData:
                        result.TimeFrom = reader.ReadUInt32();
                        result.TimeTo = reader.ReadUInt32();
                        // State and Time are placed in the ProtocolInfo part.
                        pos += 8;
                        break;
                    default:
                        throw (new Exception(string.Format("Invalid PacketL7ValueType value {0}", result.Type)));
                }
                // State and Time are read for every type except fragments and GetData. Time is
                // read only when the packet's timestamp flag is set, which mirrors ToBytes.
                if ((result.Type != PacketL7ValueType.LongBinaryFragment) && (result.Type != PacketL7ValueType.GetData)) // State and Time are not placed in the ProtocolInfo part.
                {
                    result.State = reader.ReadUInt16();
                    pos += PacketL7Data.StateSize;
                    if (packet.TimeStampPresent)
                    {
                        result.Time = reader.ReadUInt32();
                        pos += 4;
                    }
                }

                return result;
            }
            catch
            {
                return null;
            }
        }
    }
}
