/*
 * Turns an assembler source stream into three output buffers. Code gets one binary record per
 * parsed action, Resource gets string and variable records, and ZippedSource gets a zip archive of
 * the source text itself. Compile runs the whole pipeline: it parses, stops on errors, and only
 * then clears and refills each buffer in turn. The writers in this class frame each record the
 * same way: a 16-bit size, a type byte, a version byte, a reserved byte, the payload, then a
 * CRC-16. The size is patched in after the payload, and the CRC is computed last over the finished
 * frame.
 */
using System;
using System.Text;
using System.IO;
using System.Reflection;
using Ionic.Zlib;
using Ionic.Zip;

namespace Evrivik.SPL.ASM
{
    public class Compiler
    {
        // constants
        public const string SourceFileExtension = ".spa";
        public const string IncludeFileExtension = ".spi";
        public const string CodeFileExtension = ".spx";
        public const string ResourceFileExtension = ".spr";
        
        public const string ZippedSourceFileName = "main.spa";

        /// <summary>
        /// Empty or null means there is no base file, and Compile then takes the directory of the
        /// running assembly as the parser's current path.
        /// </summary>
        private string filename = String.Empty;
        private Evrivik.Classes.BinaryBuffer code = new Evrivik.Classes.BinaryBuffer();
        private Evrivik.Classes.BinaryBuffer resource = new Evrivik.Classes.BinaryBuffer();
        /// <summary>
        /// Receives the raw bytes of a zip archive holding the source, not a framed record.
        /// </summary>
        private Evrivik.Classes.BinaryBuffer mZippedSource = new Evrivik.Classes.BinaryBuffer();
        /// <summary>
        /// Starts as the shared CompilerOptions.Default instance. Changing its members through
        /// Options therefore alters the default for every other user until a separate instance is
        /// assigned.
        /// </summary>
        private CompilerOptions options = CompilerOptions.Default;
        /// <summary>
        /// Null until the first Compile. Afterwards it is the parser's error collection from the
        /// latest run, even a failed one.
        /// </summary>
        private CompilerErrors errors;
        private CompilerObjectList<CompilerAction> actions;

        public Compiler()
        {
        }

        public string Filename
        {
            get { return filename; }
            set { filename = value; }
        }

        public Evrivik.Classes.BinaryBuffer Code
        {
            get { return code; }
        }

        public Evrivik.Classes.BinaryBuffer Resource
        {
            get { return resource; }
        }

        public Evrivik.Classes.BinaryBuffer ZippedSource
        {
            get { return mZippedSource; }
        }

        public CompilerOptions Options
        {
            get
            {
                // Assigning null is allowed; the next read falls back to the shared default
                // instance and stores it.
                if (options == null)
                {
                    options = CompilerOptions.Default;
                }
                return options;
            }
            set { options = value; }
        }

        public CompilerErrors Errors
        {
            get { return errors; }
        }

        public CompilerObjectList<CompilerAction> Actions
        {
            get { return actions; }
        }

