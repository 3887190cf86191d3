/*
 * Treats a growable in-memory stream as a byte store addressed by explicit offsets, reading and
 * writing integers, floats, fixed, length-prefixed and zero-terminated strings, and raw or
 * length-prefixed blocks. Every accessor sets the stream position itself, so no position carries
 * over between calls. Numeric values pass through one shared scratch array: a setter has the
 * endian converter fill it and then copies it to the stream, and a getter fills it from the stream
 * and then has the converter decode it. Each typed accessor has an overload taking a converter for
 * that call only; the other uses Converter, little-endian unless changed. Contents load from and
 * save to streams, files and other buffers.
 */
using System;
using System.IO;
using System.Text;
using Evrivik.Conversion;
using Evrivik.Encoding;

namespace Evrivik.Classes
{
	public class BinaryBuffer : IDisposable
	{
		/// <summary>
		/// Smallest length the scratch array may have; CacheSize ignores smaller requests, so the
		/// array always holds the 8 bytes of the widest numeric value.
		/// </summary>
		protected const int MinCacheSize = 32;
		/// <summary>
		/// Holds all the data; Size is its length, and every accessor repositions it before reading
		/// or writing.
		/// </summary>
		private MemoryStream stream;
		private EndianBitConverter converter;

		public BinaryBuffer(): this(null, EndianBitConverter.Little)
		{
		}

		public BinaryBuffer(byte[] buffer): this(buffer, EndianBitConverter.Little)
		{
		}

		/// <summary>
		/// A null array gives a count of 0, and the main constructor then skips the copy and starts
		/// empty.
		/// </summary>
		public BinaryBuffer(byte[] buffer, EndianBitConverter converter): this(buffer, 0, (buffer != null) ? buffer.Length : 0, converter)
		{
		}

		public BinaryBuffer(byte[] buffer, int offset, int count): this(buffer, offset, count, EndianBitConverter.Little)
		{
		}

		// Texts take one byte per character (the ANSI code page on Windows); where the default is
		// multi-byte (UTF-8 under Mono), Latin-1 keeps that layout and every byte value.
		private System.Text.Encoding encoding = System.Text.Encoding.Default.IsSingleByte ? System.Text.Encoding.Default : System.Text.Encoding.GetEncoding(28591);
		/// <summary>
		/// Shared scratch array for the numeric accessors, FillBlock and buffer-to-buffer copies;
		/// each call overwrites its start, so its contents only mean something within a single
		/// call.
		/// </summary>
		private byte[] buffer = new byte[MinCacheSize];

		/// <summary>
		/// Copies the given range into a new stream, so later changes to the caller's array do not
		/// reach this buffer.
		/// </summary>
		public BinaryBuffer(byte[] buffer, int offset, int count, EndianBitConverter converter)
		{
			if (converter == null)
			{
				throw new ArgumentNullException("converter");
			}
			this.stream = new MemoryStream();
			this.converter = converter;
			if (buffer != null)
			{
				this.stream.Write(buffer, offset, count);
			}
		}

		/// <summary>
		/// The source is closed in every case, even when ReadFrom throws, so the caller must not
		/// use it afterwards; ReadFrom rewinds it, so it must be seekable.
		/// </summary>
		public BinaryBuffer(Stream Stream): this(null, EndianBitConverter.Little)
		{
			try
			{
				ReadFrom(Stream);
			}
			finally
			{
				Stream.Close();
			}
		}

		/// <summary>
		/// Opens the file read-only with shared reading; the stream constructor reads it fully and
		/// closes it.
		/// </summary>
		public BinaryBuffer(string FileName): this(new FileStream(FileName, FileMode.Open, FileAccess.Read, FileShare.Read))
		{
		}

		/// <summary>
		/// Setting a smaller value truncates the data; a larger value extends it with zero bytes.
		/// </summary>
		public long Size
		{
			get
			{
				return stream.Length;
			}
			set
			{
				stream.SetLength(value);
			}
		}

