/*
 * Wraps the framework MD5 provider to hash byte arrays, array ranges, streams, text and files.
 * Each ComputeBytes overload returns the raw 16-byte digest, and the matching Compute overload
 * turns it into 32 uppercase hex digits with no "0x" prefix via HexEncoding. Text overloads
 * without an explicit encoding use System.Text.Encoding.Default, so the same string can hash
 * differently where the default encoding differs.
 */
using System;
using System.IO;
using System.Text;
using System.Security.Cryptography;
using Evrivik.Encoding;

namespace Evrivik.Encryption
{
	/// <summary>
	/// Computes MD5 hashes of strings, files and buffers
	/// </summary>
	public static class MD5
	{
		public static byte[] ComputeBytes(byte[] buffer)
		{
            // Each call creates its own provider and disposes it on exit, so calls share no state.
            using (var hash = new MD5CryptoServiceProvider())
			{
				return hash.ComputeHash(buffer);
			}
		}
        public static string Compute(byte[] buffer)
        {
            return HexEncoding.ToString(ComputeBytes(buffer), false);
        }
        public static byte[] ComputeBytes(Stream stream)
        {
            using (var hash = new MD5CryptoServiceProvider())
            {
                // The stream is read from its current position to its end and is not closed here.
                return hash.ComputeHash(stream);
            }
        }
        public static string Compute(Stream stream)
        {
            return HexEncoding.ToString(ComputeBytes(stream), false);
        }
        public static byte[] ComputeBytes(byte[] buffer, int offset, int count)
        {
            using (var hash = new MD5CryptoServiceProvider())
            {
                // Only the count bytes starting at offset are hashed.
                return hash.ComputeHash(buffer, offset, count);
            }
        }
        public static string Compute(byte[] buffer, int offset, int count)
        {
            return HexEncoding.ToString(ComputeBytes(buffer, offset, count), false);
        }
        public static byte[] ComputeBytes(string text)
        {
            return ComputeBytes(text, System.Text.Encoding.Default);
        }
        public static string Compute(string text)
        {
            return Compute(text, System.Text.Encoding.Default);
        }
        public static byte[] ComputeBytes(string text, System.Text.Encoding encoding)
        {
            if (encoding == null)
                throw new ArgumentNullException("encoding");

            using (var hash = new MD5CryptoServiceProvider())
            {
                return hash.ComputeHash(encoding.GetBytes(text));
            }
        }
        public static string Compute(string text, System.Text.Encoding encoding)
        {
            return HexEncoding.ToString(ComputeBytes(text, encoding), false);
        }
        public static byte[] ComputeBytesFromFile(string filename)
        {
            // FileShare.ReadWrite lets the hash proceed even while another handle has the file
            // open for writing. The using block closes the file afterwards.
            using (var reader = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                return ComputeBytes(reader);
            }
        }
        public static string ComputeFromFile(string filename)
        {
            return HexEncoding.ToString(ComputeBytesFromFile(filename), false);
        }
	}
}
