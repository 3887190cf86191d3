namespace Evrivik.Protocols
{
	/// <summary>
	/// None is the zero default and selects no preamble.
	/// </summary>
	public enum TelitPacketPreambleType
	{
		/// <summary>
		/// Undefined.
		/// </summary>
		None,
		/// <summary>
		/// Uses the short Preamble (32-bit 0xAA), which is used with the WSRB+ modems.
		/// </summary>
		Short,
		/// <summary>
		/// Uses the long Preamble (15-bit 0xAA).
		/// </summary>
		Long
	}
}
