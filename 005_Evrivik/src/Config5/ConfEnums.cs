namespace Evrivik.Config5
{
    /// <summary>Type of a configuration parameter; stored as a number in the definitions.</summary>
    public enum ConfParameterType
    {
        None = 0,
        Integer = 1,
        Float = 2,
        String = 3,
        VarString = 4,
        Binary = 5,
        VarBinary = 6,
        IP = 7,
        Mac = 8,
        Group = 9,
        Custom = 10
    }

    /// <summary>Flags of a configuration parameter; stored as a number in the definitions.</summary>
    [System.Flags]
    public enum ConfParameterSettings
    {
        None = 0,
        Visible = 0x01,
        Editable = 0x02,
        Required = 0x04,
        BigEndian = 0x08,
        Basic = 0x10,
        Grouped = 0x20,
        Expanded = 0x40,
        ItemCaption = 0x80
    }

    /// <summary>Flags of a configuration item; stored as a number in the definitions.</summary>
    [System.Flags]
    public enum ConfItemSettings
    {
        None = 0,
        Obsolete = 0x01
    }

    /// <summary>How a configuration object got its values.</summary>
    public enum ConfObjectState
    {
        Invalid,
        ParsedOK,
        ParsedUnknown,
        UserSetOK,
        UserSetUknown
    }

    /// <summary>Transfer state of a configuration value.</summary>
    public enum ConfValueState
    {
        None,
        Reading,
        Writing
    }

    /// <summary>A test of one parameter of a configuration object, such as its visibility or range.</summary>
    public delegate bool ConfObjectParameterTestDelegate(ConfObject Object, ConfParameter Parameter);
}
