/*
 * Defines the named objects the parser builds and the compiler encodes. Each one shares a name, a
 * numeric Id, a position-based StructId and a type tag from CompilerObjectBase. CompilerObjectList
 * is a List with lookup by name or by Id, and CompilerObject<T> ties an object to the list that
 * owns it through Parent. Only instructions and actions override GenerateByteCode. An action
 * writes its framed record and has each of its instructions append a fixed 17-byte entry inside
 * it.
 */
using System;
using System.Collections.Generic;

namespace Evrivik.SPL.ASM
{
    public class CompilerObjectList<T> : List<T> 
        where T : CompilerObjectBase
    {
        public CompilerObjectList()
        {
        }

        /// <summary>
        /// Returns the first item whose Name matches ignoring case under the invariant culture, so
        /// "loop" finds "LOOP", or null when none matches. Each entry is dereferenced without a
        /// null check, so the list must not contain null entries for this lookup.
        /// </summary>
        public T Find(string name)
        {
            foreach (T item in this)
            {
                if (String.Equals(name, item.Name,StringComparison.InvariantCultureIgnoreCase))
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the first non-null item with the given Id, or null. When several share an Id,
        /// the earliest in list order wins.
        /// </summary>
        public T Find(uint id)
        {
            foreach (T item in this)
            {
                if (item != null && item.Id == id)
                {
                    return item;
                }
            }
            return null;
        }
    }
    
    public class CompilerObjectBase
    {
        private string name;
        private uint id;
        private uint structId;
        private CompilerObjectType type;

        public string Name
        {
            get { return name; }
            set
            {
                // A null or empty name is replaced by the type's text, an underscore and the
                // current Id, so Id 3 gives a name ending in "_3". The name is fixed at
                // assignment, so a later change to Type or Id does not rename the object. The
                // protected constructor sets Type and Id before Name so that the generated name
                // uses them.
                if (value == null || value == String.Empty)
                {
                    name = Utils.CompilerObjectTypeToString(this.Type) + "_" + this.Id.ToString();
                }
                else
                {
                    name = value;
                }
            }
        }

        public uint Id
        {
            get { return id; }
            set { id = value; }
        }

        /// <summary>
        /// Index assigned during code generation, separate from Id: Compiler.Compile sets each
        /// action's StructId, and CompilerAction.GenerateByteCode sets each instruction's.
        /// </summary>
        public uint StructId
        {
            get { return structId; }
            set { structId = value; }
        }

        public CompilerObjectType Type
        {
            get { return type; }
            set { type = value; }
        }
    }

    public class CompilerObject<T> : CompilerObjectBase
        where T : CompilerObjectBase
    {
        private CompilerObjectList<T> parent;

        public CompilerObject()
            : this(String.Empty)
        {
        }

        /// <summary>
        /// Source position of the object; -1 means none was recorded. The copy constructor copies
        /// both.
        /// </summary>
        public int Line = -1;
        public int Col = -1;


        /// <summary>
        /// Sets only Name, so an empty name is built from the default Type and an Id of 0.
        /// </summary>
        public CompilerObject(string name)
        {
            this.Name = name;
        }

        /// <summary>
        /// Copies identity and source position but not Parent or StructId, so the copy belongs to
        /// no list until its Parent is set.
        /// </summary>
        public CompilerObject(CompilerObject<T> source)
        {
            this.Name = source.Name;
            this.Id = source.Id;
            this.Type = source.Type;
            this.Line = source.Line;
            this.Col = source.Col;
            // parent will be set by the parent
            this.parent = null;
        }

        protected CompilerObject(string name, CompilerObjectType type, uint id)
        {
            this.Type = type;
            this.Id = id;
            this.Name = name;
        }

        public CompilerObjectList<T> Parent
        {
            get { return parent; }
            set
            {
                // Moves the object between lists: it is removed from the old list and appended to
                // the new one. Assigning the same list again does nothing, which avoids a double
                // entry. The list is only touched when the object is itself a T, as with a
                // CompilerLabel in a CompilerObjectList<CompilerLabel>. Calling Add on a list
                // directly does not set Parent.
                if (this.parent != value)
                {
                    if (this.parent != null && this is T)
                    {
                        this.parent.Remove(this as T);
                    }
                    this.parent = value;
                    if (this.parent != null && this is T)
                    {
                        this.parent.Add(this as T);
                    }
                }
            }
        }

        /// <summary>
        /// The default writes nothing; instructions and actions override it to append their
        /// encoding at the end of Code.
        /// </summary>
        public virtual void GenerateByteCode(Evrivik.Classes.BinaryBuffer Code, CompilerOptions Options)
        {
        }
    }

    public class CompilerLabel : CompilerObject<CompilerLabel>
    {
        public CompilerLabel()
            : this(String.Empty)
        {
        }

        private uint index = 0;

        public CompilerLabel(string name)
            : base(name, CompilerObjectType.Label, 0)
        {
        }

        public CompilerLabel(CompilerLabel source)
            : base(source)
        {
            this.Index = source.Index;
        }

        public uint Index
        {
            get { return index; }
            set { index = value; }
        }
    }

    public class CompilerConstant : CompilerObject<CompilerConstant>
    {
        public CompilerConstant()
            : this(String.Empty)
        {
        }

        private object value = null;

        public CompilerConstant(string name)
            : base(name, CompilerObjectType.Constant, 0)
        {
        }

        public CompilerConstant(CompilerConstant source)
            : base(source)
        {
            this.Value = source.Value;
        }

        public object Value
        {
            get { return value; }
            set { this.value = value; }
        }
    }

    public class CompilerValue : CompilerObject<CompilerValue>
    {
        public CompilerValue()
            : this(String.Empty)
        {
        }
        
        /// <summary>
        /// Defaults to an unsigned 0 to match the UInt result type, so a value never assigned
        /// encodes as a zero UInt variable.
        /// </summary>
        private object value = (uint)0;
        private CompilerResultType resultType = CompilerResultType.UInt;

        public CompilerValue(string name)
            : base(name, CompilerObjectType.Value, 0)
        {
        }

        public CompilerValue(CompilerValue source)
            : base(source)
        {
            this.Value = source.Value;
            this.resultType = source.ResultType;
        }

        public object Value
        {
            get { return this.value; }
            set { this.value = value; }
        }

        public CompilerResultType ResultType
        {
            get { return this.resultType; }
            set { this.resultType = value; }
        }

    }

    public class CompilerString : CompilerObject<CompilerString>
    {
        public CompilerString()
            : this(string.Empty)
        {
        }
        
        private string value;
        private CompilerStringType stringType = CompilerStringType.Auto;

        /// <summary>
        /// The argument is the string's content, not its name. The base constructor gets an empty
        /// name, so the name is always generated from the String type and Id 0.
        /// </summary>
        public CompilerString(string value)
            : base(String.Empty, CompilerObjectType.String, 0)
        {
            this.value = value;
        }

        public CompilerString(CompilerString source)
            : base(source)
        {
            this.value = source.value;
        }

        public string Value
        {
            get { return value; }
            set { this.value = value; }
        }

        public CompilerStringType StringType
        {
            get { return stringType; }
            set { stringType = value; }
        }
    }

    public class CompilerInstruction : CompilerObject<CompilerInstruction>
    {
        public CompilerInstruction()
            : this(String.Empty)
        {
        }
        
        /// <summary>
        /// Byte length every encoded instruction must have. Two leading bytes plus three operand
        /// flag bytes leave 12 bytes for the operands' own encodings.
        /// </summary>
        public const int InstructionSize = 17;

        private CompilerOperand dest = new CompilerOperand();
        private CompilerOperand src1 = new CompilerOperand();
        private CompilerOperand src2 = new CompilerOperand();
        private CompilerInstructionType insType;
        private string text;
        private bool debug;
        private bool _break;
        /// <summary>
        /// Result type of the destination operand; the two source operands carry their own
        /// ResultType.
        /// </summary>
        public CompilerResultType ResultType;

        public CompilerInstruction(string name)
            : base(name, CompilerObjectType.Instruction, 0)
        {
        }

        public CompilerInstructionType InsType
        {
            get { return insType; }
            set { insType = value; }
        }

        public CompilerOperand Dest
        {
            get { return dest; }
        }

        public CompilerOperand Src1
        {
            get { return src1; }
        }

        public CompilerOperand Src2
        {
            get { return src2; }
        }

        public string Text
        {
            get { return text; }
            set { text = value; }
        }

        public bool Debug
        {
            get { return debug; }
            set { debug = value; }
        }

        public bool Break
        {
            get { return _break; }
            set { _break = value; }
        }

        public uint ByteCode
        {
            get { return Utils.CompilerInstructionTypeToByteCode(this.InsType); }
        }

        public override string ToString()
        {
            return Utils.CompilerInstructionTypeToString(this.InsType);
        }

        public override void GenerateByteCode(Evrivik.Classes.BinaryBuffer Code, CompilerOptions Options)
        {
            if (Options == null)
            {
                Options = CompilerOptions.Default;
            }

            // remember start
            long start = Code.Size;

            // The first byte holds bit 7 for Debug and bit 6 for Break, so with both set it is
            // 0xC0.
            UInt32 flags = 0;
            // debug/break
            if (this.Debug)
            {
                flags |= 0x80; // 1 0 0 0 0 0 0 0
            }
            if (this.Break)
            {
                flags |= 0x40; // 0 1 0 0 0 0 0 0
            }
            // write flags
            Code.SetByte(Code.Size, (byte)flags);

            // instruction type
            Code.SetByte(Code.Size, (byte)this.ByteCode);

            // destination
            flags = Utils.CompilerResultTypeToByteCode(this.ResultType) << 5;
            // Each operand flag byte packs the result type code into bits 5 to 7 and the operand's
            // code into the low bits. For example, result code 2 and operand code 3 give (2 << 5)
            // | 3 = 0x43. Codes wider than these fields overlap or are cut off by the byte cast.
            flags |= this.Dest.ByteCode;
            // write flags
            Code.SetByte(Code.Size, (byte)flags);
            this.Dest.GenerateByteCode(Code, Options);

            // first source
            flags = Utils.CompilerResultTypeToByteCode(this.Src1.ResultType) << 5;
            flags |= this.Src1.ByteCode;
            // write flags
            Code.SetByte(Code.Size, (byte)flags);
            this.Src1.GenerateByteCode(Code, Options);

            // second source
            flags = Utils.CompilerResultTypeToByteCode(this.Src2.ResultType) << 5;
            flags |= this.Src2.ByteCode;
            // write flags
            Code.SetByte(Code.Size, (byte)flags);
            this.Src2.GenerateByteCode(Code, Options);

            // The length check runs after writing, so when CompilerInternalError is thrown the
            // mis-sized bytes are already in Code.
            if (Code.Size - start != InstructionSize)
            {
                throw new CompilerInternalError(String.Format("Instruction length is not {0} bytes", InstructionSize));
            }
        }
    }

    public class CompilerAction : CompilerObject<CompilerAction>
    {
        public CompilerAction()
            : this(String.Empty)
        {
        }
        
        private CompilerObjectList<CompilerLabel> labels = new CompilerObjectList<CompilerLabel>();
        private CompilerObjectList<CompilerInstruction> instructions = new CompilerObjectList<CompilerInstruction>();
        private uint eventIndex;
        private uint logDestination;
        private uint logNumber;
        private uint logSize;
        private int endLine;
        private int endCol;
        

        public CompilerAction(string name)
            : base(name, CompilerObjectType.Action, 0)
        {
        }

        public CompilerObjectList<CompilerLabel> Labels
        {
            get { return labels; }
        }

        public CompilerObjectList<CompilerInstruction> Instructions
        {
            get { return instructions; }
        }

        public uint EventIndex
        {
            get { return eventIndex; }
            set { eventIndex = value; }
        }

        public uint LogDestination
        {
            get { return logDestination; }
            set { logDestination = value; }
        }

        public uint LogNumber
        {
            get { return logNumber; }
            set { logNumber = value; }
        }

        public uint LogSize
        {
            get { return logSize; }
            set { logSize = value; }
        }

        public int EndLine
        {
            get { return endLine; }
            set { endLine = value; }
        }

        public int EndCol
        {
            get { return endCol; }
            set { endCol = value; }
        }

        /// <summary>
        /// Writes one ScriptingOpCode record, version 1. It holds the header, the 16-bit StructId,
        /// a 32-byte name, Id as one byte, event index, log destination, log number and a 32-bit
        /// log size. Then come a 32-bit field written as 0 and every instruction. Each value is cut
        /// to its field width, so an EventIndex of 70000 is stored as 4464.
        /// </summary>
        public override void GenerateByteCode(Evrivik.Classes.BinaryBuffer Code, CompilerOptions Options)
        {
            if (Options == null)
            {
                Options = CompilerOptions.Default;
            }

            // remember start
            long start = Code.Size;
            // write size - will be updated at the end of the function
            Code.SetUInt16(Code.Size, 0, Options.EndianBitConverter);
            // write structure type (action)
            Code.SetByte(Code.Size, (byte)StructType.ScriptingOpCode);
            // write version (1)
            Code.SetByte(Code.Size, 1);
            // write reserved (0)
            Code.SetByte(Code.Size, 0); // reserved
            // write struct id
            Code.SetUInt16(Code.Size, (ushort)(this.StructId & 0xffff), Options.EndianBitConverter);
            // write name
            Code.SetString(Code.Size, this.Name, 32);
            // write id
            Code.SetByte(Code.Size, (byte)this.Id);
            // write event index
            Code.SetUInt16(Code.Size, (ushort)this.EventIndex, Options.EndianBitConverter);
            // write log destination
            Code.SetByte(Code.Size, (byte)this.LogDestination);
            // write log number
            Code.SetUInt16(Code.Size, (ushort)this.LogNumber, Options.EndianBitConverter);
            // write log size
            Code.SetUInt32(Code.Size, this.LogSize, Options.EndianBitConverter);
            // write instruction count - write 0 but remember position to update later and do not count when calculating count
            long instructionCntPos = Code.Size;
            // udpated later
            Code.SetUInt32(instructionCntPos, 0, Options.EndianBitConverter);

            // write instructions
            for (int i = 0; i < this.Instructions.Count; i++)
            {
                // An instruction's StructId is its index within this action and restarts at 0 for
                // each action.
                this.Instructions[i].StructId = (uint)i;
                // After the loop, the field at instructionCntPos receives the number of bytes
                // written after it. Three instructions therefore store 51 (3 × 17), not 3.
                this.Instructions[i].GenerateByteCode(Code, Options);
            }
            // update instruction count
            Code.SetUInt32(instructionCntPos, (UInt32)(Code.Size - instructionCntPos - 4), Options.EndianBitConverter);

            // update size (+2 for crc)
            Code.SetUInt16(start, (ushort)(Code.Size - start + 2), Options.EndianBitConverter);
            // write CRC
            UInt16 crc = CRC.CRC16.Get(Code, start, Code.Size - start);
            // The size is patched before the CRC is computed, so the CRC covers the final header;
            // the CRC bytes are not part of their own input.
            Code.SetUInt16(Code.Size, crc, Options.EndianBitConverter);
        }
    }
}
