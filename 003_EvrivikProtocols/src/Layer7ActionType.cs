/*
 * Kinds of layer-7 steps, from reinit and wait to sending and receiving.
 */
namespace Evrivik.Protocols
{
	public enum Layer7ActionType
	{
		Reinit,
		Wait,
		Send,
		ReceiveOne,
		ReceiveActivationAck,
		ReceiveActivationCancelled,
		ReceiveLongBinaryOrActivationCancelled
	}
}