		/// <summary>
		/// Array.Resize keeps the existing bytes; a larger size makes FillBlock and WriteTo copy in
		/// bigger chunks.
		/// </summary>
		public int CacheSize
		{
			get
			{
				return buffer.Length;
			}
			set
			{
				if (value>=MinCacheSize && value!=buffer.Length)
				{
					Array.Resize(ref buffer, value);
				}
			}
		}

		public EndianBitConverter Converter
		{
			get
			{
				return converter;
			}
			set
			{
				if (value != null)
				{
					converter = value;
				}
				else
				{
					throw new ArgumentNullException("converter");
				}
			}
		}

		public System.Text.Encoding Encoding
		{
			get
			{
				return encoding;
			}
			set
			{
				if (value != null)
				{
					encoding = value;
				}
				else
				{
					throw new ArgumentNullException("encoding");
				}
			}
		}

		/// <summary>
		/// Reads need an index below Size, but writes also accept index equal to Size, which
		/// appends one byte: with Size 10, setting index 10 makes Size 11.
		/// </summary>
		public byte this[long index]
		{
			get
			{
				if (index >= 0 && index < Size)
				{
					stream.Position = index;
					// In range ReadByte never returns -1, so the mask only narrows the int to a
					// byte.
					return (byte)(stream.ReadByte()&0xFF);
				}
				throw new BufferOutOfRangeException(index, 1);
			}
			
			set
			{
				if (index >= 0 && index <= Size)
				{
					stream.Position = index;
					stream.WriteByte(value);
				}
				else
				{
					throw new BufferOutOfRangeException(index, 1);
				}
			}
		}

		public void Clear()
		{
			this.Size = 0;
			stream.Position = stream.Length;
		}

		/// <summary>
		/// Fills the first count bytes of the scratch array from offset; if fewer remain, it
		/// throws, so GetInt32 at Size minus 2 reads only 2 of the 4 bytes and fails.
		/// </summary>
		protected void ReadInternal(long offset, int count)
		{
			stream.Position = offset;
			if (stream.Read(buffer, 0, count) != count)
			{
				throw new BufferOutOfRangeException(offset, count);
			}
		}

		/// <summary>
		/// Offset may equal the length, which appends; writing past the end grows the stream, while
		/// an offset beyond the end throws with a count of 0.
		/// </summary>
		protected void WriteInternal(long offset, int count)
		{
			if (offset >= 0 && offset <= stream.Length)
			{
				stream.Position = offset;
				stream.Write(buffer, 0, count);
			}
			else
			{
				throw new BufferOutOfRangeException(offset, 0);
			}
		}

		public byte GetByte(long offset)
		{
			return this[offset];
		}

		public void SetByte(long offset, byte value)
		{
			this[offset] = value;
		}

		public UInt16 GetUInt16(long offset)
		{
			return GetUInt16(offset, this.Converter);
		}

		/// <summary>
		/// With a little-endian converter the bytes 0x34 0x12 decode to 0x1234; a big-endian one
		/// gives 0x3412 from the same bytes.
		/// </summary>
		public UInt16 GetUInt16(long offset, EndianBitConverter converter)
		{
			ReadInternal(offset, 2);
			return converter.ToUInt16(buffer, 0);
		}

		public void SetUInt16(long offset, UInt16 value)
		{
			SetUInt16(offset, value, this.Converter);
		}

		/// <summary>
		/// The converter must fill the scratch array before WriteInternal copies it; reversing the
		/// two steps would write whatever the previous call left there.
		/// </summary>
		public void SetUInt16(long offset, UInt16 value, EndianBitConverter converter)
		{
			converter.CopyBytes(value, buffer, 0);
			WriteInternal(offset, 2);
		}

		public Int16 GetInt16(long offset)
		{
			return GetInt16(offset, this.Converter);
		}

		public Int16 GetInt16(long offset, EndianBitConverter converter)
		{
			ReadInternal(offset, 2);
			return converter.ToInt16(buffer, 0);
		}

