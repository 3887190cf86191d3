using System;
using System.IO;
using Evrivik.Classes;

namespace Evrivik.CRC
{
    /// <summary>
    /// The 16-bit CRC of the device's frames and records. The variant is a device fact that the code
    /// does not state; this is the one place that chooses it: CRC-16/MODBUS (polynomial 0x8005 reflected
    /// as 0xA001, initial value 0xFFFF, no final XOR). The device stand-in uses this same class.
    /// </summary>
    public static class CRC16
    {
        private const ushort Polynomial = 0xA001;
        private const ushort InitialValue = 0xFFFF;

        private static ushort Update(ushort crc, byte b)
        {
            crc ^= b;
            for (int bit = 0; bit < 8; bit++)
                crc = (ushort)(((crc & 1) != 0) ? (crc >> 1) ^ Polynomial : crc >> 1);
            return crc;
        }

        /// <summary>CRC of count bytes of the buffer from offset; a count past the end of the buffer stops at the end.</summary>
        public static ushort Get(BinaryBuffer buffer, long offset, long count)
        {
            byte[] block = buffer.GetBlock(offset, (int)count);
            return Get(block, 0, block.Length);
        }

        /// <summary>
        /// CRC of count bytes of the stream from offset; a count past the end of the stream stops at
        /// the end. The stream's position is kept.
        /// </summary>
        public static ushort Get(Stream stream, long offset, long count)
        {
            long position = stream.Position;
            try
            {
                count = Math.Max(0, Math.Min(count, stream.Length - offset));
                byte[] data = new byte[count];
                stream.Position = offset;
                int read = 0;
                while (read < count)
                {
                    int n = stream.Read(data, read, (int)count - read);
                    if (n <= 0) break;
                    read += n;
                }
                return Get(data, 0, read);
            }
            finally
            {
                stream.Position = position;
            }
        }

        /// <summary>CRC of count bytes of the array from offset.</summary>
        public static ushort Get(byte[] data, int offset, int count)
        {
            ushort crc = InitialValue;
            for (int i = offset; i < offset + count; i++)
                crc = Update(crc, data[i]);
            return crc;
        }
    }
}
