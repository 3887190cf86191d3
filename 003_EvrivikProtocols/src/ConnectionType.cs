using Evrivik.Classes;

namespace Evrivik.Protocols
{
	/// <summary>
	/// Specifies the type of connection.
	/// </summary>
	public enum ConnectionType
	{
		/// <summary>
		/// To be defined.
		/// </summary>
		None,
		/// <summary>
		/// This is a simple connection type which is used for bridging a data stream (e.g. by using a cable).
		/// </summary>
		Terminal,
		/// <summary>
		/// Specifies a RS232 connection type database. Use this if you have a serial cable and a device which does not support bridging.
		/// </summary>
		RS232,
		/// <summary>
		/// Specifies a radio telemetry (RFi) connection type database. Use this if you have a R1B, R4R, Telit, NavCom or any other modem layer.
		/// </summary>
		RFi,
		/// <summary>
		/// Specifies a client connection type database over TCP.
		/// </summary>
		Tcp,
		/// <summary>
		/// Specifies a server connection type database over TCP.
		/// </summary>
		TcpServer,
		/// <summary>
		/// Specifies the client side of a server connection over TCP.
		/// </summary>
		TcpServer_Client,
		/// <summary>
		/// Specifies a serial RS485 bus connection (a serial port that is not used as a terminal).
		/// </summary>
		RS485
	}
}
