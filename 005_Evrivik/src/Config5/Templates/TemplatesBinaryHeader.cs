using Evrivik.Classes;
using System;

namespace Evrivik.Config5.Templates
{
    /// <summary>
    /// Manages the Monitoring and Configuration <see cref="ConfigurationTemplate"/> binary serialization header.
    /// </summary>
    public class TemplatesBinaryHeader
    {
        #region Variables
        /// <summary>
        /// Layout of a version 0 header: size byte, version byte, then for monitoring and
        /// configuration each a 16 byte GUID followed by a 16 byte hash, 66 bytes in all.
        /// </summary>
        const int SIZE_SIZE = 1;
        const int SIZE_VERSION = 1;
        const int SIZE_GUID = 16;
        const int SIZE_HASH = 16;

        /// <summary>
        /// Each offset is the previous offset plus the size before it: 0, 1, 2, 2+16=18, 18+16=34,
        /// 34+16=50.
        /// </summary>
        const int OFFSET_SIZE = 0;
        const int OFFSET_VERSION = 1;
        const int OFFSET_MONITORINGTEMPLATE_GUID = 2;
        const int OFFSET_MONITORINGTEMPLATE_HASH = 18;
        const int OFFSET_CONFIGURATIONTEMPLATE_GUID = 34;
        const int OFFSET_CONFIGURATIONTEMPLATE_HASH = 50;

        byte[] mMonitoringTemplateHash;
        byte[] mConfigurationTemplateHash;

        /// <summary>
        /// Empty hash value (all bytes zero).
        /// </summary>
        public static readonly byte[] EmptyHash = new byte[SIZE_HASH];
        #endregion

        #region Constructors
        /// <summary>
        /// Creates a new instance of the <see cref="TemplatesBinaryHeader"/> from the specified <see cref="BinaryBuffer"/> at the specified offset.
        /// <seealso cref="DataOffset"/>
        /// </summary>
        /// <param name="buffer"><see cref="BinaryBuffer"/> containing the header data.</param>
        /// <param name="offset">Offset to the header in the buffer (in bytes from start of the buffer).</param>
        public static TemplatesBinaryHeader FromBuffer(BinaryBuffer buffer, long offset)
        {
            if (buffer == null)
            {
                throw new ArgumentNullException("buffer");
            }
            // The offset must point inside the buffer so the size byte can be read; the later
            // fields are not range checked here.
            if ((offset < 0) || (offset >= buffer.Size))
            {
                throw new ArgumentOutOfRangeException("offset");
            }
            // A size byte of zero marks that no header is present, so null is returned rather than
            // a header.
            if (buffer.GetByte(offset) == 0)
            {
                // No header available.
                return null;
            }

            byte version = buffer.GetByte(offset + OFFSET_VERSION);
            // Only version 0 is understood; any other version also returns null, so callers cannot
            // tell it from a missing header.
            if (version == VERSION_0)
            {
                // The size field is set by the constructor rather than read back from the buffer,
                // so a version 0 header always reports 65.
                return new TemplatesBinaryHeader(version)
                {
                    MonitoringTemplateGuid = new Guid(buffer.GetBlock(offset + OFFSET_MONITORINGTEMPLATE_GUID, SIZE_GUID)),
                    MonitoringTemplateHash = buffer.GetBlock(offset + OFFSET_MONITORINGTEMPLATE_HASH, SIZE_HASH),
                    ConfigurationTemplateGuid = new Guid(buffer.GetBlock(offset + OFFSET_CONFIGURATIONTEMPLATE_GUID, SIZE_GUID)),
                    ConfigurationTemplateHash = buffer.GetBlock(offset + OFFSET_CONFIGURATIONTEMPLATE_HASH, SIZE_HASH)
                };
            }
            return null;
        }
        #endregion
        
        #region Construction
        /// <summary>
        /// Creates a new instance of <see cref="TemplatesBinaryHeader"/> with the <see cref="DEFAULT_VERSION"/>.
        /// </summary>
        public TemplatesBinaryHeader() : this(DEFAULT_VERSION)
        {
        }

        /// <summary>
        /// Creates a new instance of <see cref="TemplatesBinaryHeader"/>.
        /// </summary>
        /// <param name="version">Version number, currently only <see cref="VERSION_0"/> is available.</param>
        public TemplatesBinaryHeader(byte version)
        {
            Version = version;
            if (version == VERSION_0)
            {
                Size = HEADERSIZE_FOR_VERSION_0;
                MonitoringTemplateHash = EmptyHash;
                ConfigurationTemplateHash = EmptyHash;
            }
            else
            {
                // Headers of an unknown version only carry the size byte as payload, so no GUID or
                // hash fields are written.
                Size = SIZE_SIZE;
            }   
        }

