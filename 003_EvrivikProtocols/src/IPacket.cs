using System;

namespace Evrivik.Protocols
{
	/// <summary>
	/// This interface provides a standard definition for packets that take place in a queue.
	/// </summary>
	public interface IPacket
	{
        /// <summary>
        /// The time at which the packet was received (or was tried to be send, if it is a packet to send).
        /// </summary>
        /// <value>The time stamp of the packet.</value>
		DateTime TimeStamp { get; set; }

        /// <summary>
        /// Returns the packet as a raw-bytes packet.
        /// </summary>
        /// <returns>The packet as a raw-bytes packet.</returns>
        byte[] ToBytes();
	}
}
