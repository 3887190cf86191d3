/*
 * Decodes fixed-size binary records from a BinaryBuffer holding a .ara or .arc archive. The
 * constructor picks a per-type byte layout. Count divides the buffer size by the record size, and
 * GetRecord decodes the record starting at index × RecordSize into an ArchiveRecord using those
 * offsets. An ARA value is read as a single-precision float, while in ARC a leading type byte
 * selects how the following bytes are read. GetTypeFromFileName maps a file extension to the
 * ArchiveType that the constructor expects.
 */
using System;
using System.IO;
using Evrivik.Classes;

namespace Evrivik.Devices
{
    /// <summary>
    /// The offsets are relative to the start of each record and are fixed once construction
    /// finishes.
    /// </summary>
    public class Archive
    {
        public const string ARAFileExtension = ".ara";
        public const string ARCFileExtension = ".arc";

        private BinaryBuffer buffer;
        private ArchiveType type;
        private int recordSize;

        private int offsetObjectAddress;
        private int offsetDataPointAddress;
        private int offsetDateTime;
        private int offsetValue;
        private int offsetState;
        private int offsetInternalState;

        public Archive(BinaryBuffer buffer, ArchiveType type)
        {
            if (buffer == null)
                throw new ArgumentNullException("Buffer is null.");
                
            this.buffer = buffer;
            this.type = type;

            switch (this.Type)
            {
                // ARA records are 16 bytes. The 4-byte float value sits between the timestamp and
                // the state, and the 2-byte internal state fills the last two bytes.
                case ArchiveType.ARA:
                    offsetObjectAddress = 0x00;
                    offsetDataPointAddress = 0x02;
                    offsetDateTime = 0x04;
                    offsetValue = 0x08;
                    offsetState = 0x0C;
                    offsetInternalState = 0x0E;
                    recordSize = 0x10;
                    break;

                // ARC records are 21 bytes, with the state placed before the value. The value
                // field is a type byte at 0x0A followed by up to 8 payload bytes (0x0B to 0x12),
                // which leaves 0x13 and 0x14 for the internal state.
                case ArchiveType.ARC:
                    offsetObjectAddress = 0x00;
                    offsetDataPointAddress = 0x02;
                    offsetDateTime = 0x04;
                    offsetState = 0x08;
                    offsetValue = 0x0A;
                    offsetInternalState = 0x13;
                    recordSize = 0x15;
                    break;
                // Unknown types get -1 for every field. That makes Count return 0, so GetRecord
                // rejects every index.
                default:
                    offsetObjectAddress = -1;
                    offsetDataPointAddress = -1;
                    offsetDateTime = -1;
                    offsetValue = -1;
                    offsetState = -1;
                    offsetInternalState = -1;
                    recordSize = -1;
                    break;
            }
        }

        public ArchiveType Type
        {
            get { return type; }
        }
        public int RecordSize
        {
            get { return recordSize; }
        }
        public int Count
        {
            get
            {
                // Integer division drops a trailing partial record. For example, a 50-byte ARA
                // buffer gives 50 / 16 = 3 records.
                if (this.RecordSize > 0)
                    return (int)(buffer.Size / this.RecordSize);
                else
                    return 0;
            }
        }
        protected int OffsetObjectAddress
        {
            get { return offsetObjectAddress; }
        }
        protected int OffsetDataPointAddress
        {
            get { return offsetDataPointAddress; }
        }
        protected int OffsetDateTime
        {
            get { return offsetDateTime; }
        }
        protected int OffsetValue
        {
            get { return offsetValue; }
        }
        protected int OffsetState
        {
            get { return offsetState; }
        }
        protected int OffsetInternalState
        {
            get { return offsetInternalState; }
        }

        public ArchiveRecord GetRecord(int index)
        {
            if (index < 0 || index >= this.Count)
                throw new ArgumentOutOfRangeException(string.Format("Index {0} is out of range.", index));

            ArchiveRecord record = new ArchiveRecord();

            // For example, ARC record 2 starts at 2 × 21 = 42, so its state is read from byte 42 +
            // 8 = 50.
            long offset = index * this.RecordSize;

            record.ObjectAddress = buffer.GetUInt16(offset + this.OffsetObjectAddress);
            record.DatapointAddress = buffer.GetUInt16(offset + this.OffsetDataPointAddress);
            record.DateTime = Evrivik.Utils.EvrivikTimeToDateTime(buffer.GetUInt32(offset + this.OffsetDateTime));

            switch (this.Type)
            {
                case ArchiveType.ARA:
                    record.Value = buffer.GetSingle(offset + this.OffsetValue);
                    break;

                case ArchiveType.ARC:
                    // The type byte sets the payload width: 4 reads a float, 2 reads one byte, and
                    // 7 reads an unsigned 64-bit integer, all starting just after the type byte.
                    // Any other code yields NaN.
                    uint type = buffer.GetByte(offset + this.OffsetValue);
                    switch (type)
                    {
                        case 4:
                            record.Value = buffer.GetSingle(offset + this.OffsetValue + 1);
                            break;

                        case 2:
                            record.Value = buffer.GetByte(offset + this.OffsetValue + 1);
                            break;

                        case 7:
                            record.Value = buffer.GetUInt64(offset + this.OffsetValue + 1);
                            break;
                        default:
                            record.Value = double.NaN;
                            break;
                    }
                    break;
            }

            record.State = buffer.GetUInt16(offset + this.OffsetState);
            record.InternalState = buffer.GetUInt16(offset + this.OffsetInternalState);

            return record;
        }

        /// <summary>
        /// The comparison ignores case and includes the dot, so "log.ARC" maps to ARC, while a name
        /// with no extension gives Unknown.
        /// </summary>
        public static ArchiveType GetTypeFromFileName(string filename)
        {
            string ext = Path.GetExtension(filename);

            if (ext.Equals(ARAFileExtension, StringComparison.CurrentCultureIgnoreCase))
                return ArchiveType.ARA;

            if (ext.Equals(ARCFileExtension, StringComparison.CurrentCultureIgnoreCase))
                return ArchiveType.ARC;

            return ArchiveType.Unknown;
        }
    }

    /// <summary>
    /// Holds one decoded record. Its setters are protected internal, so only this assembly or
    /// derived classes fill it in.
    /// </summary>
    public class ArchiveRecord
    {        
        public ArchiveRecord() { }

        private uint objectAddress;
        private uint datapointAddress;
        private DateTime datetime;
        private object value;
        private uint state;
        private uint internalState;        

        public uint ObjectAddress
        {
            get { return objectAddress; }
            protected internal set { objectAddress = value; }
        }
        public uint DatapointAddress
        {
            get { return datapointAddress; }
            protected internal set { datapointAddress = value; }
        }
        public DateTime DateTime
        {
            get { return datetime; }
            protected internal set { datetime = value; }
        }
        /// <summary>
        /// Typed as object because the boxed value depends on which reader the archive type and ARC
        /// type byte selected.
        /// </summary>
        public virtual object Value
        {
            get { return value; }
            protected internal set { this.value = value; }
        }
        public uint State
        {
            get { return state; }
            protected internal set { state = value; }
        }
        public uint InternalState
        {
            get { return internalState; }
            protected internal set { internalState = value; }
        }
        
    }
}
