/*
 * Immutable text entry with an active flag and an id; a null text becomes an empty string, so Text
 * is never null.
 */
namespace Evrivik.Devices
{
    public class DeviceText : IDeviceText
    {
        bool isActive;
        uint id;
        string text;

        public DeviceText(bool isActive, uint id, string text)
        {
            this.isActive = isActive;
            this.id = id;
            this.text = text == null ? string.Empty : text;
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

        public string Text
        {
            get { return text; }
        }

        #endregion
    }
}