		public void SetInt16(long offset, Int16 value)
		{
			SetInt16(offset, value, this.Converter);
		}

		public void SetInt16(long offset, Int16 value, EndianBitConverter converter)
		{
			converter.CopyBytes(value, buffer, 0);
			WriteInternal(offset, 2);
		}

		public UInt32 GetUInt32(long offset)
		{
			return GetUInt32(offset, this.Converter);
		}

		public UInt32 GetUInt32(long offset, EndianBitConverter converter)
		{
			ReadInternal(offset, 4);
			return converter.ToUInt32(buffer, 0);
		}

		public void SetUInt32(long offset, UInt32 value)
		{
			SetUInt32(offset, value, this.Converter);
		}

		public void SetUInt32(long offset, UInt32 value, EndianBitConverter converter)
		{
			converter.CopyBytes(value, buffer, 0);
			WriteInternal(offset, 4);
		}

		public Int32 GetInt32(long offset)
		{
			return GetInt32(offset, this.Converter);
		}

		public Int32 GetInt32(long offset, EndianBitConverter converter)
		{
			ReadInternal(offset, 4);
			return converter.ToInt32(buffer, 0);
		}

		public void SetInt32(long offset, Int32 value)
		{
			SetInt32(offset, value, this.Converter);
		}

		public void SetInt32(long offset, Int32 value, EndianBitConverter converter)
		{
			converter.CopyBytes(value, buffer, 0);
			WriteInternal(offset, 4);
		}

		public UInt64 GetUInt64(long offset)
		{
			return GetUInt64(offset, this.Converter);
		}

		public UInt64 GetUInt64(long offset, EndianBitConverter converter)
		{
			ReadInternal(offset, 8);
			return converter.ToUInt64(buffer, 0);
		}

		public void SetUInt64(long offset, UInt64 value)
		{
			SetUInt64(offset, value, this.Converter);
		}

		public void SetUInt64(long offset, UInt64 value, EndianBitConverter converter)
		{
			converter.CopyBytes(value, buffer, 0);
			WriteInternal(offset, 8);
		}

		public Int64 GetInt64(long offset)
		{
			return GetInt64(offset, this.Converter);
		}

		public Int64 GetInt64(long offset, EndianBitConverter converter)
		{
			ReadInternal(offset, 8);
			return converter.ToInt64(buffer, 0);
		}

		public void SetInt64(long offset, Int64 value)
		{
			SetInt64(offset, value, this.Converter);
		}

		public void SetInt64(long offset, Int64 value, EndianBitConverter converter)
		{
			converter.CopyBytes(value, buffer, 0);
			WriteInternal(offset, 8);
		}

		public float GetSingle(long offset)
		{
			return GetSingle(offset, this.Converter);
		}

		public float GetSingle(long offset, EndianBitConverter converter)
		{
			ReadInternal(offset, 4);
			return converter.ToSingle(buffer, 0);
		}

		public void SetSingle(long offset, float value)
		{
			SetSingle(offset, value, this.Converter);
		}

		public void SetSingle(long offset, float value, EndianBitConverter converter)
		{
			converter.CopyBytes(value, buffer, 0);
			WriteInternal(offset, 4);
		}

		public double GetDouble(long offset)
		{
			return GetDouble(offset, this.Converter);
		}

		public double GetDouble(long offset, EndianBitConverter converter)
		{
			ReadInternal(offset, 8);
			return converter.ToDouble(buffer, 0);
		}

		public void SetDouble(long offset, double value)
		{
			SetDouble(offset, value, this.Converter);
		}

		public void SetDouble(long offset, double value, EndianBitConverter converter)
		{
			converter.CopyBytes(value, buffer, 0);
			WriteInternal(offset, 8);
		}

