namespace Evrivik.Protocols {

  using System;
  using System.IO;

  using Evrivik.CRC;

  /// <summary>
  /// Layer-2 frame: optional preamble, Sync, Control, a 1- or 2-byte Length, optional layer-2 and
  /// layer-3 headers, payload, then a CRC16. Headers are built lazily and cached until a field they
  /// depend on changes.
  /// </summary>
  public class PacketL2 : IPacket {

    public const byte Sync = 0xA5;

    /// <summary>
    /// Control byte layout: bits 7-6 are length flags, bits 5-3 the layer-2 header type, bits 2-0
    /// the layer-3 header type.
    /// </summary>
    public const byte CTR_Length = 0xC0;
    public const byte CTR_LenPresent = 0x80;  // Always
    public const byte CTR_Len2B      = 0x40;

    public const byte CTR_Layer2 = 0x38;
    public const byte CTR_L2_None     = 0x10;
    public const byte CTR_L2_LongUNI  = 0x30;

    public const byte CTR_Layer3 = 0x07;
    public const byte CTR_L3_None    = 0x00;
    public const byte CTR_L3_LongSSP = 0x05;

    public const bool DefaultUsePreamble = false;
    public const uint DefaultPreambleLength = 2;
    public const byte DefaultPreambleByte = 0x0F;

    public const byte DefaultMaxLengthSize = 1;

    public const byte SyncSize = 1;
    public const byte ControlSize = 1;
    public const byte CRCSize = 2;

    public const byte Protocol2_ACK = 0x00;
    public const byte Protocol2_SEARCH_Request  = 0x03;
    public const byte Protocol2_SEARCH_Response = 0x04;
    public const byte Protocol2_SSP = 0x05;
    public const byte Protocol2_RFi_Settings = 0x06;

    public const byte Protocol3_None = 0x00;

    public const uint Address_Self      = 0x00000000;
    public const uint Address_Broadcast = 0x0000FFFF;

    public static string Layer2ProtocolToString(int protocol) {
      switch (protocol) {
        case Protocol2_ACK        : return "ACK";
        case Protocol2_SEARCH_Request: return "SEARCH_REQ";
        case Protocol2_SEARCH_Response: return "SEARCH_RES";
        case Protocol2_SSP        : return "SSP";
        case Protocol2_RFi_Settings    : return "RFi";
        // Unknown codes fall back to their decimal value.
        default                   : return protocol.ToString();
      }
    }

    // Client use preamble ?
    private bool usePreamble = PacketL2.DefaultUsePreamble;
    // Preamble length
    private uint preambleLength = PacketL2.DefaultPreambleLength;
    // Preamble byte
    private byte preambleByte = PacketL2.DefaultPreambleByte;

    // Control
    private byte control;

    // Data (nullable)
    private byte[] data;

    private ushort receivedCrc16;
    private ushort computedCrc16;

    // Time received
    private DateTime timestamp = DateTime.Now;

    private byte[] layer2header;
    private byte[] layer3header;

    private uint destinationPhysicalAddress;
    private uint sourcePhysicalAddress;

    private int layer2protocol = Protocol2_SSP;

    private uint destinationLogicalAddress;
    private uint sourceLogicalAddress;

    private int layer3protocol = Protocol3_None;

    private bool refreshLayer2Header = true;
    private bool refreshLayer3Header = true;

    /// <summary>
    /// Default Control is 0x90: length present, 1-byte length, no layer-2 header, and 0x00 in the
    /// layer-3 bits (no layer-3 header).
    /// </summary>
    public PacketL2() {
      this.control = (byte)(
        CTR_LenPresent | CTR_L2_None
      );
    }

    public byte Control {
      get { return this.control; }
      // Both caches are dropped because the header type bits live in Control. Assigning the same
      // value keeps them.
      set { 
        if (this.control != value) {
          this.control = value;
          this.refreshLayer2Header = true;
          this.refreshLayer3Header = true;
        }
      }
    }

