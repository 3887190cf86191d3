/*
 * Maps a string to a fixed-length code whose characters all lie in A to P, by feeding its bytes
 * through a small running key.
 */
using System;
using System.Text;

namespace Evrivik.Encryption
{
    /// <summary>
    /// Class providing keyless encryption of a string
    /// </summary>
    public static class UkiHash
    {
        public const Int32 DefaultUkiLength = 16;
        public const Int32 DefaultEldarixLength = 8;

        public static string Encrypt(string text)
        {
            return Encrypt(text, DefaultUkiLength);
        }
        public static string Encrypt(string text, Int32 length)
        {
            if (text == null)
                throw new ArgumentNullException("Text is null.");
            if (length <= 0)
                throw new ArgumentException("Length must be greater than 0.");

            // The extra character makes every byte of text get read before a zero is injected. The
            // extra byte itself is never read, because nCounter resets once it reaches
            // buffer.Length. The text bytes then repeat, separated by zeros, until length
            // characters are produced.
            byte[] buffer = System.Text.Encoding.Default.GetBytes(text + "x"); //Some magical character :)

            byte[] chars = new byte[length];
            chars[0] = 0;

            int nCounter = 1;
            int c = 0;
            int nKey = 7;

            for (int i = 0; i < length; i++)
            {
                if (nCounter == buffer.Length)
                {
                    c = 0;
                    nCounter = 1;
                }
                else
                {
                    c = buffer[nCounter - 1];
                    nCounter++;
                }

                // Each byte splits into a low part n and a high part div. The output is 65 + (nKey
                // ^ n), and because nKey stays within 0 to 14 and n within 0 to 15, every output
                // character is A to P. For example, empty text feeds only zeros, so nKey stays 7
                // and the result is 16 'H' characters.
                int n = c % DefaultUkiLength;

                int xor = (nKey ^ n);

                nKey = (nKey + n) % 13;

                int div = c / DefaultUkiLength;
                nKey = (nKey + div) % 15;

                chars[i] = (byte)(65 + xor);
            }

            return System.Text.Encoding.Default.GetString(chars);
        }
    }
}