		public byte[] GetBlock(long offset, int count)
		{
			// Clamps to the bytes left after offset: with Size 10, offset 8 and count 5 only 2
			// bytes come back, and an offset at or past the end gives an empty array.
			count = (int)Math.Max(0, Math.Min(count, this.Size - offset));
			// This local array shadows the scratch field, so the scratch contents stay untouched.
			byte[] buffer = new byte[count];
			if (count > 0)
			{
				stream.Position = offset;
				stream.Read(buffer, 0, count);
			}
			return buffer;
		}

		/// <summary>
		/// Copies into the caller's array, limited by both the bytes left in the stream and the
		/// room after blockOffset, and returns how many bytes were copied; a null array returns 0.
		/// </summary>
		public int GetBlock(long offset, int count, byte[] block, int blockOffset)
		{
			if (block == null)
			{
				return 0;
			}
			else
			{
				count = (int)Math.Max(0, Math.Min(Math.Min(this.Size - offset, count), block.Length - blockOffset));
				if (count > 0)
				{
					stream.Position = offset;
					stream.Read(block, blockOffset, count);
				}
				return count;
			}
		}

		public void SetBlock(long offset, byte[] block)
		{
			if (block != null)
			{
				SetBlock(offset, block, 0, block.Length);
			}
		}

		public void SetBlock(long offset, byte[] block, int blockOffset, int blockCount)
		{
			// The position is set even when the block is null, so a null call still moves it.
			stream.Position = offset;
			if (block != null)
			{
				stream.Write(block, blockOffset, blockCount);
			}
		}

		public byte[] GetVarBlock(long offset)
		{
			return GetVarBlock(offset, this.Converter);
		}

		/// <summary>
		/// Layout is a 4-byte length in the converter's byte order followed by that many bytes; a
		/// negative length gives an empty array, and a payload cut short by the end leaves the rest
		/// of the array zero.
		/// </summary>
		public byte[] GetVarBlock(long offset, EndianBitConverter converter)
		{
			ReadInternal(offset, 4);
			int count = Math.Max(0, converter.ToInt32(buffer, 0));
			byte[] block = new byte[count];
			if (count > 0)
			{
				stream.Position = offset + 4;
				stream.Read(block, 0, count);
			}
			return block;
		}

		public void SetVarBlock(long offset, byte[] block)
		{
			SetVarBlock(offset, block, this.Converter);
		}

		public void SetVarBlock(long offset, byte[] block, EndianBitConverter converter)
		{
			SetVarBlock(offset, block, 0, block.Length, converter);
		}

		public void SetVarBlock(long offset, byte[] block, int blockOffset, int blockCount, EndianBitConverter converter)
		{
			// The payload is clamped to the bytes after blockOffset: a 10-byte block with
			// blockOffset 4 and blockCount 100 writes a prefix of 6 and then 6 bytes.
			int count = Math.Max(0, Math.Min(block.Length - blockOffset, blockCount));
			converter.CopyBytes(count, buffer, 0);
			WriteInternal(offset, 4);
			if (count > 0)
			{
				stream.Position = offset + 4;
				stream.Write(block, blockOffset, count);
			}
		}

		/// <summary>
		/// Fills the scratch array with the value and writes it in chunks of its length; with a
		/// 32-byte array and count 70 it writes 32, 32 and 6 bytes, and a count of zero or less
		/// writes nothing.
		/// </summary>
		public void FillBlock(long offset, long count, byte value)
		{
			stream.Position = offset;
			for (int i = 0; i < buffer.Length; i++)
			{
				buffer[i] = value;
			}
			while (count > 0)
			{
				if (count>buffer.Length)
				{
					stream.Write(buffer, 0, buffer.Length);
				}
				else
				{
					stream.Write(buffer, 0, (int)count);
				}
				count -= buffer.Length;
			}
		}

