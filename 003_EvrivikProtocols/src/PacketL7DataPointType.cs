/*
 * Data point categories for layer-7 packets: variable, command, parameter and alarm.
 */
namespace Evrivik.Protocols
{
	public enum PacketL7DataPointType
	{
		Variable,
		Command,
		Parameter,
		Alarm
	}
}
