/*
 * Whether a device operation reads from or writes to the device.
 */
namespace Evrivik.Protocols
{
	public enum DeviceOperationDirection
	{
		Read, Write
	}
}