		/// <summary>
		/// Reads exactly count bytes and cuts the decoded text at the first NUL, so a zero-padded
		/// field "AB\0\0" yields "AB"; too few bytes throw.
		/// </summary>
		public string GetString(long offset, int count)
		{
			byte[] buffer = new byte[count];
			stream.Position = offset;
			if (stream.Read(buffer, 0, count) == count)
			{
				string result = this.Encoding.GetString(buffer);
				int index = result.IndexOf('\0');
				if (index>=0)
				{
					result = result.Remove(index);
				}
				return result;
			}
			throw new BufferOutOfRangeException(offset, count);
		}

		public void SetString(long offset, string value)
		{
			// Count equals the text length, so nothing is truncated or padded.
			SetString(offset, value, value.Length);
		}

		/// <summary>
		/// Truncates the text to count characters, writes it, then zero-pads the rest: "ABC" with
		/// count 8 gives 3 text bytes and 5 zeros. Padding starts at the character count, which
		/// matches the bytes written only while the encoding takes one byte per character.
		/// </summary>
		public void SetString(long offset, string value, int count)
		{
			if (value.Length>count)
			{
				value = value.Remove(count);
			}
			if (value.Length>0)
			{
				byte[] buffer = this.Encoding.GetBytes(value);
				stream.Position = offset;
				stream.Write(buffer, 0, buffer.Length);
			}
			FillBlock(offset + value.Length, count - value.Length, 0);
		}

		public string GetVarString(long offset)
		{
			return GetVarString(offset, this.Converter);
		}

		/// <summary>
		/// Layout is a 4-byte length prefix followed by that many bytes, read like a fixed string
		/// and cut at the first NUL.
		/// </summary>
		public string GetVarString(long offset, EndianBitConverter converter)
		{
			ReadInternal(offset, 4);
			int count = converter.ToInt32(buffer, 0);
			return GetString(offset + 4, count);
		}
		
		public void SetVarString(long offset, string value)
		{
			SetVarString(offset, value, this.Converter);
		}

		public void SetVarString(long offset, string value, EndianBitConverter converter)
		{
			// The prefix holds the character count, which SetString also uses as the byte count it
			// writes.
			converter.CopyBytes(value.Length, buffer, 0);
			WriteInternal(offset, 4);
			SetString(offset + 4, value);
		}

		/// <summary>
		/// Scans to the first zero byte and counts it too, so "AB\0" at offset 0 returns "AB" with
		/// count 3. Without a zero byte before the end, count reaches one past the end and
		/// GetString throws.
		/// </summary>
		public string GetNullString(long offset, out long count)
		{
			count = offset;
			while (count < this.Size && GetByte(count)!=0)
			{
				count++;
			}
			count -= offset;
			count++;
			return GetString(offset, (int)count);
		}

		public void SetNullString(long offset, string value)
		{
			// A limit of Int32.MaxValue means any string that fits in a buffer takes the first
			// branch and gets its terminator.
			SetNullString(offset, value, Int32.MaxValue, true);
		}

		public void SetNullString(long offset, string value, int maxLength)
		{
			SetNullString(offset, value, maxLength, false);
		}

		/// <summary>
		/// Shorter text gets one zero byte after it; text at or above maxLength is cut to maxLength
		/// characters with no terminator unless forceNullChar overwrites the last one, so "ABCDE"
		/// with limit 4 becomes "ABCD" or "ABC\0".
		/// </summary>
		public void SetNullString(long offset, string value, int maxLength, bool forceNullChar)
		{
			if (value == null)
			{
				throw new ArgumentNullException("value");
			}
			if (value.Length < maxLength)
			{
				SetString(offset, value);
				SetByte(offset + value.Length, 0);
			}
			else
			{
				SetString(offset, value.Substring(0, maxLength));
				if (forceNullChar)
				{
					SetByte(offset + maxLength - 1, 0);
				}
			}
		}

		/// <summary>
		/// Empties this buffer, rewinds the source to 0 and appends it in 4 KB chunks; the source
		/// is left open at its end.
		/// </summary>
		public void ReadFrom(Stream stream)
		{
			Clear();
			stream.Position = 0;
			byte[] buffer = new byte[4096];
			while (stream.Position < stream.Length)
			{
				int count = (int)Math.Min(buffer.Length, stream.Length - stream.Position);
				stream.Read(buffer, 0, count);
				this.stream.Write(buffer, 0, count);
			}
		}

