/*
 * Wraps the framework SHA-1 provider to produce hex strings for byte arrays, array ranges,
 * streams, text and files. Each overload clears its provider in a finally block after hashing. The
 * byte-array and text overloads use HexEncoding's default prefix, so they return "0x" followed by
 * 40 hex digits. The stream, range and file overloads return the 40 digits without a prefix.
 */
using System;
using System.IO;
using System.Text;
using System.Security.Cryptography;
using Evrivik.Encoding;

namespace Evrivik.Encryption
{
	public static class SHA1
	{
		public static string Compute(Byte[] buffer)
		{
			SHA1CryptoServiceProvider sha = new SHA1CryptoServiceProvider();

			try
			{
                return HexEncoding.ToString(sha.ComputeHash(buffer));
			}
			finally
			{
				sha.Clear();
			}
		}
        public static string Compute(Stream stream)
        {
            SHA1CryptoServiceProvider sha = new SHA1CryptoServiceProvider();

            try
            {
                return HexEncoding.ToString(sha.ComputeHash(stream), false);
            }
            finally
            {
                sha.Clear();
            }
        }
        public static string Compute(Byte[] buffer, int offset, int count)
        {
            SHA1CryptoServiceProvider sha = new SHA1CryptoServiceProvider();

            try
            {
                return HexEncoding.ToString(sha.ComputeHash(buffer, offset, count), false);
            }
            finally
            {
                sha.Clear();
            }
        }
        public static string Compute(String text)
		{
			// Uses System.Text.Encoding.Default, so for non-ASCII text the result depends on the
			// platform's default encoding.
			return Compute(text, System.Text.Encoding.Default);
		}
		public static string Compute(String text, System.Text.Encoding encoding)
		{
            if (encoding == null)
                throw new ArgumentNullException();

			SHA1CryptoServiceProvider sha = new SHA1CryptoServiceProvider();

			try
			{
                // Goes through the prefixed ToString overload, unlike the stream and range
                // overloads.
                return HexEncoding.ToString(sha.ComputeHash(encoding.GetBytes(text)));
			}
			finally
			{
				sha.Clear();
			}
		}
        public static string ComputeFromFile(String filename)
        {
            FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read);

            try
            {
                return Compute(fs);
            }
            finally
            {
                // The file is closed even when hashing throws.
                fs.Close();
                fs = null;
            }
        }
	}
}
