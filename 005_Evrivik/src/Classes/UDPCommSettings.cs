/*
 * A serializable UDP settings type that adds nothing to its TCP base.
 */
using System;

namespace Evrivik.Classes
{
	[Serializable]
	public class UdpCommSettings : TcpCommSettings
	{
		public UdpCommSettings() {}
	}
}
