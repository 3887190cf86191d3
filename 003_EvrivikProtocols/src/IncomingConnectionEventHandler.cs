namespace Evrivik.Protocols
{
	/// <summary>
	/// A delegate that provides an event handler for events that concern IncomingConnection events.
	/// </summary>
	/// <param name="sender">The Connection object that called the event.</param>
	/// <param name="e">The arguments of the event.</param>
	public delegate void IncomingConnectionEventHandler(object sender, IncomingConnectionEventArgs e);

	/// <summary>
	/// A delegate that provides an event handler for events that concern IncomingConnection events.
	/// </summary>
	/// <param name="sender">The Connection object that called the event.</param>
	/// <param name="e">The arguments of the event.</param>
	public delegate void IncomingConnectionStateChangedEventHandler(object sender, IncomingConnectionStateChangedEventArgs e);
}
