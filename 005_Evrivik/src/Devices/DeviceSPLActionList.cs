/*
 * Id-indexed, unsorted list of SPL actions; it adds nothing to DeviceObjectList.
 */
namespace Evrivik.Devices
{
    public class DeviceSPLActionList : DeviceObjectList<IDeviceSPLAction>
    {
        public DeviceSPLActionList() { }
    }
}
