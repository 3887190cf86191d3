/*
 * Handlers that pass a layer-2, layer-4 or layer-7 packet from a sender.
 */
namespace Evrivik.Protocols
{
	public delegate void PacketL2EventHandler(object sender, PacketL2 packet);
	public delegate void PacketL4EventHandler(object sender, PacketL4 packet);
	public delegate void PacketL7EventHandler(object sender, PacketL7 packet);
}
