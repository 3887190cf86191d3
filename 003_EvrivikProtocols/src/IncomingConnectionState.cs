/*
 * Outcomes of an incoming connection: accepted, reasons for rejection, or disconnected.
 */
namespace Evrivik.Protocols
{
	public enum IncomingConnectionState
	{
		None,

		Accepted,
		Rejected,
		Rejected_MaxClients,
		Rejected_IPAddress,
		Disconnected,
	}
}
