using System;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Evrivik.Classes;
using Evrivik.Encoding;

namespace Evrivik.Conversion
{
    /// <summary>Turns parameter values into text by a display format (see Classes.Formats.Format).</summary>
    public static class Formats
    {
        /// <summary>Device time as a date and time; an empty format gives the culture's general form.</summary>
        public static string FormatEvrivikTime(string format, double value)
        {
            return Utils.EvrivikTimeToDateTime(value).ToString(string.IsNullOrEmpty(format) ? "G" : format);
        }

        /// <summary>A time span; the format names the value's unit (ms, s, m, h).</summary>
        public static string FormatTimeout(string format, ulong value)
        {
            return Utils.TimeoutToString(Utils.GetTimeoutType(format), value);
        }

        public static string FormatFloat(string format, double value)
        {
            return value.ToString(format);
        }

        /// <summary>A composite format ("{0:X4} h") or a plain one ("X4").</summary>
        public static string FormatString(string format, object value)
        {
            if (string.IsNullOrEmpty(format)) return Convert.ToString(value);
            if (format.Contains("{0")) return string.Format(format, value);
            IFormattable formattable = value as IFormattable;
            return formattable != null ? formattable.ToString(format, null) : Convert.ToString(value);
        }

        public static string FormatBinary(string format, BinaryBuffer value)
        {
            return FormatBinary(format, value.ToArray(), value.Converter);
        }

        private static readonly Regex Field = new Regex(@"\{(?<type>[a-z]+)(?<size>\d*)(:(?<format>[^}]*))?\}");

        /// <summary>
        /// Reads the bytes field by field. Each field "{type[:format]}" of the format reads the next
        /// bytes, and the text around the fields stays as it is; a format with no field is one field.
        /// Types: u8, i8, u16, i16, u32, i32, u64, i64, f32, f64, time (device time in 4 bytes), ip (4
        /// bytes), hexN and strN (N bytes, or the rest). An empty format gives the bytes in hex.
        /// </summary>
        public static string FormatBinary(string format, byte[] value, EndianBitConverter converter)
        {
            if (value == null) return string.Empty;
            if (string.IsNullOrEmpty(format)) return HexEncoding.ToString(value);
            if (!format.Contains("{")) format = "{" + format + "}";
            int offset = 0;
            return Field.Replace(format, delegate(Match m)
            {
                string type = m.Groups["type"].Value;
                string fmt = m.Groups["format"].Success ? m.Groups["format"].Value : null;
                int rest = Math.Max(0, value.Length - offset);
                int size = m.Groups["size"].Value.Length > 0 && (type == "hex" || type == "str") ? Math.Min(rest, int.Parse(m.Groups["size"].Value)) : rest;
                object field;
                try
                {
                    switch (type + m.Groups["size"].Value)
                    {
                        case "u8": field = value[offset]; size = 1; break;
                        case "i8": field = (sbyte)value[offset]; size = 1; break;
                        case "u16": field = converter.ToUInt16(value, offset); size = 2; break;
                        case "i16": field = converter.ToInt16(value, offset); size = 2; break;
                        case "u32": field = converter.ToUInt32(value, offset); size = 4; break;
                        case "i32": field = converter.ToInt32(value, offset); size = 4; break;
                        case "u64": field = converter.ToUInt64(value, offset); size = 8; break;
                        case "i64": field = converter.ToInt64(value, offset); size = 8; break;
                        case "f32": field = converter.ToSingle(value, offset); size = 4; break;
                        case "f64": field = converter.ToDouble(value, offset); size = 8; break;
                        case "time": field = Utils.EvrivikTimeToDateTime(converter.ToUInt32(value, offset)); size = 4; break;
                        case "ip": field = Utils.IPv4ToString(converter.ToUInt32(value, offset)); size = 4; break;
                        default:
                            if (type == "hex") field = HexEncoding.ToString(value, offset, size);
                            else if (type == "str") field = Utils.NullStringToString(new BinaryBuffer(value, offset, size).ToArray());
                            else return m.Value;
                            break;
                    }
                }
                catch (Exception e) when (e is ArgumentOutOfRangeException || e is IndexOutOfRangeException)
                {
                    // A field past the end of the bytes shows nothing.
                    return string.Empty;
                }
                offset += size;
                return FormatString(fmt, field);
            });
        }
    }
}
