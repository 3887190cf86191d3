namespace Evrivik.Classes
{
    /// <summary>
    /// Access right of a logged-in user. The order matters: AccessRightsChecker compares the numbers
    /// (3 standard, 5 elevated, 7 top), PacketL4 maps the device's access value onto Write, System and
    /// Admin, and Layer4 starts with Read | Write | Control before a login.
    /// </summary>
    public enum AccessRight
    {
        None = 0,
        Read = 1,
        Write = 3,
        Control = 4,
        System = 5,
        Installer = 6,
        Admin = 7
    }

    public enum MessageType
    {
        Info,
        Warning,
        Error
    }

    public enum ProxyState
    {
        NoProxy,
        SystemProxy,
        ManualProxy
    }

    public enum SUIDVersion
    {
        None,
        Ver1,
        Ver2,
        Ver3
    }

    public enum DateTimePeriod
    {
        All,
        Date,
        Day,
        Week,
        Month,
        Year,
        Last
    }

    /// <summary>Type of an SPL value, as the interpreter stores it; the numbers follow the assembler's result types.</summary>
    public enum SPLValueType
    {
        Undefined = -1,
        Implicit = 0,
        UInt32 = 1,
        Int32 = 2,
        Float32 = 3
    }

    /// <summary>Type of a binary definition parameter; stored as a number in the definitions.</summary>
    public enum BinaryParameterType
    {
        Integer = 1,
        Float = 2,
        String = 3,
        Binary = 5,
        IP = 7,
        Mac = 8
    }

    /// <summary>Flags of a binary definition parameter; stored as a number in the definitions.</summary>
    [System.Flags]
    public enum BinaryParameterSettings
    {
        None = 0,
        ReadOnly = 0x01,
        Hidden = 0x02,
        BigEndian = 0x08,
        Grouped = 0x20,
        Expanded = 0x40
    }

    /// <summary>An object of the definition database: sections, items, parameters, enums and binary definitions.</summary>
    public interface IObject
    {
        int Id { get; set; }
        int ParentId { get; }
        int TypeId { get; }
        int TypeIdEx { get; }
        string Name { get; }
        string Caption { get; }
        string Description { get; }
        int Address { get; }
    }

    /// <summary>Two values kept together.</summary>
    public class Pair<T1, T2>
    {
        public T1 First;
        public T2 Second;

        public Pair(T1 first, T2 second)
        {
            First = first;
            Second = second;
        }
    }

    /// <summary>Byte sizes of a layer 7 information object address (SSPCommSettings.Layer7IOASize).</summary>
    public static class Layer7IOASize
    {
        public const int Size_2 = 2;
    }

    /// <summary>Speed codes of an RFi link (RFiCommSettings.Speed).</summary>
    public static class RFiSpeed
    {
        /// <summary>The code the RFi settings control lists as 38400 Bd.</summary>
        public const int UserDefined = 7;
    }

    /// <summary>Turns a value read at the given time into text.</summary>
    public delegate string ValueToStringDelegate(object value, System.DateTime time);
}
