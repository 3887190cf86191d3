namespace Evrivik.Protocols
{
	/// <summary>
    /// A delegate that provides an event handler for events that concern Connection events.
	/// </summary>
	/// <param name="sender">The Connection object that called the event.</param>
	/// <param name="e">The arguments of the event.</param>
	public delegate void ConnectionCredentialsEventHandler(object sender, ConnectionCredentialsEventArgs e);

	/// <summary>
    /// A delegate that provides an event handler for events that concern Connection events.
	/// </summary>
	/// <param name="sender">The Connection object that called the event.</param>
	/// <param name="e">The arguments of the event.</param>
	public delegate void ConnectionErrorEventHandler(object sender, ConnectionErrorEventArgs e);

	/// <summary>
    /// A delegate that provides an event handler for events that concern Connection events.
	/// </summary>
	/// <param name="sender">The Connection object that called the event.</param>
	/// <param name="e">The arguments of the event.</param>
	public delegate void ConnectionInformationEventHandler(object sender, ConnectionInformationEventArgs e);

	/// <summary>
    /// A delegate that provides an event handler for events that concern Connection events.
	/// </summary>
	/// <param name="sender">The Connection object calling the event.</param>
	/// <param name="e">The arguments of the event.</param>
	public delegate void ConnectionPacketEventHandler(object sender, ConnectionPacketEventArgs e);
}