        public bool Compile(Stream source)
        {
            // The parser consumes the stream, so the start position is saved and restored later to
            // feed the same text to the zip step. The stream must therefore support setting
            // Position.
            long srcpos = source.Position;

            Parser parser = new Parser(new Scanner(source));
            // for #includes we need the filename
            if (this.Filename != null && this.Filename.Length != 0)
            {
                parser.IncludedFiles.Add(this.Filename);
                // CurrentPath becomes the absolute directory of Filename, resolved against the
                // working directory when relative. For example, "src\main.spa" with working
                // directory C:\work gives C:\work\src.
                parser.CurrentPath = Path.GetFullPath(Path.GetDirectoryName(this.Filename));
            }
            else
            {
                // Location is the full path of the assembly file, so its directory becomes the base
                // path.
                parser.CurrentPath = Path.GetFullPath(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
            }
            parser.Options = this.Options;
            parser.Parse();
            errors = parser.errors;
            // Returning here happens before any buffer is cleared, so Code, Resource, ZippedSource
            // and Actions keep the results of the previous successful compile.
            if (errors.ErrorCount > 0)
            {
                return false;
            }

            // add OK Message
            errors.Messages.Add(new Evrivik.Classes.Message(Evrivik.Classes.MessageType.Info, String.Format(Strings.CompilationOK, DateTime.Now)));
            // write strings
            this.Resource.Clear();
            for (int i = 0; i < parser.Strings.Count; i++)
            {
                // Plain strings get their list index as id, so the first one has id 0. Their
                // length then picks the 8-byte or 64-byte record form.
                this.AddResource(i, parser.Strings[i]);
            }
            // write compstrings
            for (int i = 0; i < parser.CompStrings.Count; i++)
            {
                // Compiled strings carry their own Id and type; null entries are skipped inside
                // AddResource.
                this.AddResource(parser.CompStrings[i]);
            }
            // write values
            for (int i = 0; i < parser.Values.Count; i++)
            {
                this.AddResource(parser.Values[i]);
            }

            // write actions
            this.Code.Clear();
            for (int i = 0; i < parser.Actions.Count; i++)
            {
                // StructId is set to the action's position before encoding because
                // CompilerAction.GenerateByteCode writes it into its record header. Records are
                // appended back to back, so their order in Code matches the list order.
                parser.Actions[i].StructId = (uint)i;
                parser.Actions[i].GenerateByteCode(this.Code, this.Options);
            }

            // Exposes the parser's own list, including the StructId values just assigned to each
            // action and instruction.
            this.actions = parser.Actions;

            // write zipped source
            this.ZippedSource.Clear();
            source.Position = srcpos;
            using (MemoryStream zippedData = new MemoryStream())
            {
                using (ZipFile zipFile = new ZipFile())
                {
                    zipFile.CompressionLevel = CompressionLevel.Level9;
                    // The entry is stored under the fixed name main.spa at the highest compression
                    // level, reading the source from the restored start position.
                    zipFile.AddEntry(ZippedSourceFileName, source);
                    // Saving into the memory stream yields the complete archive bytes. Because
                    // ZippedSource was just cleared, they are written starting at offset 0.
                    zipFile.Save(zippedData);
                    
                    // write block
                    this.ZippedSource.SetBlock(this.ZippedSource.Size, zippedData.ToArray());
                }
            }
            return true;
        }

        /// <summary>
        /// Appends zipData to buffer as a framed ZippedSourceFile record, version 0, with the
        /// payload written by the variable-length block writer. The size field counts header,
        /// payload and CRC, and only the low 16 bits survive the ushort cast, so the field holds at
        /// most 65535.
        /// </summary>
        private void GenerateZippedSourceByteCode(Evrivik.Classes.BinaryBuffer buffer, byte[] zipData)
        {
            CompilerOptions options = this.Options;
            if (options == null)
            {
                options = CompilerOptions.Default;
            }

            // structStart marks where the size field sits, so it can be overwritten once the
            // payload length is known.
            long structStart = buffer.Size;
            // write size - will be updated at the end of the function
            buffer.SetUInt16(buffer.Size, 0, options.EndianBitConverter);
            // write structure type (zipped)
            buffer.SetByte(buffer.Size, (byte)StructType.ZippedSourceFile);
            // write version (0)
            buffer.SetByte(buffer.Size, 0);
            // write reserved (0)
            buffer.SetByte(buffer.Size, 0);
            // write zip stream
            buffer.SetVarBlock(buffer.Size, zipData, options.EndianBitConverter);
            // update size (+2 for crc)
            buffer.SetUInt16(structStart, (ushort)(buffer.Size - structStart + 2), options.EndianBitConverter);
            // write crc
            UInt16 crc = CRC.CRC16.Get(buffer, structStart, buffer.Size - structStart);
            // The CRC covers every byte from the size field to the end of the payload, with the
            // final size already in place. It is appended after that range, which is why the size
            // added 2.
            buffer.SetUInt16(buffer.Size, crc, options.EndianBitConverter);
        }

        /// <summary>
        /// Writes one TextString record: header, 16-bit id, then the string in a fixed field of 8
        /// bytes for version 2 and 64 bytes for any other version value.
        /// </summary>
        private void AddResource(byte structVersion, int id, string str)
        {
            // remember structure start
            long structStart = this.Resource.Size;

            // write size - filled later
            this.Resource.SetUInt16(this.Resource.Size, 0, this.Options.EndianBitConverter);
            // write structure type (resource)
            this.Resource.SetByte(this.Resource.Size, (byte)StructType.TextString);
            // write version (2 or 3)
            int len = (structVersion == 2) ? 8 : 64;
            this.Resource.SetByte(this.Resource.Size, structVersion);
            // write reserved (0)
            this.Resource.SetByte(this.Resource.Size, 0);
            // write id
            this.Resource.SetUInt16(this.Resource.Size, (ushort)id, this.Options.EndianBitConverter);
            // write string (8 or 64)
            this.Resource.SetString(this.Resource.Size, str, len);

            // update size (+2 for crc)
            this.Resource.SetUInt16(structStart, (ushort)(this.Resource.Size - structStart + 2), this.Options.EndianBitConverter);
            // write crc
            UInt16 crc = CRC.CRC16.Get(this.Resource, structStart, this.Resource.Size - structStart);
            this.Resource.SetUInt16(this.Resource.Size, crc, this.Options.EndianBitConverter);
        }

        /// <summary>
        /// Chooses the record form by length: "START" (5 characters) fits the version 2 field of 8
        /// bytes, while a 9-character string goes to version 3. A null str throws here because
        /// Length is read.
        /// </summary>
        private void AddResource(int id, string str)
        {
            if (str.Length <= 8)
            {
                this.AddResource(2, id, str);
            }
            else
            {
                this.AddResource(3, id, str);
            }
        }

        /// <summary>
        /// Null entries are ignored. Auto strings are sized by length like plain strings, while an
        /// explicit Short always produces version 2, even for text longer than 8 characters.
        /// </summary>
        private void AddResource(CompilerString str)
        {
            if (str == null)
            {
                return;
            }

            if (str.StringType == CompilerStringType.Auto)
            {
                this.AddResource((int)str.Id, str.Value);
            }
            else
            {
                // Any explicit type other than Short is written as a version 3 record with the
                // 64-byte field.
                this.AddResource((str.StringType == CompilerStringType.Short) ? (byte)2 : (byte)3, (int)str.Id, str.Value);
            }
        }

        /// <summary>
        /// Writes one ScriptingVariable record: header, 16-bit id, name in a 32-byte field, a
        /// 4-byte value, then a type byte, so the value slot comes before the tag that describes
        /// it.
        /// </summary>
        private void AddResource(CompilerValue value)
        {
            if (value == null) { return; }
            // remember structure start
            long structStart = this.Resource.Size;

            // write size - filled later
            this.Resource.SetUInt16(this.Resource.Size, 0, this.Options.EndianBitConverter);
            // write structure type (resource)
            this.Resource.SetByte(this.Resource.Size, (byte)StructType.ScriptingVariable);
            // write version (0)
            this.Resource.SetByte(this.Resource.Size, 0);
            // write reserved (0)
            this.Resource.SetByte(this.Resource.Size, 0);
            // write id
            this.Resource.SetUInt16(this.Resource.Size, (ushort)value.Id, this.Options.EndianBitConverter);
            // write name
            this.Resource.SetString(this.Resource.Size, value.Name, 32);
            // write value
            switch (value.ResultType)
            {
                // Value is an object, so Convert performs the conversion. A value out of range for
                // the target, such as -1 under UInt, throws OverflowException after the header is
                // already written, and the exception leaves Compile.
                case CompilerResultType.UInt :
                    this.Resource.SetBlock(this.Resource.Size, this.Options.EndianBitConverter.GetBytes(Convert.ToUInt32(value.Value)));
                    this.Resource.SetByte(this.Resource.Size, (byte)ScriptVariableType.UInt);
                    break;
                case CompilerResultType.Int :
                    this.Resource.SetBlock(this.Resource.Size, this.Options.EndianBitConverter.GetBytes(Convert.ToInt32(value.Value)));
                    this.Resource.SetByte(this.Resource.Size, (byte)ScriptVariableType.Int);
                    break;
                case CompilerResultType.Float :
                    this.Resource.SetBlock(this.Resource.Size, this.Options.EndianBitConverter.GetBytes(Convert.ToSingle(value.Value)));
                    this.Resource.SetByte(this.Resource.Size, (byte)ScriptVariableType.Float);
                    break;
                // Any other result type still writes four zero bytes, so every variable record
                // keeps the same 32-bit value slot, tagged with type None.
                default :
                    this.Resource.FillBlock(this.Resource.Size, 4, 0);
                    this.Resource.SetByte(this.Resource.Size, (byte)ScriptVariableType.None);
                    break;
            }

            // update size (+2 for crc)
            this.Resource.SetUInt16(structStart, (ushort)(this.Resource.Size - structStart + 2), this.Options.EndianBitConverter);
            // write crc
            UInt16 crc = CRC.CRC16.Get(this.Resource, structStart, this.Resource.Size - structStart);
            this.Resource.SetUInt16(this.Resource.Size, crc, this.Options.EndianBitConverter);
        }
    }
}
