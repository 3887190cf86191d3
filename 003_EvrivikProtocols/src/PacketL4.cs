/*
 * PacketL4 turns an upper-layer frame into bytes and back: the first byte selects how the body is
 * laid out and the second byte carries an id. ToBytes writes those two bytes, then a body chosen
 * by the control value: raw data for Data or Setup, one type byte for Ack, an encrypted
 * credentials block for Authorization, and an access right with optional functions for
 * authorization replies. Parse reads the same layouts in reverse and returns null for an unknown
 * control value or any read failure. Password and EncryptedPassword share state: setting one
 * recomputes or clears the other.
 */
namespace Evrivik.Protocols {

  using System;
  using System.IO;
  using System.Security.Cryptography;
  using System.Text;

  using Evrivik.CRC;
  using Evrivik.Encryption;

  public class PacketL4 : IPacket {

    public const uint CTR_Reinit        = 0x00;
    public const uint CTR_Data          = 0x01;
    public const uint CTR_Ack           = 0x02;
    public const uint CTR_Setup         = 0x03;

    public const uint CTR_Authorization = 0x10;
    public const uint CTR_AuthorizationOK = 0x11;
    public const uint CTR_AuthorizationError = 0x12;

    public const uint ACK_Ok            = 0x00;
    public const uint ACK_Error         = 0x01;
    
    public const int MaxPasswordLength = 8;
    public const int MaxCredentialsLength = 16;

    /// <summary>
    /// Shared by all instances; it supplies the 4 random bytes that begin each credentials block
    /// written by ToBytes, which Parse reads and discards.
    /// </summary>
    private static readonly RandomNumberGenerator random = RandomNumberGenerator.Create();

    private uint control;

    private byte[] data;

    private uint id;
    private uint type;

    // Authorization informations
    private string username; // Should not be empty
    private string password; // Should not be empty
    private string encryptedPassword; // Should not be empty

    private Evrivik.Classes.AccessRight accessright;
    private uint functions;

    private DateTime timestamp = DateTime.Now;
    /// <summary>
    /// Milliseconds since system start, taken at construction; Parse does not set it, so a parsed
    /// packet keeps the time it was created.
    /// </summary>
    private long ticks = System.Environment.TickCount;

    public PacketL4() {
      this.control = CTR_Data;
    }

    public uint Control {
      get { return this.control; }
      set { this.control = value; }
    }

    public uint Id {
      get { return this.id; }
      set { this.id = value; }
    }

    public uint Type {
      get { return this.type; }
      set { this.type = value; }
    }

    public byte[] Data {
      get { return this.data; }
      set { this.data = value; }
    }

    public int DataLength {
      get { return (this.data != null ? this.data.Length : 0); }
    }

    public DateTime TimeStamp {
      get { return this.timestamp; }
      set { this.timestamp = value; }
    }

    public long Ticks {
      get { return this.ticks; }
      set { this.ticks = value; }
    }

    public string UserName {
      get { return this.username; }
      set { this.username = value; }
    }

    public string Password {
      get { return this.password; }
      // Any assignment, null included, recomputes encryptedPassword; EncryptPassword hashes null
      // as an empty string, so EncryptedPassword is always 8 characters after this setter runs.
      set { 
        this.password = value;
        this.encryptedPassword = EncryptPassword(this.password);
      }
    }

    public string EncryptedPassword {
      get { return this.encryptedPassword; }
      // Clearing the plain password means that after Parse only the encrypted form is known;
      // setting Password later would overwrite this value with a fresh hash.
      set { this.encryptedPassword = value;
        this.password = null;
      }
    }

    public Evrivik.Classes.AccessRight AccessRight {
      get { return this.accessright; }
      set { this.accessright = value; }
    }

    public uint Functions {
      get { return this.functions; }
      set { this.functions = value; }
    }

    /// <summary>
    /// Builds the L4 frame.
    /// </summary>
    public byte[] ToBytes() {
      MemoryStream ms = new MemoryStream();
      BinaryWriter writer = new BinaryWriter(ms);
      try {
        // Control
        writer.Write((byte)(this.Control & 0xff));
        // Only the low byte of Control and Id reaches the wire, so an Id of 0x105 is written as
        // 0x05.
        writer.Write((byte)(this.Id & 0xff));

        if (this.Control == CTR_Data || this.Control == CTR_Setup) {
          if (this.DataLength > 0) {
            writer.Write(this.Data, 0, this.Data.Length);
          }
        } else if (this.Control == CTR_Ack) {
          
          writer.Write((byte)(this.Type & 0xff));

        } else if (this.Control == CTR_Authorization) {
          // Without a UserName the Authorization body is empty and the frame is just the two
          // header bytes.
          if (this.UserName != null) {
            uint username;
            // The username travels as a 32-bit unsigned number, so any non-numeric name is sent as
            // 0 and comes back from Parse as "0".
            if (!uint.TryParse(this.username, out username)) {
              username = 0;
            }

            using (var mscred = new BinaryWriter(new MemoryStream())) {
              byte[] nonce = new byte[4];
              random.GetBytes(nonce);
              mscred.Write((byte[])nonce);
              mscred.Write((UInt32)username);
              // The block is 4 nonce bytes, 4 username bytes and the password bytes; with the
              // 8-character padded EncryptedPassword and one byte per character this totals 16,
              // the size Parse reads back.
              mscred.Write((byte[])Encoding.Default.GetBytes(this.EncryptedPassword));
              byte[] credentials = (mscred.BaseStream as MemoryStream).ToArray();
              // Encrypts the array in place before it is appended to the frame.
              Eldarix.Encrypt(credentials);
              writer.Write(credentials);
            }
          }

        } else if (this.Control == CTR_AuthorizationOK || this.Control == CTR_AuthorizationError) {
          // The access right is cut to one byte; only an OK reply also carries the 4-byte
          // Functions value.
          byte ar = (byte)((int)this.AccessRight & 0xff);
          writer.Write(ar);
          if (this.Control == CTR_AuthorizationOK) {
            writer.Write((uint)this.Functions);
          }

        } else {
          // No body
        }
        return ms.ToArray();
      } finally {
        writer.Close();
      }
    }

