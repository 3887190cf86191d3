/*
 * Immutable SPL action record holding an active flag, id, caption and code buffer. The constructor
 * replaces a null caption with an empty string and a null buffer with a new BinaryBuffer, so
 * Caption and Code are never null.
 */
namespace Evrivik.Devices
{
    public class DeviceSPLAction : IDeviceSPLAction
    {
        bool isActive;
        uint id;
        string caption;
        Evrivik.Classes.BinaryBuffer code;

        public DeviceSPLAction(bool isActive, uint id, string caption, Evrivik.Classes.BinaryBuffer code)
        {
            this.isActive = isActive;
            this.id = id;
            this.caption = caption == null ? string.Empty : caption;
            this.code = code == null ? new Evrivik.Classes.BinaryBuffer() : code;
        }
        #region IDeviceObject Member

        public bool IsActive
        {
            get { return isActive; }
        }

        public uint Id
        {
            get { return id; }
        }

        public string Caption
        {
            get { return caption; }
        }

        public Evrivik.Classes.BinaryBuffer Code
        {
            get { return code; }
        }

        #endregion
    }
}
