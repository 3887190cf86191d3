using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Windows.Forms;
using Evrivik.Classes;
using Ionic.Zip;

namespace Evrivik
{
    /// <summary>Helpers that every part calls: value types, device time, addresses, SUIDs, bit sets and small UI helpers.</summary>
    public static class Utils
    {
        #region Value types

        public static bool IsIntegerType(object value)
        {
            return value is sbyte || value is byte || value is short || value is ushort ||
                value is int || value is uint || value is long || value is ulong;
        }

        public static bool IsFloatType(object value)
        {
            return value is float || value is double || value is decimal;
        }

        public static bool IsNumericType(object value)
        {
            return IsIntegerType(value) || IsFloatType(value);
        }

        public static void Swap<T>(ref T a, ref T b)
        {
            T t = a;
            a = b;
            b = t;
        }

        /// <summary>The lowest bits of value as a string of 0 and 1, most significant first.</summary>
        public static string IntToBin(uint value, int bits)
        {
            StringBuilder sb = new StringBuilder(bits);
            for (int i = bits - 1; i >= 0; i--)
                sb.Append(((value >> i) & 1) != 0 ? '1' : '0');
            return sb.ToString();
        }

        /// <summary>The text without diacritics, so that it can be sent in a single-byte encoding.</summary>
        public static string RemoveAccents(string text)
        {
            if (text == null) return null;
            StringBuilder sb = new StringBuilder(text.Length);
            foreach (char c in text.Normalize(NormalizationForm.FormD))
                if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
                    sb.Append(c);
            return sb.ToString().Normalize(NormalizationForm.FormC);
        }

        /// <summary>The text of a zero-terminated byte string.</summary>
        public static string NullStringToString(byte[] data)
        {
            if (data == null) return string.Empty;
            int length = Array.IndexOf(data, (byte)0);
            return System.Text.Encoding.Default.GetString(data, 0, length < 0 ? data.Length : length);
        }

        #endregion

        #region Device time

        /// <summary>
        /// Device time ("Evrivik time") counts seconds in a UInt32 from this moment, in local time.
        /// The epoch is a device fact that the code does not state; this is the one place that
        /// chooses it, and the device stand-in uses it too.
        /// </summary>
        private static readonly DateTime EvrivikEpoch = new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Local);

        public static DateTime MinEvrivikDateTime { get { return EvrivikEpoch; } }

        public static DateTime MaxEvrivikDateTime { get { return EvrivikEpoch.AddSeconds(UInt32.MaxValue); } }

        /// <summary>Times outside the device's range are clamped to its first and last second.</summary>
        public static uint DateTimeToEvrivikTime(DateTime time)
        {
            double seconds = Math.Floor((time - EvrivikEpoch).TotalSeconds);
            return (uint)Math.Max(0, Math.Min(UInt32.MaxValue, seconds));
        }

        /// <summary>Takes a UInt32 device time too; other values are clamped to the device's range.</summary>
        public static DateTime EvrivikTimeToDateTime(double time)
        {
            return EvrivikEpoch.AddSeconds(Math.Max(0, Math.Min(UInt32.MaxValue, time)));
        }

        public static string EvrivikTimeToString(uint time)
        {
            return EvrivikTimeToDateTime(time).ToString();
        }

        /// <summary>Unit of a time span value; the time format key names it ("ms", "s", "m", "h").</summary>
        public enum TimeoutType
        {
            Milliseconds,
            Seconds,
            Minutes,
            Hours
        }

        private static readonly string[] TimeoutUnits = { "ms", "s", "m", "h" };
        private static readonly long[] TimeoutTicks = { TimeSpan.TicksPerMillisecond, TimeSpan.TicksPerSecond, TimeSpan.TicksPerMinute, TimeSpan.TicksPerHour };

        /// <summary>The unit a time format names; seconds where it names none.</summary>
        public static TimeoutType GetTimeoutType(string format)
        {
            int index = Array.IndexOf(TimeoutUnits, (format ?? string.Empty).Trim());
            return index < 0 ? TimeoutType.Seconds : (TimeoutType)index;
        }

        /// <summary>A time span value as [d.]hh:mm:ss[.fff].</summary>
        public static string TimeoutToString(TimeoutType type, ulong value)
        {
            TimeSpan span = new TimeSpan((long)value * TimeoutTicks[(int)type]);
            return span.ToString(type == TimeoutType.Milliseconds ? @"d\.hh\:mm\:ss\.fff" : @"d\.hh\:mm\:ss", CultureInfo.InvariantCulture);
        }

