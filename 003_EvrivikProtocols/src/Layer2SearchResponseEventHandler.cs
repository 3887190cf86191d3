/*
 * Handler for layer-2 search responses, plus the kinds of RFi modem.
 */
namespace Evrivik.Protocols
{
	public delegate void Layer2SearchResponseEventHandler(object sender, Layer2SearchResponseEventArgs e);

	public enum Layer2RFiType
	{
		None,
		Evrivik,
		Telit
	}
}
