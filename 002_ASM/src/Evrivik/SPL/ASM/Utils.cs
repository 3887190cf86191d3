namespace Evrivik.SPL.ASM
{
    /// <summary>
    /// Names and byte codes of the compiler's enums: the names are the mnemonics of the source and the
    /// text kept in splasm.xml, the byte codes are the enums' own numbers (see DynCompilerEnums).
    /// </summary>
    public static class Utils
    {
        public static string CompilerObjectTypeToString(CompilerObjectType type)
        {
            return type.ToString();
        }

        public static string CompilerInstructionTypeToString(CompilerInstructionType type)
        {
            return type.ToString();
        }

        /// <summary>Finds the instruction of a mnemonic, without regard to case.</summary>
        public static bool StringToCompilerInstructionType(string text, out CompilerInstructionType type)
        {
            return System.Enum.TryParse(text, true, out type) && System.Enum.IsDefined(typeof(CompilerInstructionType), type);
        }

        public static uint CompilerInstructionTypeToByteCode(CompilerInstructionType type)
        {
            return (uint)type;
        }

        public static uint CompilerResultTypeToByteCode(CompilerResultType type)
        {
            return (uint)type;
        }

        public static string CompilerResultTypeToString(CompilerResultType type)
        {
            return type.ToString();
        }

        /// <summary>The result type of a name, without regard to case; an unknown name throws ArgumentException.</summary>
        public static CompilerResultType StringToCompilerResultType(string text)
        {
            return (CompilerResultType)System.Enum.Parse(typeof(CompilerResultType), text, true);
        }
    }
}