        /// <summary>
        /// Gets the size of the header in bytes (excluding the size byte itself (<see cref="DataOffset"/>)).
        /// </summary>
        public byte Size { get; private set; }
        /// <summary>
        /// 1 + 2 * (16 + 16) = 65 bytes after the size byte.
        /// </summary>
        const byte HEADERSIZE_FOR_VERSION_0 = SIZE_VERSION + 2 * (SIZE_GUID + SIZE_HASH);

        /// <summary>
        /// Specifies the version of the binary serialization header.
        /// Currently only <see cref="VERSION_0"/> is available.
        /// </summary>
        public byte Version { get; private set; }

        /// <summary>
        /// Specifies whether or not there is a serialized <see cref="MonitoringTemplate"/>
        /// in the data stream following this header.
        /// </summary>
        public bool ContainsMonitoringTemplate
        {
            get
            {
                // An empty GUID means no monitoring template follows the header.
                return (MonitoringTemplateGuid != Guid.Empty);
            }
        }

        /// <summary>
        /// The Guid of the serialized Monitoring template belonging to the binary serialization data stream.
        /// </summary>
        public Guid MonitoringTemplateGuid { get; set; }

        /// <summary>
        /// The hash code of the serialized Monitoring template belonging to the binary serialization data stream.
        /// </summary>
        public byte[] MonitoringTemplateHash
        {
            get
            {
                return mMonitoringTemplateHash;
            }
            set
            {
                // Hashes must be exactly 16 bytes so they fit the fixed slots of the layout; the
                // array is kept by reference, not copied.
                if (value == null)
                {
                    throw new ArgumentNullException();
                }
                if (value.Length != SIZE_HASH)
                {
                    throw new ArgumentException("Invalid hash length.");
                }
                mMonitoringTemplateHash = value;
            }
        }

        /// <summary>
        /// Specifies whether or not there is a serialized <see cref="ConfigurationTemplate"/>
        /// in the data stream following this header.
        /// </summary>
        public bool ContainsConfigurationTemplate
        {
            get
            {
                return (ConfigurationTemplateGuid != Guid.Empty);
            }
        }

        /// <summary>
        /// The Guid of the serialized Configuration template belonging to the binary serialization data stream.
        /// </summary>
        public Guid ConfigurationTemplateGuid { get; set; }

        /// <summary>
        /// The hash code of the serialized Configuration template belonging to the binary serialization data stream.
        /// </summary>
        public byte[] ConfigurationTemplateHash
        {
            get
            {
                return mConfigurationTemplateHash;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException();
                }
                if (value.Length != SIZE_HASH)
                {
                    throw new ArgumentException("Invalid hash length.");
                }
                mConfigurationTemplateHash = value;
            }
        }

        /// <summary>
        /// The offset of the data stream following the header
        /// (in bytes, relative to the start of the header in the <see cref="BinaryBuffer"/>).
        /// </summary>
        public long DataOffset
        {
            get
            {
                // Skips the size byte plus the header body: 1 + 65 = 66 for version 0.
                return SIZE_SIZE + Size;
            }
        }

        /// <summary>
        /// Default value for the version of the binary serialization header.
        /// Currently only <see cref="VERSION_0"/> is available.
        /// </summary>
        public const byte DEFAULT_VERSION = VERSION_0;

        /// <summary>
        /// Version 0.
        /// </summary>
        public const byte VERSION_0 = 0;

        #endregion

        /// <summary>
        /// Writes the binary serialization header to the specified buffer at the specified offset.
        /// </summary>
        /// <param name="buffer">Buffer to which the header shall be written.</param>
        /// <param name="offset">Offset to the header in the buffer (bytes).</param>
        public void WriteToBuffer(BinaryBuffer buffer, long offset)
        {
            if (buffer == null)
            {
                throw new ArgumentNullException("buffer");
            }
            // Offset may equal the buffer size, unlike FromBuffer; writing past the end then
            // depends on how BinaryBuffer handles it.
            if ((offset < 0) || (offset > buffer.Size))
            {
                throw new ArgumentOutOfRangeException("offset");
            }

            // For version 0 the size byte is 65, never zero, so FromBuffer recognises the header
            // that is written here.
            buffer.SetByte(offset, Size);
            buffer.SetByte(offset + OFFSET_VERSION, Version);

            if (Version == VERSION_0)
            {
                // Version 0

                buffer.SetBlock(offset + OFFSET_MONITORINGTEMPLATE_GUID, MonitoringTemplateGuid.ToByteArray());
                buffer.SetBlock(offset + OFFSET_MONITORINGTEMPLATE_HASH, MonitoringTemplateHash);
                buffer.SetBlock(offset + OFFSET_CONFIGURATIONTEMPLATE_GUID, ConfigurationTemplateGuid.ToByteArray());
                buffer.SetBlock(offset + OFFSET_CONFIGURATIONTEMPLATE_HASH, ConfigurationTemplateHash);
            }
        }
    }
}
