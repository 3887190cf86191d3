/*
 * Declares the compiler's instruction, object, operand, result and string-length kinds as enums
 * whose values come from declaration order.
 */
namespace Evrivik.SPL.ASM
{
    // Do not change the enums below; they will break compatibility..
    public enum CompilerInstructionType
    {
        /// <summary>
        /// Values count up from zero, so JMP is 32, and inserting a member renumbers every member
        /// after it.
        /// </summary>
        END = 0,
        NEWIF,
        OR,
        ELSE,
        ENDIF,
        TRUE,
        EQ,
        NE,
        LT,
        LE,
        GT,
        GE,
        NOP,
        ENDC,
        EE,
        MOV,
        ADD,
        SUB,
        MUL,
        DIV,
        MOD,
        AND,
        IOR,
        XOR,
        DIF,
        MEQ,
        MNE,
        MGT,
        MGE,
        MLT,
        MLE,
        POW,
        JMP
    }

    public enum CompilerObjectType
    {
        None = 0,
        Action,
        Label,
        Constant,
        String,
        Value,
        Instruction
    }

    public enum CompilerOperandType
    {
        NO = 0,
        W,
        DP,
        CFG,
        STS,
        CTC,
        CNT,
        ALR,
        UInt,
        Int,
        Float,
        Implicit
    }

    public enum CompilerResultType
    {
        /// <summary>
        /// These names repeat operand kinds with different values: Float is 3 here but 10 in the
        /// operand enum.
        /// </summary>
        Implicit = 0,
        UInt,
        Int,
        Float
    }

    public enum CompilerStringType
    {
        Short,
        Long,
        Auto
    }
}
