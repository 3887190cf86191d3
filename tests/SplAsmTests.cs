/*
 * Tests run the SPL assembler's Compiler on source text held in memory and check the bytes it
 * produces: the code buffer of action records, the resource buffer of strings and values, and the
 * zipped copy of the source. Compile and Lines wrap each run; the first supplies default options
 * when none are given, and the second joins error messages as 'line: text' separated by ' | ', so
 * one assertion compares them all. Other tests cover errors with their lines and files, include
 * file lookup, options saved to and loaded from a file, and how options change the output.
 */
using System;
using System.IO;
using System.Linq;
using Evrivik.Classes;
using Evrivik.SPL.ASM;
using Ionic.Zip;
using Xunit;

namespace Evrivik.Tests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets its own temporary folder, made
    /// here and deleted in Dispose.
    /// </summary>
    public class SplAsmTests : IDisposable
    {
        /// <summary>
        /// An action record is a 53-byte header, its instructions of InstructionSize bytes each,
        /// and a 2-byte CRC, so one with n instructions takes 53 + n * Ins + 2 bytes.
        /// </summary>
        const int Header = 53, Ins = CompilerInstruction.InstructionSize;
        readonly string dir = Path.Combine(Path.GetTempPath(), "splasm-test-" + Guid.NewGuid().ToString("N"));

        public SplAsmTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            // Deletes recursively, taking the settings and include files tests wrote with it.
            Directory.Delete(dir, true);
        }

        static Compiler Compile(string source, CompilerOptions options, out bool ok)
        {
            Compiler compiler = new Compiler();
            compiler.Options = options ?? new CompilerOptions();
            // The bool says whether the compile succeeded; the compiler is returned either way so
            // Errors, Code and Resource can be read.
            ok = compiler.Compile(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(source)));
            return compiler;
        }

        static string Lines(Compiler c)
        {
            // Only Error messages are joined; the Info message a good compile leaves is left out,
            // so an empty string means no errors.
            return string.Join(" | ", c.Errors.Messages.Where(m => m.Type == MessageType.Error).Select(m => m.Line + ": " + m.Text));
        }

        /// <summary>
        /// Covers a constant, a value with id 5 and initial 1.5, a numbered text, a string literal
        /// in code, forward and backward jumps, and two actions.
        /// </summary>
        const string TwoActions =
            "; two actions\n" +
            "CONST LIMIT, 100\n" +
            "VALUE Setpoint, 5, 1.5\n" +
            "STRING 20, \"Alarm text longer than 8\"\n" +
            "ACTION Heat, 1, 3\n" +
            "start:\n" +
            "    MOV W1, LIMIT\n" +
            "    ADD W2, W1, -4\n" +
            "    MUL W3, Setpoint, 2.5\n" +
            "    JMP done\n" +
            "    MOV DP7, \"Hi\"\n" +
            "done:\n" +
            "ENDACTION\n" +
            "ACTION Cool, 2\n" +
            "loop: sub CNT0, CNT0, 1\n" +
            "    JMP loop\n" +
            "ENDACTION\n";

        [Fact]
        public void Compile_TwoActions_WritesCodeResourceAndZippedSource()
        {
            bool ok;
            Compiler c = Compile(TwoActions, null, out ok);
            Assert.True(ok, Lines(c));
            Assert.Equal(0, c.Errors.ErrorCount);
            // A clean compile leaves exactly one message, of type Info.
            Assert.Equal(MessageType.Info, c.Errors.Messages.Single().Type);

            // Heat: 5 instructions and the generated END; Cool: 2 and END.
            BinaryBuffer code = c.Code;
            // Heat has five source instructions plus the generated END, Cool two plus END; the
            // records follow one another, Cool starting at offset heat.
            int heat = Header + 6 * Ins + 2, cool = Header + 3 * Ins + 2;
            Assert.Equal(heat + cool, code.Size);
            // Record layout checked below: length at 0, struct type at 2, 32-byte name at 7,
            // action id at 39, the second ACTION number at 40, code length at 49, and a CRC over
            // all earlier bytes in the last two.
            Assert.Equal(heat, code.GetUInt16(0));
            Assert.Equal((byte)StructType.ScriptingOpCode, code.GetByte(2));
            Assert.Equal("Heat", code.GetString(7, 32));
            Assert.Equal((byte)1, code.GetByte(39));
            Assert.Equal((ushort)3, code.GetUInt16(40));
            Assert.Equal((uint)(6 * Ins), code.GetUInt32(49));
            Assert.Equal(CRC.CRC16.Get(code, 0, heat - 2), code.GetUInt16(heat - 2));
            // JMP done: opcode, then dest = UInt constant 5 (done is the index of the generated END).
            long jmp = Header + 3 * Ins;
            // The opcode sits at +1; operands follow as a type byte and a 4-byte value each, at
            // +2, +7 and +12. The type byte holds the result type in its top three bits and the
            // operand kind in its low five.
            Assert.Equal((byte)CompilerInstructionType.JMP, code.GetByte(jmp + 1));
            Assert.Equal((byte)(((int)CompilerResultType.UInt << 5) | (int)CompilerOperandType.UInt), code.GetByte(jmp + 2));
            // done is index 5: MOV, ADD, MUL, JMP and MOV DP7 are 0 to 4, so the END generated
            // after them is 5.
            Assert.Equal(5u, code.GetUInt32(jmp + 3));
            // ADD W2, W1, -4: registers W with index, an Int constant.
            long add = Header + Ins;
            // Masking with 0x1F drops the result-type bits and leaves the operand kind.
            Assert.Equal((byte)CompilerOperandType.W, code.GetByte(add + 2) & 0x1F);
            Assert.Equal(2u, code.GetUInt32(add + 3));
            Assert.Equal((byte)(((int)CompilerResultType.Int << 5) | (int)CompilerOperandType.Int), code.GetByte(add + 12));
            Assert.Equal(-4, code.GetInt32(add + 13));
            // MUL W3, Setpoint, 2.5: a value is the CFG register of its id.
            long mul = Header + 2 * Ins;
            // The second operand, at +7, is Setpoint turned into a CFG operand with its id 5; the
            // float 2.5 is stored as such in the third, at +13.
            Assert.Equal((byte)CompilerOperandType.CFG, code.GetByte(mul + 7));
            Assert.Equal(5u, code.GetUInt32(mul + 8));
            Assert.Equal(2.5f, code.GetSingle(mul + 13));
            // Cool: JMP loop goes back to instruction 0.
            Assert.Equal((byte)CompilerInstructionType.JMP, code.GetByte(heat + Header + Ins + 1));
            Assert.Equal(0u, code.GetUInt32(heat + Header + Ins + 3));

            // Resource: "Hi" (string 0, short record), text 20 (long record), the value Setpoint.
            BinaryBuffer res = c.Resource;
            // Three records: a short string of 17 bytes (7 header, 8 text, 2 CRC), a long one of
            // 73 (7, 64, 2) and the value of 46, at offsets 0, 17 and 90.
            Assert.Equal(17 + 73 + 46, res.Size);
            Assert.Equal((byte)StructType.TextString, res.GetByte(2));
            // Byte 3 is 2 for the short string record and 3 for the long one; the literal Hi gets
            // number 0, and the STRING line keeps its 20.
            Assert.Equal((byte)2, res.GetByte(3));
            Assert.Equal(0, res.GetUInt16(5));
            Assert.Equal("Hi", res.GetString(7, 8));
            Assert.Equal((byte)3, res.GetByte(17 + 3));
            Assert.Equal(20, res.GetUInt16(17 + 5));
            Assert.Equal("Alarm text longer than 8", res.GetString(17 + 7, 64));
            Assert.Equal((byte)StructType.ScriptingVariable, res.GetByte(90 + 2));
            Assert.Equal("Setpoint", res.GetString(90 + 7, 32));
            // The variable record holds its initial value at 39, its type at 43 and a CRC of its
            // first 44 bytes at 44.
            Assert.Equal(1.5f, res.GetSingle(90 + 39));
            Assert.Equal((byte)ScriptVariableType.Float, res.GetByte(90 + 43));
            Assert.Equal(CRC.CRC16.Get(res, 90, 44), res.GetUInt16(90 + 44));

            // The zip holds the input under ZippedSourceFileName, byte for byte.
            using (ZipFile zip = ZipFile.Read(new MemoryStream(c.ZippedSource.ToArray())))
            {
                MemoryStream text = new MemoryStream();
                zip[Compiler.ZippedSourceFileName].Extract(text);
                Assert.Equal(TwoActions, System.Text.Encoding.UTF8.GetString(text.ToArray()));
            }
        }

        [Fact]
        public void Compile_UnknownMnemonicAndUndefinedLabel_AreCountedWithTheirLines()
        {
            bool ok;
            Compiler c = Compile("ACTION A, 1\n    FOO W1, 2\n    JMP nowhere\nENDACTION\n", null, out ok);
            Assert.False(ok);
            Assert.Equal(2, c.Errors.ErrorCount);
            Assert.Equal("2: Unknown mnemonic 'FOO'. | 3: Undefined label 'nowhere'.", Lines(c));
        }

        [Fact]
        public void Options_SaveToAndLoadFrom_GiveTheSameOptionsBack()
        {
            CompilerOptions o = new CompilerOptions();
            o.Debug = true;
            o.BigEndian = true;
            o.ResultType = CompilerResultType.Float;
            o.LogDestination = 2;
            o.LogNumber = 3;
            o.LogSize = 100;
            o.OutputDir = "out";
            // $(SPLAC) survives the round trip as text; IncludePaths expands it to the folder of
            // the assembly that holds Compiler.
            o.DefIncludePaths.DelimitedText = "inc;$(SPLAC)";
            o.GenerateEND = false;
            o.PostBuildCommand = "post";
            o.GenerateSeparatedFiles = true;
            o.StringType = CompilerStringType.Long;
            string file = Path.Combine(dir, CompilerOptions.SettingsFileName);
            // Written to a file in the test folder, then read into a fresh instance whose every
            // field must match.
            o.SaveTo(file);

            CompilerOptions l = new CompilerOptions();
            l.LoadFrom(file);
            Assert.Equal(new object[] { true, true, CompilerResultType.Float, 2u, 3u, 100u, "out", "inc;$(SPLAC)", false, "post", true, CompilerStringType.Long },
                new object[] { l.Debug, l.BigEndian, l.ResultType, l.LogDestination, l.LogNumber, l.LogSize, l.OutputDir, l.DefIncludePaths.DelimitedText,
                    l.GenerateEND, l.PostBuildCommand, l.GenerateSeparatedFiles, l.StringType });
            Assert.Equal("inc", l.IncludePaths[0]);
            Assert.Equal(Path.GetDirectoryName(typeof(Compiler).Assembly.Location), l.IncludePaths[1]);
        }

        [Fact]
        public void Include_FindsTheSpiFileAlongIncludePaths()
        {
            // The include names lib without an extension; the compiler finds lib.spi in the folder
            // added to DefIncludePaths.
            File.WriteAllText(Path.Combine(dir, "lib.spi"), "CONST N, 7\n");
            CompilerOptions o = new CompilerOptions();
            o.DefIncludePaths.Add(dir);
            bool ok;
            Compiler c = Compile("#include \"lib\"\nACTION A, 1\n    MOV W1, N\nENDACTION\n", o, out ok);
            Assert.True(ok, Lines(c));
            // MOV W1, N takes N's value 7 from the included file as its first source operand.
            Assert.Equal(7u, c.Actions[0].Instructions[0].Src1.Value);
        }

        [Fact]
        public void Include_IsReadOnce_MissingFileAndErrorsInsideAreReported()
        {
            File.WriteAllText(Path.Combine(dir, "lib.spi"), "CONST N, 7\n\nCONST bad, 1x\n");
            CompilerOptions o = new CompilerOptions();
            o.DefIncludePaths.Add(dir);
            bool ok;
            // lib.spi and lib name the same file, and a single Invalid number message shows it is
            // read once; none does not exist.
            Compiler c = Compile("#include \"lib.spi\"\n#include \"lib\"\n#include \"none\"\n", o, out ok);
            Assert.Equal("3: Invalid number '1x'. | 3: Include file 'none' not found.", Lines(c));
            // An error inside the include carries the include's path; one in the main source has
            // an empty file name.
            Assert.Equal(Path.Combine(dir, "lib.spi"), c.Errors.Messages[0].Filename);
            Assert.Equal(string.Empty, c.Errors.Messages[1].Filename);
        }

        [Fact]
        public void Parse_SyntaxRules_ReportEachErrorOnItsLine()
        {
            bool ok;
            // Errors come in line order. A missing ENDACTION is reported on the line where the
            // next ACTION starts, and for the last action on its own ACTION line.
            Compiler c = Compile(
                "MOV W1, 1\n" +                  // 1: outside an action
                "ACTION A, 1\n" +
                "x: NOP\n" +
                "x: NOP\n" +                     // 4: duplicate label
                "ADD W1, W2, W3, W4\n" +         // 5: too many operands
                "MOV W1 2\n" +                   // 6: missing comma
                "MOV W1, \"open\n" +              // 7: unterminated string
                "MOV W1, 99999999999\n" +        // 8: invalid number
                "ACTION B, -1\n" +               // 9: A not ended; invalid id
                "MOV W1, 1\n", null, out ok);    // B not ended (line 9)
            Assert.False(ok);
            Assert.Equal("1: 'MOV' stands outside an action. | 4: 'x' is already defined. | 5: Syntax error. | 6: Syntax error. | 7: Syntax error. | " +
                "8: Invalid number '99999999999'. | 9: Action 'A' has no ENDACTION. | 9: Invalid number '-1'. | 9: Action 'B' has no ENDACTION.", Lines(c));
            Assert.Equal(9, c.Errors.ErrorCount);
        }

        [Fact]
        public void Compile_FailedCompile_KeepsThePreviousOutput()
        {
            bool ok;
            Compiler c = Compile(TwoActions, null, out ok);
            // Snapshot of a good compile's three outputs before a compile that fails.
            byte[] code = c.Code.ToArray(), res = c.Resource.ToArray(), zip = c.ZippedSource.ToArray();
            // BAD is an unknown mnemonic: one error, and the earlier outputs must stay as they
            // were.
            Assert.False(c.Compile(new MemoryStream(System.Text.Encoding.UTF8.GetBytes("ACTION A, 1\nBAD\nENDACTION\n"))));
            Assert.Equal(1, c.Errors.ErrorCount);
            Assert.Equal(code, c.Code.ToArray());
            Assert.Equal(res, c.Resource.ToArray());
            Assert.Equal(zip, c.ZippedSource.ToArray());
        }

        [Fact]
        public void Options_ShapeTheCode_EndianDebugResultTypeEndAndStringType()
        {
            CompilerOptions o = new CompilerOptions();
            o.BigEndian = true;
            o.Debug = true;
            o.ResultType = CompilerResultType.Float;
            o.GenerateEND = false;
            o.StringType = CompilerStringType.Short;
            bool ok;
            // 0x01020304 is written in big-endian byte order because BigEndian is set.
            Compiler c = Compile("STRING 1, \"Longer than eight\"\nACTION A, 1\nMOV W1, 0x01020304\nENDACTION\n", o, out ok);
            Assert.True(ok, Lines(c));
            // With GenerateEND off the action holds only its MOV: one instruction and no END.
            Assert.Equal(Header + Ins + 2, c.Code.Size);
            // The record length must be read big-endian too.
            Assert.Equal(Header + Ins + 2, c.Code.GetUInt16(0, Conversion.EndianBitConverter.Big));
            // Debug makes the first byte of the instruction 0x80; the result-type bits then hold
            // Float above the W operand kind.
            Assert.Equal(0x80, c.Code.GetByte(Header));
            Assert.Equal(((int)CompilerResultType.Float << 5) | (int)CompilerOperandType.W, c.Code.GetByte(Header + 2));
            // The MOV's source value is the 4-byte value at Header + 8, after its type byte at +7,
            // stored as 1, 2, 3, 4.
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, c.Code.GetBlock(Header + 8, 4));
            // A Short string is cut to the 8-byte record whatever its length.
            Assert.Equal(17, c.Resource.Size);
            Assert.Equal("Longer t", c.Resource.GetString(7, 8));
        }
    }
}
