/*
 * Reports an out-of-range BinaryBuffer access, carrying the requested offset and byte count both
 * in the message and in the Offset and Count properties; a count of 0 marks checks where only the
 * offset was tested.
 */
using System;

namespace Evrivik.Classes
{
	public class BufferOutOfRangeException : Exception
	{
		private long offset;
		private long count;

		public BufferOutOfRangeException(long offset, long count):
			base(GetMessage(offset, count))
		{
			this.offset = offset;
			this.count = count;
		}

		public BufferOutOfRangeException(long offset, long count, Exception innerException):
			base(GetMessage(offset, count), innerException)
		{
			this.offset = offset;
			this.count = count;
		}

		public long Offset
		{
			get
			{
				return offset;
			}
		}

		public long Count
		{
			get
			{
				return count;
			}
		}

		/// <summary>
		/// Static so the constructors can build the message in their base call, before any field is
		/// set.
		/// </summary>
		protected static string GetMessage(long offset, long count)
		{
			return string.Format("BinaryBuffer out of range [offset={0}, count={1}] exception", offset, count);
		}
	}
}
