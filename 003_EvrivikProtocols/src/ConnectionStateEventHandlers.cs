/*
 * Delegates for connection state changes and device read or write operations.
 */
namespace Evrivik.Protocols
{
	public delegate void ConnectionStateChangedEventHandler(object sender, ConnectionEventArgs e);
	public delegate void DeviceOperationEventHandler(object sender, DeviceOperationEventArgs e);
}
