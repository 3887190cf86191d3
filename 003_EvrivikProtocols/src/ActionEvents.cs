namespace Evrivik.Protocols
{
	/// <summary>
	/// Informs the event handler about a data packet received by the assigned action.
	/// </summary>
	/// <param name="action">The action that received the data.</param>
	/// <param name="Packet">The PacketL7 object containing all the information specified in the protocol.</param>
	public delegate void ActionDataReceivedEventHandler(EvrivikAction action, PacketL7 Packet);

	/// <summary>
	/// Informs the event handler about completing an action.
	/// </summary>
	/// <param name="connection">The connection the action operated on.</param>
	/// <param name="action">The action object.</param>
	public delegate void ActionCompletedEventHandler(Connection connection, EvrivikAction action);

	/// <summary>
	/// Provides an event handler that informs about a specific point of an action.
	/// </summary>
	/// <param name="action">The action object.</param>
	public delegate void ActionEventHandler(EvrivikAction action);

	/// <summary>
	/// Provides an event handler informing about the state of a file transfer using an action.
	/// </summary>
	/// <param name="action">The action object that requested or invoked the file transfer.</param>
	/// <param name="size">Either the total size of the file or the total size read and written.</param>
	public delegate void ActionFileTransferEventHandler(EvrivikAction action, long size);
}
