/*
 * Converts byte arrays to hexadecimal text and parses hexadecimal text back into bytes. The
 * ToString overloads all funnel into the offset/count form, which writes two uppercase digits per
 * byte with an optional "0x" prefix. The ToBytes overloads strip that prefix, collect hex digits
 * in pairs and turn each pair into a byte with HexToByte.
 */
using System;
using System.IO;
using System.Text;

namespace Evrivik.Encoding
{
	/// <summary>
	/// Provides a conversion routines from binary to hexadecimal form and back.
	/// </summary>
	public static class HexEncoding
	{
		public const string StringPrefix = "0x";

		public static string ToString(byte[] data)
		{
			return ToString(data, true);
		}
        public static string ToString(byte[] data, bool usePrefix)
        {
            if (data != null)
                return ToString(data, 0, data.Length, usePrefix);
            else
                return string.Empty;
        }
        public static string ToString(byte[] data, long offset, long count)
        {
            return ToString(data, offset, count, true);
        }
        public static string ToString(byte[] data, long offset, long count, bool usePrefix)
        {
            if (data == null)
                return string.Empty;

            string prefix = (usePrefix) ? StringPrefix : string.Empty;
            // Capacity is sized from count. The loop bound clamps to the end of the array, so an
            // overlong count just stops early. For example, {0x0A, 0xFF} with the prefix gives
            // "0x0AFF".
            StringBuilder sb = new StringBuilder(prefix, (int)Math.Max(0, count) * 2 + prefix.Length);

            for (long i = offset; i < Math.Min(offset + count, data.Length); i++)
            {
                sb.Append(data[i].ToString("X2"));
            }

            return sb.ToString();
        }
		public static byte[] ToBytes(string data)
		{
			return ToBytes(data, true);
		}
		public static byte[] ToBytes(string data, bool ignoreInvalidCharacters)
		{
            if (data == null)
                return null;

            data = data.Trim();

            // After trimming, a single leading "0x" or "0X" is removed, compared without regard to
            // case.
            if (StringPrefix.Length > 0 && data.Length >= StringPrefix.Length)
            {
                if ((string.Compare(data.Substring(0, StringPrefix.Length), StringPrefix, true) == 0))
                    data = data.Substring(StringPrefix.Length);
            }


			string s = "";
			MemoryStream ms = new MemoryStream(data.Length / 2);

			try
			{
                // Digits are paired and non-hex characters are skipped by default, so "0A ff"
                // yields {0x0A, 0xFF}. An odd final digit stays in s and is never written.
                for (int i = 0; i < data.Length; i++)
				{
					if (IsHexDigit(data[i]))
					{
						s += data[i].ToString();
						if (s.Length == 2)
						{
							ms.WriteByte(HexToByte(s));
							s = "";
						}
					}
					else
					{
                        // With ignoreInvalidCharacters false, any separator or stray character
                        // throws.
                        if (!ignoreInvalidCharacters)
                            throw new System.ArgumentException("Argument data contains some invalid characters!");
					}
				}

				return ms.ToArray();
			}
			finally
			{
				ms.Close();
			}
		}
		public static bool IsHexDigit(char ch)
		{
			return ("0123456789ABCDEFabcdef".IndexOf(ch) >= 0);
		}
		public static byte HexToByte(string hex)
		{
			if (hex == null)
				throw new ArgumentNullException("Argument hex cannot be null.");
			if (hex.Length > 2 || hex.Length <= 0)
				throw new ArgumentException("Argument hex must be 1 or 2 characters long");

			return Byte.Parse(hex, System.Globalization.NumberStyles.HexNumber);
		}
	}
}