    /// <summary>
    /// Builds a sug from byte[] array
    /// </summary>
    public static PacketL4 Parse(byte[] data) {
      if (data == null) {
        return null;
      }
      return Parse(data, 0, data.Length);
    }

    public static PacketL4 Parse(byte[] data, int offset, int count) {
      if (data == null) {
        return null;
      }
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
    public static PacketL4 Parse(BinaryReader reader) {
      if (reader == null) {
        return null;
      }
      try {
        // Control
        UInt32 control = reader.ReadByte();
        UInt32 id = reader.ReadByte();
        UInt32 type = 0;

        byte[] data = null;

        string username = null;
        string password = null;
        int accessright = 0;
        uint functions = 0;

        if (control == CTR_Data || control == CTR_Setup) {
          // Datablock
          if (reader.BaseStream.CanSeek) {
            // The length minus the 2 header bytes already read is the payload size, which holds
            // when the stream covers only this frame and starts at position 0, as Parse(byte[],
            // int, int) arranges.
            data = new byte[reader.BaseStream.Length - 2];
            reader.Read(data, 0, data.Length);
          } else {
            // A stream that cannot report its length is copied byte by byte until ReadByte returns
            // -1 at its end.
            MemoryStream msdata = new MemoryStream();
            try {
              int i = reader.BaseStream.ReadByte();
              while (i >= 0) {
                msdata.WriteByte((byte)(i & 0xff));
                i = reader.BaseStream.ReadByte();
              }
              data = msdata.ToArray();
            } finally {
              msdata.Close();
            }
          }

        } else if (control == CTR_Ack) {
          // Type block
          type = reader.ReadByte();

        } else if (control == CTR_Authorization) {

          // Credentials block
          byte[] credentials = new byte[16];
          reader.Read(credentials, 0, credentials.Length);
          // Decrypts in place; the block then holds nonce, username and password in the order
          // ToBytes wrote them.
          Eldarix.Decrypt(credentials);
          using (var mscred = new BinaryReader(new MemoryStream(credentials))) {
            // The nonce carries no meaning for the receiver and is only skipped.
            mscred.ReadInt32(); // Random
            UInt32 uname = mscred.ReadUInt32();
            byte[] epass = new byte[8];
            mscred.Read(epass, 0, epass.Length);

            username = uname.ToString();

            // String with #0 termination, remove it
            password = Encoding.Default.GetString(epass);
            // The truncated text is later assigned to EncryptedPassword and is not hashed again,
            // so it can be shorter than the padded form EncryptPassword returns.
            int index = password.IndexOf('\0');
            if (index >= 0) {
              password = password.Substring(0, index);
            }
          }

        } else if (control == CTR_AuthorizationOK || control == CTR_AuthorizationError) {
          accessright = reader.ReadByte();
          if (control == CTR_AuthorizationOK) {
            functions = reader.ReadUInt32();
          }

        } else if (control == 0) {
          // No body
        
        } else {

          // Invalid frame
          return null;
        }
          
        // Create the frame
        return new PacketL4() {
          Control = control,
          Id = id,
          Type = type,
          Data = data,
          TimeStamp = DateTime.Now,
          UserName = username,
          EncryptedPassword = password,
          AccessRight = GetAccessRight(accessright),
          Functions = functions
        };
      
      } catch {
        // Input data are invalid
        return null;
      }
    }

    /// <summary>
    /// Maps the received byte by range: 0 gives None, 1 to 3 Write, 4 to 5 System, and any higher
    /// value, such as 200, Admin.
    /// </summary>
    private static Evrivik.Classes.AccessRight GetAccessRight(int right) {
      if (right == 0) {
        return Evrivik.Classes.AccessRight.None;
      } else if (right <= 3) {
        return Evrivik.Classes.AccessRight.Write;
      } else if (right <= 5) {
        return Evrivik.Classes.AccessRight.System;
      }
      return Evrivik.Classes.AccessRight.Admin;
    }

    /// <summary>
    /// The hash is forced to exactly MaxPasswordLength characters: a longer result is cut, and a
    /// 5-character result gets 3 trailing '\0' characters.
    /// </summary>
    public static string EncryptPassword(string password) {
      string ep = UkiHash.Encrypt((password == null ? string.Empty : password), MaxPasswordLength);
      if (ep.Length > MaxPasswordLength) {
        ep = ep.Substring(0, MaxPasswordLength);
      } else if (ep.Length < MaxPasswordLength) { 
        ep = ep + new string((char)'\0', (MaxPasswordLength - ep.Length));
      }
      return ep;
    }
  }
}
