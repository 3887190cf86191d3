/*
 * Reads and writes typed values at fixed byte positions in a buffer, using parameters that give
 * each value's offset, size and type. The name indexer looks up a parameter in Definition and then
 * uses the parameter indexer, which calls SetValue or GetValue. Both methods check that Offset
 * plus AlignedSize fits inside the buffer, then pick the buffer's typed accessor by type and size.
 * Writes accept text, which the parameter decodes first. Reads return raw typed values, and
 * GetFormattedValue turns these back into numbers or encoded text.
 */
using System;
using System.Text;

namespace Evrivik.Classes
{
	/// <summary>
	/// class representing the value and access to the binary file being edited
	/// </summary>
	public class BinaryMemory
	{
		/// <summary>
		/// Used by the name indexer to find parameters; while it is null, GetValue returns null and
		/// SetValue throws.
		/// </summary>
		private BinaryDefinition definition;
		/// <summary>
		/// Holds the bytes that every read and write addresses by parameter offset; it may be null
		/// until assigned.
		/// </summary>
		private BinaryBuffer buffer;

		/// <summary>
		/// Leaves buffer and definition null, so both properties must be set before SetValue can
		/// succeed.
		/// </summary>
		public BinaryMemory()
		{

		}
		public BinaryMemory(BinaryBuffer buffer, BinaryDefinition definition)
		{
			this.buffer = buffer;
			this.definition = definition;
		}

		/// <summary>
		/// Can be replaced at any time; later name lookups use the new definition against the same
		/// buffer.
		/// </summary>
		public BinaryDefinition Definition
		{
			get { return definition;}
			set { definition = value;}
		}
		public BinaryBuffer Buffer
		{
			get { return buffer; }
			set { buffer = value; }
		}

		/// <summary>
		/// indexer with raw text value
		/// </summary>
		public object this[string name]
		{
			// Returns null instead of throwing when the name or the definition is missing, so a
			// missing name or definition reads as an absent value.
			get
			{
				if (Definition != null && name != null)
					return this[Definition[name]];
				return null;
			}
			// Unlike the getter, a missing name or definition throws here. The boolean from
			// SetValue is dropped, so a write rejected for size, type or range is silent.
			set
			{
				if (name == null) 
					throw new ArgumentNullException("Name is null.");
				if (Definition == null)
					throw new InvalidOperationException("Definition not set.");
				this[Definition[name]] = value;
			}
		}
		/// <summary>
		/// indexer with raw text value
		/// </summary>
		public object this[BinaryParameter parameter]
		{
			get
			{
				return GetValue(parameter);
			}
			set { SetValue(parameter, value);}
		}

