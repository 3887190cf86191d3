using System;

namespace Evrivik.Protocols
{
	/// <summary>
	/// Informs the event handler that a physical device has received data.
	/// </summary>
	/// <param name="sender">The physical device.</param>
	/// <param name="e">The arguments of the event.</param>
	public delegate void PhysicalDeviceDataReceivedEventHandler(object sender, System.EventArgs e);
}
