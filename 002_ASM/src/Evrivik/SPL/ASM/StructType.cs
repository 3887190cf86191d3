namespace Evrivik.SPL.ASM
{
    /// <summary>
    /// The record type byte of each record the compiler writes. These are device facts, chosen once here:
    /// actions, texts and values are the configuration sections of the same names (Eldarix's section
    /// addresses; their record versions 1, 2/3 and 0 are the item addresses). The zipped source has no
    /// section; 253 is chosen for it, a system record type (ConfObject.IsSystemObject).
    /// </summary>
    public enum StructType : byte
    {
        ScriptingOpCode = Evrivik.Devices.Eldarix.SectionActionsAddress,
        TextString = Evrivik.Devices.Eldarix.SectionTextsAddress,
        ScriptingVariable = Evrivik.Devices.Eldarix.SectionValuesAddress,
        ZippedSourceFile = 253
    }

    /// <summary>
    /// The type byte of a value record; the device reads it as an SPL value type.
    /// </summary>
    public enum ScriptVariableType : byte
    {
        None = (byte)Evrivik.Classes.SPLValueType.Implicit,
        UInt = (byte)Evrivik.Classes.SPLValueType.UInt32,
        Int = (byte)Evrivik.Classes.SPLValueType.Int32,
        Float = (byte)Evrivik.Classes.SPLValueType.Float32
    }
}