    /// <summary>
    /// Gets the length of the layer2 and layer3 header(s) and the payload 
    /// of this message.
    /// 
    /// This field is read only. It is automatically calculated when the packer
    /// is built.
    /// </summary>
    public uint Length {
      // Counts only headers and payload, not Sync, Control, the Length field or the CRC. With
      // LongUNI (5 bytes), LongSSP (4 bytes) and 10 payload bytes this is 19. Reading it builds
      // both headers, so it throws for an unsupported header type.
      get {
        return (uint)(this.Layer2HeaderLength + this.Layer3HeaderLength + this.DataLength);
      }
    }

    /// <summary>
    /// Gets the maximum packet length.
    /// </summary>
    public uint MaxLength {
      // A 1-byte length gives 0xFB - 1 = 250 and a 2-byte length gives 0xFFFB - 2 = 65529. The
      // LengthSize getter only returns 1 or 2, so the default case is not reached from it.
      get {
        switch (LengthSize) {
          case 1: return 0xfb - LengthSize;
          case 2: return 0xfffb - LengthSize;
          default: {
            throw new ConnectionException(string.Format("Invalid LengthSize = {0}", LengthSize));
          }
        }
      }
    }

    public uint LengthSize {
      get {
        return ((this.Control & CTR_Len2B) == CTR_Len2B ? 2u : 1u);
      }
      // Writes the field directly because the Len2B bit changes neither header, so the caches stay
      // valid. Other values throw and leave Control unchanged.
      set {
        if (value == 1) {
          this.control = (byte)(this.Control & ~CTR_Len2B);
        } else if (value == 2) {
          this.control = (byte)(this.Control | CTR_Len2B);
        } else {
          throw new ConnectionException(string.Format("Invalid LengthSize = {0}", value));
        }
      }
    }

    /// <summary>
    /// Gets a value indicating if the CTR_Layer2 mask selects a valid 
    /// Layer 2 header type.
    /// </summary>
    public bool IsLayer2Header {
      // The layer-2 "none" code is 0x10, not zero. Zero or any other unsupported value in the 0x38
      // bits reports true here, and Layer2Header then throws NotSupportedException.
      get {
        return ((this.Control & CTR_Layer2) != CTR_L2_None);
      }
    }

    /// <summary>
    /// Gets or sets the Layer2HeaderType.
    /// 
    /// This property is used to discover the structure of the Layer 2 
    /// header and change it.
    /// </summary>
    public byte Layer2HeaderType {
      get {
        return (byte)(this.Control & CTR_Layer2);
      }
      set {
        // Bits of value outside 0x38 are ignored and the rest of Control is kept. Going through
        // Control invalidates the caches.
        this.Control = (byte)((this.Control & ~CTR_Layer2) | (value & CTR_Layer2));
      }
    }

    public uint Layer2HeaderLength {
      get {
        return (uint)(this.Layer2Header != null ? this.Layer2Header.Length : 0);
      }
    }

    public byte[] Layer2Header {
      get {
        // Rebuilt only after a dependent field changed; until then every caller gets the same
        // array instance. LongUNI is 5 bytes: 16-bit destination, 16-bit source and the low byte
        // of Layer2Protocol, little-endian. Parse assumes this exact size, so the two must change
        // together.
        if (this.refreshLayer2Header) {
          using (var writer = new BinaryWriter(new MemoryStream())) {
            switch (this.Layer2HeaderType) {
              case CTR_L2_None: {
                break;
              }
              case CTR_L2_LongUNI: {
                writer.Write(Convert.ToUInt16(this.DestinationPhysicalAddress & 0xffff));
                writer.Write(Convert.ToUInt16(this.SourcePhysicalAddress & 0xffff));
                writer.Write(Convert.ToByte(this.Layer2Protocol & 0xff));
                break;
              }
              default: {
                throw new NotSupportedException(string.Format("Unsupported Layer2HeaderType: {0}", this.Layer2HeaderType));
              }
            }
            this.layer2header = (writer.BaseStream as MemoryStream).ToArray();
            this.refreshLayer2Header = false;
          }
        }
        return this.layer2header;
      }
    }

