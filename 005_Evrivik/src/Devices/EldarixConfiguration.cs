/*
 * Holds one device configuration as five collections: RTUs, data points, users, SPL actions and
 * texts. Each collection is created once and has no setter, so callers fill and clear the same
 * instances for the object's whole life.
 */
namespace Evrivik.Devices
{
    /// <summary>
    /// ELDARIX Konfiguration
    /// </summary>
    public class EldarixConfiguration : IDeviceConfiguration
    {
        DeviceObjectList rtus = new DeviceObjectList();
        DeviceDataPointList dataPoints = new DeviceDataPointList();
        DeviceUserList users = new DeviceUserList();
        DeviceSPLActionList splActions = new DeviceSPLActionList();
        DeviceTextList texts = new DeviceTextList();

        public EldarixConfiguration() { }

        /// <summary>
        /// returns RTUs[0]
        /// </summary>
        public DeviceObject RTU
        {
            get
            {
                // RTUs are kept sorted by caption, so this is the RTU with the alphabetically
                // first caption, ignoring case; the result is null when the list is empty or that
                // entry isn't a DeviceObject.
                if (rtus != null && rtus.Count > 0)
                {
                    return rtus[0] as DeviceObject;
                }
                return null;
            }
        }
        public DeviceObjectList RTUs
        {
            get { return rtus; }
        }
        public DeviceDataPointList DataPoints
        {
            get { return dataPoints; }
        }
        public DeviceUserList Users
        {
            get { return users; }
        }
        public DeviceSPLActionList SPLActions
        {
            get { return splActions; }
        }
        public DeviceTextList Texts
        {
            get { return texts; }
        }
    }
}
