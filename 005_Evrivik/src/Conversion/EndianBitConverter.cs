/*
 * Reads and writes 16-, 32- and 64-bit integers and floats in a byte order fixed by the subclass.
 * Every method goes through Read or Write, which move one byte at a time between a ulong and the
 * array and ask Position where byte number i lives; the two sealed subclasses differ only in that
 * mapping. Floating-point values travel as their integer bit patterns.
 */
using System;

namespace Evrivik.Conversion
{
    /// <summary>
    /// Converts numbers to and from bytes in a chosen byte order: Little stores 0x1234 as 34 12,
    /// Big as 12 34.
    /// </summary>
    public abstract class EndianBitConverter
    {
        /// <summary>
        /// Shared instances; they keep no fields, so one instance of each order is enough.
        /// </summary>
        public static readonly EndianBitConverter Little = new LittleEndianBitConverter();
        public static readonly EndianBitConverter Big = new BigEndianBitConverter();


        /// <summary>Index within a value of count bytes at which its byte number i (from the least significant) is stored.</summary>
        protected abstract int Position(int i, int count);

        /// <summary>
        /// Byte i, counted from the least significant, is shifted left 8*i bits and ORed in. Big,
        /// count 2, bytes 12 34: i 0 reads index 1, giving 0x34; i 1 reads index 0, giving 0x1200;
        /// the result is 0x1234.
        /// </summary>
        private ulong Read(byte[] value, int startIndex, int count)
        {
            if (value == null) throw new ArgumentNullException("value");
            // The range from startIndex to startIndex+count-1 must lie inside the array.
            if (startIndex < 0 || startIndex + count > value.Length) throw new ArgumentOutOfRangeException("startIndex");
            ulong result = 0;
            for (int i = 0; i < count; i++)
                result |= (ulong)value[startIndex + Position(i, count)] << (8 * i);
            return result;
        }

        private void Write(ulong value, int count, byte[] buffer, int index)
        {
            if (buffer == null) throw new ArgumentNullException("buffer");
            if (index < 0 || index + count > buffer.Length) throw new ArgumentOutOfRangeException("index");
            for (int i = 0; i < count; i++)
                buffer[index + Position(i, count)] = (byte)(value >> (8 * i));
        }

        private byte[] Bytes(ulong value, int count)
        {
            byte[] result = new byte[count];
            Write(value, count, result, 0);
            return result;
        }

        /// <summary>
        /// The narrowing casts keep the low bits, so Little FF FF gives -1 for ToInt16 and 65535
        /// for ToUInt16.
        /// </summary>
        public short ToInt16(byte[] value, int startIndex) { return (short)Read(value, startIndex, 2); }
        public ushort ToUInt16(byte[] value, int startIndex) { return (ushort)Read(value, startIndex, 2); }
        public int ToInt32(byte[] value, int startIndex) { return (int)Read(value, startIndex, 4); }
        public uint ToUInt32(byte[] value, int startIndex) { return (uint)Read(value, startIndex, 4); }
        public long ToInt64(byte[] value, int startIndex) { return (long)Read(value, startIndex, 8); }
        public ulong ToUInt64(byte[] value, int startIndex) { return Read(value, startIndex, 8); }
        /// <summary>
        /// The four bytes are read as an int in the chosen order and then reinterpreted as a float
        /// through the machine's own order, which GetBytes(int) and ToSingle share, so only the bit
        /// pattern matters.
        /// </summary>
        public float ToSingle(byte[] value, int startIndex) { return BitConverter.ToSingle(BitConverter.GetBytes(ToInt32(value, startIndex)), 0); }
        public double ToDouble(byte[] value, int startIndex) { return BitConverter.Int64BitsToDouble(ToInt64(value, startIndex)); }

        public byte[] GetBytes(short value) { return Bytes((ulong)value, 2); }
        public byte[] GetBytes(ushort value) { return Bytes(value, 2); }
        public byte[] GetBytes(int value) { return Bytes((ulong)value, 4); }
        public byte[] GetBytes(uint value) { return Bytes(value, 4); }
        public byte[] GetBytes(long value) { return Bytes((ulong)value, 8); }
        public byte[] GetBytes(ulong value) { return Bytes(value, 8); }
        /// <summary>
        /// 1.0f has bits 0x3F800000, so Big gives 3F 80 00 00 and Little gives 00 00 80 3F.
        /// </summary>
        public byte[] GetBytes(float value) { return GetBytes(BitConverter.ToInt32(BitConverter.GetBytes(value), 0)); }
        public byte[] GetBytes(double value) { return GetBytes(BitConverter.DoubleToInt64Bits(value)); }

        /// <summary>
        /// These write into a caller's buffer and throw ArgumentOutOfRangeException when it lacks
        /// room at index.
        /// </summary>
        public void CopyBytes(short value, byte[] buffer, int index) { Write((ulong)value, 2, buffer, index); }
        public void CopyBytes(ushort value, byte[] buffer, int index) { Write(value, 2, buffer, index); }
        public void CopyBytes(int value, byte[] buffer, int index) { Write((ulong)value, 4, buffer, index); }
        public void CopyBytes(uint value, byte[] buffer, int index) { Write(value, 4, buffer, index); }
        public void CopyBytes(long value, byte[] buffer, int index) { Write((ulong)value, 8, buffer, index); }
        public void CopyBytes(ulong value, byte[] buffer, int index) { Write(value, 8, buffer, index); }
        public void CopyBytes(float value, byte[] buffer, int index) { CopyBytes(BitConverter.ToInt32(BitConverter.GetBytes(value), 0), buffer, index); }
        public void CopyBytes(double value, byte[] buffer, int index) { CopyBytes(BitConverter.DoubleToInt64Bits(value), buffer, index); }
    }

    public sealed class LittleEndianBitConverter : EndianBitConverter
    {
        protected override int Position(int i, int count) { return i; }
    }

    public sealed class BigEndianBitConverter : EndianBitConverter
    {
        /// <summary>
        /// Most significant byte first: with count 4, byte 0 goes to index 3.
        /// </summary>
        protected override int Position(int i, int count) { return count - 1 - i; }
    }
}