		/// <summary>
		/// internal method to set the value from text value
		/// </summary>
		protected bool SetValue(BinaryParameter parameter, object value)
		{
			// A missing definition or buffer throws, but a field that does not fit only returns
			// false. Example: Buffer.Size 16, Offset 12, AlignedSize 8 gives 20 > 16, so nothing
			// is written.
			if (Definition == null)
				throw new InvalidOperationException("Definition is null.");
			if (Buffer == null)
				throw new InvalidOperationException("Buffer is null.");
			if (parameter == null || Buffer.Size < parameter.Offset + parameter.AlignedSize)
				return false;

			// Null and empty text are replaced by the parameter's default text, which is then
			// decoded like any other string.
			if (value == null || (value is string && ((string)value).Length == 0))
				value = parameter.GetTypeDefaultTextValue();

			// The parameter decodes text before the type switch; values that are not strings, such
			// as numbers or byte arrays, pass through unchanged.
			if (value is string)
				value = parameter.DecodeString((string)value);

		    switch (parameter.Type)
		    {
		        case BinaryParameterType.Integer:
                    {
                        ulong val;
                        try
                        {
                            // Any conversion failure, such as bad format, a negative number or an
                            // unsupported type, becomes a false result instead of an exception.
                            val = Convert.ToUInt64(value);
                        }
                        catch { return false; }

                        // The 64-bit value is narrowed by a cast to the field size, so large
                        // values wrap: 70000 in a 2-byte field becomes 4464. Sizes other than 1,
                        // 2, 4 or 8 return false.
                        switch (parameter.AlignedSize)
                        {
                            case 1: Buffer.SetByte(parameter.Offset, (Byte) val); return true;
                            case 2: Buffer.SetUInt16(parameter.Offset, (UInt16) val, parameter.Converter); return true;
                            case 4: Buffer.SetUInt32(parameter.Offset, (UInt32) val, parameter.Converter); return true;
                            case 8: Buffer.SetUInt64(parameter.Offset, val, parameter.Converter); return true;
                            default: return false;
                        }
                    }
		        case BinaryParameterType.Float:
                    {
                        double val;
                        try
                        {
                            val = Convert.ToDouble(value);
                        }
                        catch { return false; }

                        // Only 4-byte single and 8-byte double fields are written; a double stored
                        // in 4 bytes loses precision.
                        switch (parameter.AlignedSize)
                        {
                            case 4: Buffer.SetSingle(parameter.Offset, (float) val, parameter.Converter); return true;
                            case 8: Buffer.SetDouble(parameter.Offset, val, parameter.Converter); return true;
                            default: return false;
                        }
                    }
                case BinaryParameterType.String:
                    {
                        // If the value changed, store it as an encrypted password
                        if (parameter.Format.Contains(FormatTypes.KeyEvrivikPassword) &&
                            !GetValue(parameter).Equals(value))
                        {
                            int encryptedSize;
                            try
                            {
                                // The format entry at index 0 under the password key gives the
                                // encrypted length. A missing, non-numeric or non-positive entry
                                // falls back to 16.
                                encryptedSize = Convert.ToInt32(parameter.Format[FormatTypes.KeyEvrivikPassword, 0]);
                                if (encryptedSize <= 0)
                                    encryptedSize = 16;
                            }
                            catch
                            {
                                encryptedSize = 16;
                            }
                            // The value is compared with the stored text first, so writing back
                            // what was just read does not encrypt it a second time.
                            value = Encryption.UkiHash.Encrypt(value.ToString(), encryptedSize);
                        }
                        // The field size is passed as the limit, so the buffer's SetString decides
                        // how text of another length is fitted.
                        Buffer.SetString(parameter.Offset, value.ToString(), parameter.AlignedSize);
                        return true;
                    }
                case BinaryParameterType.Binary:
                    {
                        // A byte array, another buffer or a memory stream is accepted; any other
                        // type returns false.
                        byte[] source;
                        if (value is byte[])
                            source = (byte[]) value;
                        else if (value is BinaryBuffer)
                            source = ((BinaryBuffer) value).ToArray();
                        else if (value is System.IO.MemoryStream)
                            source = ((System.IO.MemoryStream) value).ToArray();
                        else
                            return false;
                        // At most AlignedSize bytes are copied, so a 10-byte source in an 8-byte
                        // field loses its last 2 bytes.
                        Buffer.SetBlock(parameter.Offset, source, 0, Math.Min(source.Length, parameter.AlignedSize));
                        return true;
                    }
                case BinaryParameterType.IP:
                    // IPAddress.Parse throws on malformed text instead of returning false. Only
                    // the first four address bytes are written.
                    var ip = System.Net.IPAddress.Parse(value.ToString());
                    Buffer.SetBlock(parameter.Offset, ip.GetAddressBytes(), 0, 4);
                    return true;
                case BinaryParameterType.Mac:
                    // Dashes are removed and each pair of hex digits becomes one byte:
                    // 00-1A-2B-3C-4D-5E gives 12 digits and six bytes, and six bytes are written.
                    // Text that is not hex makes Convert.ToByte throw.
                    var hex = value.ToString().Replace("-", "");
                    var length = hex.Length;
                    var bytes = new byte[length/2];
                    for (var i = 0; i < length; i += 2)
                        bytes[i/2] = Convert.ToByte(hex.Substring(i, 2), 16);
                    Buffer.SetBlock(parameter.Offset, bytes, 0, 6);
                    return true;
                default:
                    return false;
		    }
		}

