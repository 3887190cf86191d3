using System;

namespace Evrivik.Protocols
{
	/// <summary>
	/// Values are implicit from None = 0, so inserting or reordering members changes every later
	/// member's number.
	/// </summary>
	public enum PacketL7ValueType
	{
		/// <summary>
		/// Specifies that no data class or alarm is defined.
		/// </summary>
		None,
		/// <summary>
		/// Specifies a Variable.Actual.Digital data class.
		/// </summary>
		Digital,
		/// <summary>
		/// Specifies a Variable.Actual.DoubleDigital data class.
		/// </summary>
		DoubleDigital,
		/// <summary>
		/// Specifies a Variable.Actual.Analog or Variable.Archive.Analog data class.
		/// </summary>
		Analog,
		/// <summary>
		/// Specifies a Parameter.Normal.1 or Parameter.Normal.2 data class.
		/// </summary>
		Double,
		/// <summary>
		/// Specifies a Variable.Archive.Counter data class.
		/// </summary>
		Counter,
		/// <summary>
		/// Specifies a Variable.Archive.LongCounter data class.
		/// </summary>
		LongCounter,
		/// <summary>
		/// Specifies a Parameter.Normal.3 data class.
		/// </summary>
		ShortBinary,
		/// <summary>
		/// Specifies a Parameter.Normal.4 data class header. Contains information on the length and type (user-defined versus standard) for the data contained in the class.
		/// </summary>
		LongBinaryHeader,
		/// <summary>
		/// Specifies a Parameter.Normal.4 data class fragment. Contents depend on type specified in LongBinaryHeader.
		/// </summary>
		LongBinaryFragment,

		/// <summary>
		/// Integer and GetData follow the documented members. Keep new members after them so the
		/// existing numbers stay.
		/// </summary>
		Integer,

		GetData
	}
}