		public void ReadFrom(string FileName)
		{
			FileStream fs = null;
			try
			{
				fs = new FileStream(FileName, FileMode.Open, FileAccess.Read, FileShare.Read);
				ReadFrom(fs);
			}
			finally
			{
				if (fs != null)
				{
					fs.Close();
					fs = null;
				}
			}
		}

		/// <summary>
		/// FileMode.Create replaces any existing file with exactly the buffer's contents.
		/// </summary>
		public void WriteTo(string FileName)
		{
			FileStream fs = null;
			try
			{
				fs = new FileStream(FileName, FileMode.Create, FileAccess.ReadWrite, FileShare.Read);
				WriteTo(fs);
			}
			finally
			{
				if (fs != null)
				{
					fs.Close();
					fs = null;
				}
			}
		}

		public void WriteTo(Stream stream)
		{
			// MemoryStream.WriteTo writes the entire contents whatever the current position is.
			this.stream.WriteTo(stream);
		}

		/// <summary>
		/// Overwrites the destination from destOffset and extends it as needed; destOffset may
		/// equal the destination's Size, which appends.
		/// </summary>
		public void WriteTo(BinaryBuffer buffer, long destOffset)
		{
			if (buffer.Size >= destOffset)
			{
				buffer.stream.Position = destOffset;
				stream.WriteTo(buffer.stream);
			}
			else
			{
				throw new BufferOutOfRangeException(destOffset, 0);
			}
		}

		/// <summary>
		/// Copies through this buffer's scratch array in CacheSize chunks after clamping the count:
		/// with 32 bytes of scratch and 40 to copy it writes 32 and then 8.
		/// </summary>
		public void WriteTo(BinaryBuffer buffer, long sourceOffset, int sourceCount, long destOffset)
		{
			if (sourceOffset > Size || sourceOffset < 0)
			{
				throw new BufferOutOfRangeException(sourceOffset, sourceCount);
			}
			else
			{
				sourceCount = (int)Math.Max(0, Math.Min(this.Size - sourceOffset, sourceCount));
				if (buffer.Size >= destOffset)
				{
					buffer.stream.Position = destOffset;
					stream.Position = sourceOffset;
					while (sourceCount > 0)
					{
						stream.Read(this.buffer, 0, this.buffer.Length);
						if (sourceCount > this.buffer.Length)
						{
							buffer.stream.Write(this.buffer, 0, this.buffer.Length);
						}
						else
						{
							buffer.stream.Write(this.buffer, 0, sourceCount);
						}
						sourceCount -= this.buffer.Length;
					}
				}
				else
				{
					throw new BufferOutOfRangeException(destOffset, 0);
				}
			}
		}

		public override string ToString()
		{
			// ToArray copies the whole contents, so the hex text covers every byte.
			return HexEncoding.ToString(ToArray());
		}
	
		public byte[] ToArray()
		{
			return stream.ToArray();
		}

		public void Dispose()
		{
			stream.Close();
		}

		public long FindByte(int value)
		{
			return FindByte(value, 0);
		}

		/// <summary>
		/// Values outside 0 to 255 throw; otherwise it scans from startOffset and returns the first
		/// match's offset or -1 once ReadByte reports the end.
		/// </summary>
		public long FindByte(int value, long startOffset)
		{
			if (value<0 || value>0xFF)
			{
				throw new ArgumentException("Incorrect value.");
			}
			stream.Position = startOffset;
			int res = stream.ReadByte();
			while (res>=0 && res!=value)
			{
				res = stream.ReadByte();
			}
			if (res==value)
			{
				// ReadByte has already moved one past the match, hence the minus one.
				return stream.Position - 1;
			}
			else
			{
				return -1;
			}
		}
	}
}
