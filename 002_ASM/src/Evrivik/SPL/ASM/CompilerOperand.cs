using System;

namespace Evrivik.SPL.ASM
{
    /// <summary>
    /// One operand of an instruction: a register with its index, or a constant, and its result type.
    /// </summary>
    public class CompilerOperand
    {
        private CompilerOperandType type = CompilerOperandType.NO;
        private object value = (uint)0;
        private CompilerResultType resultType = CompilerResultType.Implicit;

        public CompilerOperandType Type
        {
            get { return type; }
            set { type = value; }
        }

        /// <summary>The register index, or the constant itself (uint, int or float).</summary>
        public object Value
        {
            get { return this.value; }
            set { this.value = value; }
        }

        public CompilerResultType ResultType
        {
            get { return resultType; }
            set { resultType = value; }
        }

        /// <summary>The operand type, the low five bits of the operand's flags byte.</summary>
        public uint ByteCode
        {
            get { return (uint)this.Type; }
        }

        /// <summary>Writes the 4 bytes of the operand: an int or float constant, else the value as uint.</summary>
        public void GenerateByteCode(Evrivik.Classes.BinaryBuffer Code, CompilerOptions Options)
        {
            switch (this.Type)
            {
                case CompilerOperandType.Int:
                    Code.SetInt32(Code.Size, Convert.ToInt32(this.Value), Options.EndianBitConverter);
                    break;
                case CompilerOperandType.Float:
                    Code.SetSingle(Code.Size, Convert.ToSingle(this.Value), Options.EndianBitConverter);
                    break;
                default:
                    Code.SetUInt32(Code.Size, Convert.ToUInt32(this.Value), Options.EndianBitConverter);
                    break;
            }
        }
    }
}
