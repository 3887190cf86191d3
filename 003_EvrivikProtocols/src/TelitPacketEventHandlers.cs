/*
 * Handler for events that pass a single TelitPacket to subscribers.
 */
namespace Evrivik.Protocols
{
	public delegate void TelitPacketEventHandler(object sender, TelitPacket packet);
}
