/*
 * Applies a chained XOR to a byte array in place. Encrypt XORs each byte with the previous output
 * byte, starting from 0xA5. Decrypt reverses this by carrying the original input byte forward as
 * the next key, so {0x00, 0x00} becomes {0xA5, 0xA5} and back again.
 */
namespace Evrivik.Encryption
{
    public static class Eldarix
    {
        private const int InitializationKey = 0xA5;
        public static void Encrypt(byte[] data)
        {
            if (data == null)
                return;

            int key = InitializationKey;
            for (int i = 0; i < data.Length; i++)
            {
                data[i] = (byte)((data[i] ^ key) & 0xFF);
                key = data[i];
            }
        }
        public static void Decrypt(byte[] data)
        {
            if (data == null)
                return;

            int key = InitializationKey;
            for (int i = 0; i < data.Length; i++)
            {
                byte tmp = data[i];
                data[i] = (byte)((data[i] ^ key) & 0xFF);
                key = tmp;
            }
        }
    }
}