        /// <summary>Reads [d.]hh:mm:ss[.fff] or a plain number back into a value of the format's unit.</summary>
        public static ulong StringToTimeout(string format, string value)
        {
            TimeoutType type = GetTimeoutType(format);
            ulong number;
            if (ulong.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
                return number;
            TimeSpan span;
            if (TimeSpan.TryParse(value, CultureInfo.InvariantCulture, out span) && span.Ticks >= 0)
                return (ulong)(span.Ticks / TimeoutTicks[(int)type]);
            return 0;
        }

        #endregion

        #region Addresses and versions

        /// <summary>An IPv4 address kept in a UInt32 with its first byte lowest.</summary>
        public static string IPv4ToString(uint address)
        {
            return new IPAddress(address).ToString();
        }

        public static string IPv4ToString(byte[] address)
        {
            byte[] bytes = new byte[4];
            if (address != null) Array.Copy(address, bytes, Math.Min(4, address.Length));
            return new IPAddress(bytes).ToString();
        }

        public static string IPv6ToString(byte[] address)
        {
            byte[] bytes = new byte[16];
            if (address != null) Array.Copy(address, bytes, Math.Min(16, address.Length));
            return new IPAddress(bytes).ToString();
        }

        public static byte[] StringToIPv4(string address)
        {
            IPAddress ip;
            if (IPAddress.TryParse(address, out ip) && ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                return ip.GetAddressBytes();
            return new byte[4];
        }

        public static uint StringToIPv4UInt(string address)
        {
            return BitConverter.ToUInt32(StringToIPv4(address), 0);
        }

        public static byte[] StringToIPv6(string address)
        {
            IPAddress ip;
            if (IPAddress.TryParse(address, out ip) && ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6)
                return ip.GetAddressBytes();
            return new byte[16];
        }

        /// <summary>A GSM cell (BTS): location area code in the high word, cell id in the low word.</summary>
        public static string BTSToString(uint bts)
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}:{1}", bts >> 16, bts & 0xFFFF);
        }

        /// <summary>A software version vMM.mm.rrrr: major in the high byte, minor in the next, release in the low word.</summary>
        public static string VerziaSWToString(uint version)
        {
            return string.Format(CultureInfo.InvariantCulture, "v{0:00}.{1:00}.{2:0000}", version >> 24, (version >> 16) & 0xFF, version & 0xFFFF);
        }

        #endregion

        #region SUID

        /*
         * The device keeps a SUID in 14 bytes. The layouts are device facts that the code does not
         * state; these are the choices, used everywhere:
         * - version 1 (PPPP.SS.MM.mm.RRRR) and version 3 (PPPP00OOOOOOOO): the 14 digits as ASCII;
         * - version 2 (PPPP.SS.OOOO.HHHHHHHHHHHH): product, series and order as packed BCD (5 bytes),
         *   then the 6 hardware bytes.
         */

