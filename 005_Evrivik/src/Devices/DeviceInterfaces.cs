using System;
using Evrivik.Classes;

namespace Evrivik.Devices
{
    /// <summary>An object of a device configuration, kept in a DeviceObjectList by its Id.</summary>
    public interface IDeviceObjectBase
    {
        bool IsActive { get; }
        uint Id { get; }
    }

    /// <summary>A unit of the device (RTU), sorted by caption.</summary>
    public interface IDeviceObject : IDeviceObjectBase
    {
        string Caption { get; }
        string Name { get; }
        uint Address { get; }
    }

    /// <summary>A data point of the device; it turns its values into text.</summary>
    public interface IDeviceDataPoint : IDeviceObject
    {
        DataPointType Type { get; }
        string Unit { get; }
        string ValueToString(object value, DateTime? valueTimeStamp, ValueFormat? format);
    }

    /// <summary>A text of the device configuration.</summary>
    public interface IDeviceText : IDeviceObjectBase
    {
        string Text { get; }
    }

    /// <summary>A user of the device, kept by login and sorted by user name.</summary>
    public interface IDeviceUser : IDeviceObjectBase
    {
        string Login { get; }
        string Username { get; }
    }

    /// <summary>An SPL action of the device with its byte code.</summary>
    public interface IDeviceSPLAction : IDeviceObjectBase
    {
        string Caption { get; }
        BinaryBuffer Code { get; }
    }

    /// <summary>The objects a device configuration parses into.</summary>
    public interface IDeviceConfiguration
    {
        DeviceObjectList RTUs { get; }
        DeviceDataPointList DataPoints { get; }
        DeviceUserList Users { get; }
        DeviceSPLActionList SPLActions { get; }
        DeviceTextList Texts { get; }
    }
}