    /// <summary>
    /// Gets or sets the Destination Physical Address used in LAYER2_LongUNI
    /// Layer 2 Header.
    /// Set it to ADDRESS_BROADCAST if this packet is a broadcast.
    /// </summary>
    public uint DestinationPhysicalAddress {
      get { return this.destinationPhysicalAddress; }
      // Only the low 16 bits reach the wire, e.g. 0x12345 is sent as 0x2345. Address_Broadcast
      // (0xFFFF) fits.
      set { 
        this.destinationPhysicalAddress = value;
        this.refreshLayer2Header = true;
      }
    }

    /// <summary>
    /// Gets or sets the Source Physical Address used in LAYER2_LongUNI 
    /// Layer 2 Header.
    /// </summary>
    public uint SourcePhysicalAddress {
      get { return this.sourcePhysicalAddress; }
      set { 
        this.sourcePhysicalAddress = value;
        this.refreshLayer2Header = true;
      }
    }

    /// <summary>
    /// Gets or sets the Layer2Protocol value used in LAYER2_LongUNI Layer 2 
    /// Header.
    /// </summary>
    public int Layer2Protocol {
      get { return this.layer2protocol; }
      set {
        this.layer2protocol = value;
        this.refreshLayer2Header = true;
      }
    }

    /// <summary>
    /// Gets a value indicating if the CTR_Layer3 mask selects a valid 
    /// Layer 3 header type.
    /// </summary>
    public bool IsLayer3Header {
      get {
        return ((this.Control & CTR_Layer3) != CTR_L3_None);
      }
    }

    /// <summary>
    /// Gets or sets the Layer3HeaderType.
    /// 
    /// This property is used to discover the structure of the Layer 3 
    /// header and change it.
    /// </summary>
    public byte Layer3HeaderType {
      get {
        return (byte)(this.Control & CTR_Layer3);
      }
      set {
        this.Control = (byte)((this.Control & ~CTR_Layer3) | (value & CTR_Layer3));
      }
    }

    public uint Layer3HeaderLength {
      get {
        return (uint)(this.Layer3Header != null ? this.Layer3Header.Length : 0);
      }
    }

    public byte[] Layer3Header {
      get {
        // LongSSP is 4 bytes: the low 16 bits of the destination, then of the source logical
        // address. Parse expects exactly 4.
        if (this.refreshLayer3Header) {
          using (var writer = new BinaryWriter(new MemoryStream())) {
            switch (this.Layer3HeaderType) {
              case CTR_L3_None    : {
                break;
              }
              case CTR_L3_LongSSP : {
                writer.Write(Convert.ToUInt16(this.DestinationLogicalAddress & 0xffff));
                writer.Write(Convert.ToUInt16(this.SourceLogicalAddress & 0xffff));
                break;
              }
              default: {
                throw new NotSupportedException(string.Format("Unsupported Layer3HeaderType: {0}", this.Layer3HeaderType));
              }
            }
            this.layer3header = (writer.BaseStream as MemoryStream).ToArray();
            this.refreshLayer3Header = false;
          }
        }
        return this.layer3header;
      }
    }

    /// <summary>
    /// Gets or sets the Destination Logical Address used in LAYER3_LongSSP
    /// Layer 3 Header.
    /// </summary>
    public uint DestinationLogicalAddress {
      get { return this.destinationLogicalAddress; }
      set { 
        this.destinationLogicalAddress = value;
        this.refreshLayer3Header = true;
      }
    }

    /// <summary>
    /// Gets or sets the Source Logical Address used in LAYER3_LongSSP 
    /// Layer 3 Header.
    /// </summary>
    public uint SourceLogicalAddress {
      get { return this.sourceLogicalAddress; }
      set { 
        this.sourceLogicalAddress = value;
        this.refreshLayer3Header = true;
      }
    }

    /// <summary>
    /// Gets or sets the Layer3Protocol value.
    /// </summary>
    public int Layer3Protocol {
      get { return this.layer3protocol; }
      set {
        this.layer3protocol = value;
        this.refreshLayer3Header = true;
      }
    }

    public bool UsePreamble {
      get { return this.usePreamble; }
      set { this.usePreamble = value; }
    }
    
    public uint PreambleLength {
      get { return this.preambleLength; }
      set { this.preambleLength = value; }
    }
    
    public byte PreambleByte {
      get { return this.preambleByte; }
      set { this.preambleByte = value; }
    }