        private static string Digits(string suid)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char c in suid ?? string.Empty)
                if (c != SUID.Separator) sb.Append(c);
            return sb.ToString();
        }

        public static byte[] StringToSUID(string suid)
        {
            return System.Text.Encoding.ASCII.GetBytes(Digits(suid));
        }

        public static byte[] StringToSUID3(string suid)
        {
            return StringToSUID(suid);
        }

        public static string SUIDToString(byte[] suid)
        {
            string digits = NullStringToString(suid);
            if (digits.Length < SUID.MinLength) return digits;
            return string.Join(SUID.Separator.ToString(), new string[] {
                digits.Substring(0, 4), digits.Substring(4, 2), digits.Substring(6, 2), digits.Substring(8, 2), digits.Substring(10, 4) });
        }

        public static string SUID3ToString(byte[] suid)
        {
            return NullStringToString(suid);
        }

        public static byte[] StringToSUID2(string suid)
        {
            string[] values = (suid ?? string.Empty).Split(SUID.Separator);
            string digits = (values.Length > 0 ? values[0].PadLeft(4, '0') : "0000") +
                (values.Length > 1 ? values[1].PadLeft(2, '0') : "00") +
                (values.Length > 2 ? values[2].PadLeft(4, '0') : "0000");
            byte[] result = new byte[11];
            for (int i = 0; i < 5; i++)
                result[i] = (byte)(((digits[2 * i] - '0') << 4) | ((digits[2 * i + 1] - '0') & 0x0F));
            string hardware = values.Length > 3 ? values[3] : string.Empty;
            for (int i = 0; i < 6 && 2 * i + 1 < hardware.Length; i++)
                result[5 + i] = byte.Parse(hardware.Substring(2 * i, 2), NumberStyles.HexNumber);
            return result;
        }

        public static string SUID2ToString(byte[] suid)
        {
            if (suid == null || suid.Length < 11) return string.Empty;
            StringBuilder digits = new StringBuilder();
            for (int i = 0; i < 5; i++)
                digits.AppendFormat("{0}{1}", suid[i] >> 4, suid[i] & 0x0F);
            byte[] hardware = new byte[6];
            Array.Copy(suid, 5, hardware, 0, 6);
            string d = digits.ToString();
            return string.Join(SUID.Separator.ToString(), new string[] { d.Substring(0, 4), d.Substring(4, 2), d.Substring(6, 4), SUID.GetHardwareString(hardware) });
        }

        #endregion

        #region Bit sets

        /// <summary>The captions of the set bits, comma separated; each value of the enum is a bit number.</summary>
        public static string BitsToString(Evrivik.Classes.Enum bits, uint value)
        {
            List<string> names = new List<string>();
            for (int bit = 0; bit < 32; bit++)
                if ((value & (1u << bit)) != 0)
                    names.Add(bits != null ? bits.Values[bit].Caption : bit.ToString(CultureInfo.InvariantCulture));
            return string.Join(", ", names.ToArray());
        }

        /// <summary>Reads BitsToString's text back: captions or bit numbers, comma separated.</summary>
        public static uint StringToBits(Evrivik.Classes.Enum bits, string value)
        {
            uint result = 0;
            foreach (string part in (value ?? string.Empty).Split(','))
            {
                string name = part.Trim();
                if (name.Length == 0) continue;
                int bit = bits != null ? bits.Values.IndexOfCaption(name) : -1;
                if (bit >= 0) bit = bits.Values.At(bit).Value;
                else if (!int.TryParse(name, NumberStyles.Integer, CultureInfo.InvariantCulture, out bit)) continue;
                if (bit >= 0 && bit < 32) result |= 1u << bit;
            }
            return result;
        }

        #endregion

        #region Files and ports

        /// <summary>The named file of a zip archive held in memory; null when the archive holds no such file.</summary>
        public static BinaryBuffer UnzipFile(byte[] zip, string filename)
        {
            using (ZipFile file = ZipFile.Read(new MemoryStream(zip)))
            {
                ZipEntry entry = file[filename];
                if (entry == null) return null;
                MemoryStream stream = new MemoryStream();
                entry.Extract(stream);
                return new BinaryBuffer(stream.ToArray());
            }
        }

        public static string[] GetSerialPortNames(bool sorted)
        {
            string[] names = System.IO.Ports.SerialPort.GetPortNames();
            if (sorted) Array.Sort(names, StringComparer.OrdinalIgnoreCase);
            return names;
        }

        /// <summary>A file dialog filter "description (pattern)|pattern", and "All files (*.*)|*.*" after it where asked.</summary>
        public static string CreateDialogFilter(string description, string pattern, bool showPattern, bool allFiles)
        {
            string filter = (showPattern ? string.Format("{0} ({1})", description, pattern) : description) + "|" + pattern;
            if (allFiles) filter += string.Format("|{0} (*.*)|*.*", Strings.AllFiles);
            return filter;
        }

        /// <summary>Keeps the widths of the grid's columns, by column name, in a settings section.</summary>
        public static void SaveColumnWidths(Settings settings, string section, DataGridView grid)
        {
            foreach (DataGridViewColumn column in grid.Columns)
                settings.SetInteger(section, column.Name, column.Width);
        }

        public static void LoadColumnWidths(Settings settings, string section, DataGridView grid)
        {
            if (settings == null) return;
            foreach (DataGridViewColumn column in grid.Columns)
                column.Width = settings.GetInteger(section, column.Name, column.Width);
        }

        #endregion

        public static class Enum
        {
            /// <summary>The enum value named by text, or defaultValue where the text names none.</summary>
            public static T TryParse<T>(string text, T defaultValue) where T : struct
            {
                T result;
                return System.Enum.TryParse<T>(text, true, out result) && System.Enum.IsDefined(typeof(T), result) ? result : defaultValue;
            }
        }

        public static class ComboBox
        {
            /// <summary>The drop-down width that shows the longest item whole, and not less than the box.</summary>
            public static int GetMinDropDownWidth(System.Windows.Forms.ComboBox combobox)
            {
                int width = combobox.Width;
                foreach (object item in combobox.Items)
                {
                    int w = TextRenderer.MeasureText(combobox.GetItemText(item), combobox.Font).Width + SystemInformation.VerticalScrollBarWidth;
                    if (w > width) width = w;
                }
                return width;
            }
        }

        public static class ToolStrip
        {
            /// <summary>The first item, searched through the drop-downs too, whose Tag equals tag.</summary>
            public static ToolStripItem FindItemByTag(ToolStripItemCollection items, object tag)
            {
                foreach (ToolStripItem item in items)
                {
                    if (object.Equals(item.Tag, tag)) return item;
                    ToolStripDropDownItem dropdown = item as ToolStripDropDownItem;
                    if (dropdown != null && dropdown.HasDropDownItems)
                    {
                        ToolStripItem found = FindItemByTag(dropdown.DropDownItems, tag);
                        if (found != null) return found;
                    }
                }
                return null;
            }
        }
    }
}
