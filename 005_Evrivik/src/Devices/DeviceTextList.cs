/*
 * Id-indexed, unsorted list of texts; it adds nothing to DeviceObjectList.
 */
namespace Evrivik.Devices
{
    public class DeviceTextList : DeviceObjectList<IDeviceText>
    {
        public DeviceTextList() { }
    }
}
