namespace Evrivik.Devices
{
    /// <summary>Kind of a data point; the values are the device's data type codes (see Eldarix.DataType*).</summary>
    public enum DataPointType
    {
        None = 0,
        Digital = 2,
        DoubleDigital = 3,
        Analog = 4,
        Counter = 6,
        LongCounter = 7,
        Integer = 11
    }

    /// <summary>How a data point's value is shown: as it is, as a date/time, or its own time stamp.</summary>
    public enum ValueFormat
    {
        Default,
        AsDate,
        AsTime,
        AsDateTime,
        DateOfValue,
        TimeOfValue,
        DateTimeOfValue
    }

    public enum ADConverterType
    {
        Unipolar,
        Bipolar
    }

    public enum ADConverterRange
    {
        Bits8,
        Bits12,
        Bits16,
        Bits24,
        Bits32
    }

    public enum AgilentMeasurement
    {
        NotSet,
        VoltageDC,
        VoltageAC,
        CurrentDC,
        CurrentAC
    }

    public enum ArchiveType
    {
        Unknown,
        ARA,
        ARC
    }

    /// <summary>Functions a device type supports, named in the device catalogue.</summary>
    public enum DeviceFunction
    {
        FileSystemInternal,
        FileSystemExternal
    }

    /// <summary>Whether a device action runs by itself after connecting (Read) or on request (Manual).</summary>
    public enum DeviceActionMode
    {
        Read,
        Manual
    }

    /// <summary>Device actions, named in the device catalogue and stored as numbers in the connection settings.</summary>
    public enum DeviceActionType
    {
        None
    }
}
