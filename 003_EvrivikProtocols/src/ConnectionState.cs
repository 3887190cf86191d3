namespace Evrivik.Protocols
{
	/// <summary>
	/// Specifies the connection state of a connection implementation.
	/// </summary>
	public enum ConnectionState
	{
		/// <summary>
		/// The connection is 'Disconnected'. This is usually the default state.
		/// </summary>
		Disconnected = 0,
		/// <summary>
		/// The connection is in the process of connecting. The connect itself returns immediatly, and triggers when the connect and logon process was successful.
		/// </summary>
		Connecting = 1,
		/// <summary>
		/// The user has successfully logged on. Depending on the access rights you are now connected to a device.
		/// </summary>
		Connected = 2,
		/// <summary>
		/// The connection is now disconnecting. Any changes must be saved or aborted now, since any changes are lost, as soon as the connections switches to the 'Disconnected' state.
		/// </summary>
		Disconnecting = 3
	}
}
