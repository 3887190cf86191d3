/*
 * Immutable description of a device object: an active flag, id, caption, name and address, all
 * fixed by the constructor and exposed read-only. Caption and name are stored as passed, so they
 * can be null, unlike the text and user records, which replace null with empty strings.
 */
namespace Evrivik.Devices
{
    public class DeviceObject : IDeviceObject
    {
        bool isActive;
        uint id;
        string caption;
        string name;
        uint address;

        public DeviceObject(bool isActive, uint id, string caption, string name, uint address)
        {
            this.isActive = isActive;
            this.id = id;
            this.caption = caption;
            this.name = name;
            this.address = address;
        }

        #region IDeviceObject Member

        public uint Id
        {
            get { return id; }
        }

        public string Caption
        {
            get { return caption; }
        }

        public string Name
        {
            get { return name; }
        }

        public uint Address
        {
            get { return address; }
        }

        public bool IsActive
        {
            get { return isActive; }
        }

        #endregion
    }

}