    public DateTime TimeStamp {
      get { return this.timestamp; }
      set { this.timestamp = value; }
    }

    /// <summary>
    /// Gets or sets the payload.
    /// 
    /// A null value leaves the current payload unchanged.
    /// </summary>
    public byte[] Data {
      get { return this.data; }
      set {
        // Checked against MaxLength minus the headers as they stand now, so Control and header
        // types should be set before Data. With a 1-byte length plus LongUNI and LongSSP, 250 - 5
        // - 4 = 241 payload bytes fit.
        if ((value != null) && CheckLength(value)) {
          this.data = value;
        } else if (value != null) {
          throw new ConnectionException(string.Format("Data block is too large ({0})", value.Length));
        }
      }
    }

    /// <summary>
    /// Swaps phsyical and logical addresses (sources and destinations).
    /// </summary>
    public void SwapAddresses() {

      // Fields are swapped directly, bypassing the setters, so both caches are invalidated
      // explicitly below.
      Utils.Swap(ref this.destinationPhysicalAddress, ref this.sourcePhysicalAddress);
      Utils.Swap(ref this.destinationLogicalAddress, ref this.sourceLogicalAddress);

      this.refreshLayer2Header = true;
      this.refreshLayer3Header = true;
    }

    /// <summary>
    /// MaxLength - Layer2HeaderLength is uint, but subtracting the int length promotes to long, so
    /// an oversized buffer gives a negative result instead of wrapping.
    /// </summary>
    protected bool CheckLength(byte[] buffer) {
      return (this.MaxLength 
                 - this.Layer2HeaderLength 
                 - this.Layer3HeaderLength 
                 - (buffer != null ? buffer.Length : 0)) >= 0;
    }

    public int DataLength {
      get {
        return (this.data != null ? this.data.Length : 0);
      }
    }

    public ushort ReceivedCRC16 {
      get { return this.receivedCrc16; }
      set { this.receivedCrc16 = value; }
    }
    
    public ushort ComputedCRC16 {
      get { return this.computedCrc16; }
      set { this.computedCrc16 = value; }
    }

    /// <summary>
    /// Builds the DLE frame.
    /// </summary>
    public byte[] ToBytes() {
      MemoryStream ms = new MemoryStream();
      BinaryWriter writer = new BinaryWriter(ms);
      try {
        // Preamble
        if (this.UsePreamble) {
          for (uint i = 0; i < this.PreambleLength; i++) {
            writer.Write(this.PreambleByte);
          }
        }
        
        // Sync
        writer.Write(Sync);
        
        // Control
        writer.Write(this.Control);
        
        // Length
        if (this.LengthSize == 1) {
          // The casts truncate Length to the field width. MaxLength (250 or 65529) stays below
          // both limits.
          writer.Write((byte)this.Length);
        } else if (this.LengthSize == 2) {
          writer.Write((ushort)this.Length);
        } else {
          throw new ConnectionException(string.Format("Invalid LengthSize = {0}", this.LengthSize));
        }
        
        // Address (optional)
        if (this.IsLayer2Header && this.Layer2HeaderLength > 0) {
          writer.Write(this.Layer2Header);
        }

        // Address (optional)
        if (this.IsLayer3Header && this.Layer3HeaderLength > 0) {
          writer.Write(this.Layer3Header);
        }

        // Payload
        if (this.DataLength > 0) {
          writer.Write(this.data);
        }
        
        // Calculate CRC
        this.computedCrc16 = CRC16.Get(ms, (this.UsePreamble ? this.PreambleLength + 1 : 1), ms.Length - (this.UsePreamble ? this.PreambleLength + 1 : 1));
        // Written little-endian. Parse reads it back with ReadUInt16.
        writer.Write(this.computedCrc16);
        
        return ms.ToArray();
      } finally {
        writer.Close();
      }
    }

    /// <summary>
    /// Builds a sug from byte[] array
    /// </summary>
    public static PacketL2 Parse(byte[] data) {
      if (data == null) {
        return null;
      }
      return Parse(data, 0, data.Length);
    }