        /// <summary>
        /// Integers that act as list or enum selectors, or that have an Enum that is not a bit set,
        /// come back as numbers: UInt32 for 1, 2 or 4 bytes and UInt64 for 8. Other integers and
        /// most other types go through the parameter's EncodeString.
        /// </summary>
        public object GetFormattedValue(BinaryParameter Parameter)
        {
            // A null parameter gives null instead of throwing.
            if (Parameter == null)
                return null;

            switch (Parameter.Type)
            {
                case BinaryParameterType.Integer:
                    if ((Parameter.Enum != null && !Parameter.IsBits)
                        || Parameter.Format.Contains(FormatTypes.KeyList) || Parameter.Format.Contains(FormatTypes.KeyEnum))
                    {
                        switch (Parameter.AlignedSize)
                        {
                            case 1:
                            case 2:
                            case 4:
                                return Convert.ToUInt32(GetValue(Parameter));
                            case 8:
                                return Convert.ToUInt64(GetValue(Parameter));
                            default:
                                return null;
                        }
                    }
                    return Parameter.EncodeString(GetValue(Parameter));
                // GetValue already returns IP and MAC values as dotted or dash-separated text, so
                // they are returned as they are.
                case BinaryParameterType.IP:
                case BinaryParameterType.Mac:
                    return (string)GetValue(Parameter);
                default:
                    return Parameter.EncodeString(GetValue(Parameter));
            }
        }
		
		/// <summary>
		/// internal method to get the value from the buffer
		/// </summary>
		protected object GetValue(BinaryParameter parameter)
		{
			// A missing definition, parameter or buffer, or a field that runs past the end of the
			// buffer, yields null instead of an exception.
			if (Definition != null && parameter != null && Buffer != null && Buffer.Size >= parameter.Offset + parameter.AlignedSize)
				switch (parameter.Type)
				{
					case BinaryParameterType.Integer:
						// Integers come back unsigned at their stored width; the parameter's
						// Converter is passed for every width above one byte.
						switch (parameter.AlignedSize)
						{
							case 1: return Buffer.GetByte(parameter.Offset);
							case 2: return Buffer.GetUInt16(parameter.Offset, parameter.Converter);
							case 4: return Buffer.GetUInt32(parameter.Offset, parameter.Converter);
							case 8: return Buffer.GetUInt64(parameter.Offset, parameter.Converter);
							default: return null;
						}
					case BinaryParameterType.Float:
						switch (parameter.AlignedSize)
						{
							case 4: return Buffer.GetSingle(parameter.Offset, parameter.Converter);
							case 8: return Buffer.GetDouble(parameter.Offset, parameter.Converter);
							default: return null;
						}
					case BinaryParameterType.String:
						return Buffer.GetString(parameter.Offset, parameter.AlignedSize);
					case BinaryParameterType.Binary:
						return Buffer.GetBlock(parameter.Offset, parameter.AlignedSize);
                    case BinaryParameterType.IP:
                        // The whole aligned block is passed to IPAddress, so a 4-byte field reads
                        // as IPv4 text; IPAddress throws for block lengths it does not accept.
                        return new System.Net.IPAddress(Buffer.GetBlock(parameter.Offset, parameter.AlignedSize)).ToString();
                    case BinaryParameterType.Mac:
                        var block = Buffer.GetBlock(parameter.Offset, parameter.AlignedSize);
                        // BitConverter.ToString renders the bytes as dash-separated hex pairs,
                        // such as 00-1A-2B-3C-4D-5E, the same form that the MAC write path parses.
                        return BitConverter.ToString(block);
					default: return null;
				}
			return null;
		}
		

	}
}