    public static PacketL2 Parse(byte[] data, int offset, int count) {
      if (data == null) {
        return null;
      }
      // The stream covers only the slice: position 0 is data[offset] and Length is count.
      MemoryStream ms = new MemoryStream(data, offset, count);
      BinaryReader reader = new BinaryReader(ms);
      try {
        ms.Position = 0;
        return Parse(reader);
      } finally {
        reader.Close();
      }
    }

    /// <summary>
    /// Builds a sug from byte[] array
    /// </summary>
    public static PacketL2 Parse(BinaryReader reader) {
      if (reader == null) {
        return null;
      }

      // Checks Sync (not a frame, if not)
      if (reader.ReadByte() != Sync) {
        return null;
      }

      // A read past the end of a truncated frame, or a negative payload length, throws inside this
      // block and yields null.
      try {
        // Control
        byte control = reader.ReadByte();

        // 'LenPresent' flag should be always set
        if ((control & CTR_LenPresent) != CTR_LenPresent) {
          return null;
        }

        // Get Length
        ushort datalength;
        byte lenSize;
        if ((control & CTR_Len2B) == CTR_Len2B) {
          datalength = reader.ReadUInt16();
          lenSize = 2;
        } else {
          datalength = reader.ReadByte();
          lenSize = 1;
        }

        // Initialize Layer2 Header length
        int totalLayer2HeaderLength;

        // Layer2 Header
        uint l2DestinationPhysicalAddress = 0;
        uint l2SourcePhysicalAddress = 0;
        int l2Protocol = 0;

        switch (control & CTR_Layer2) {
          case CTR_L2_None: {
            totalLayer2HeaderLength = 0;
            break;
          }
          case CTR_L2_LongUNI: {
            l2DestinationPhysicalAddress = reader.ReadUInt16();
            l2SourcePhysicalAddress = reader.ReadUInt16();
            l2Protocol = reader.ReadByte();
            // Must match the bytes Layer2Header writes (2 + 2 + 1).
            totalLayer2HeaderLength = 5;
            break;
          }
          default: {
            return null;
          }
        }

        // Initialize Layer3 Header length
        int totalLayer3HeaderLength;

        // Layer3 Header
        uint l3DestinationLogicalAddress = 0;
        uint l3SourceLogicalAddress = 0;
        int l3Protocol = 0;

        switch (control & CTR_Layer3) {
          case CTR_L3_None: {
            totalLayer3HeaderLength = 0;
            break;
          }
          case CTR_L3_LongSSP: {
            l3DestinationLogicalAddress = reader.ReadUInt16();
            l3SourceLogicalAddress = reader.ReadUInt16();
            totalLayer3HeaderLength = 4;
            break;
          }
          default: {
            return null;
          }
        }

        // Payload
        byte[] payload = reader.ReadBytes(datalength - totalLayer2HeaderLength - totalLayer3HeaderLength);

        // Checksum
        ushort receivedCRC16 = reader.ReadUInt16();
        // After the CRC, Position is Sync + Control + Length field + datalength + 2 past the frame
        // start. Subtracting CRC, datalength, the Length field and one byte lands on Control, the
        // same start ToBytes uses. For a frame at 0 with a 1-byte length and Length 10: Position
        // 15, beginCrc 15 - 2 - 10 - 1 - 1 = 1, count 15 - 1 - 2 = 12.
        long beginCrc = reader.BaseStream.Position - CRCSize - datalength - lenSize - SyncSize;
        ushort computedCRC16 = CRC16.Get(reader.BaseStream, beginCrc , reader.BaseStream.Position - beginCrc - CRCSize);

        // Create the frame
        return new PacketL2() {
          Control = control,
          DestinationPhysicalAddress = l2DestinationPhysicalAddress,
          SourcePhysicalAddress = l2SourcePhysicalAddress,
          Layer2Protocol = l2Protocol,
          DestinationLogicalAddress = l3DestinationLogicalAddress,
          SourceLogicalAddress = l3SourceLogicalAddress,
          Layer3Protocol = l3Protocol,
          Data = payload,
          ComputedCRC16 = computedCRC16,
          ReceivedCRC16 = receivedCRC16,
          TimeStamp = DateTime.Now
        };
        
      } catch {
        // Input data are invalid
        return null;
      }
    }
  }
}
