using System;

namespace Evrivik.Protocols
{
	/// <summary>
	/// Represents the presentation of transmittance and reception of information to or from the device.
	/// </summary>
	public class DeviceOperationEventArgs : EventArgs
	{
		/// <summary>
		/// Both fields are set once in the constructor and never change afterwards.
		/// </summary>
		private DeviceOperationDirection mDirection;
		private string mData;
		/// <summary>
		/// Create argument from information transmitted (or received) to (or from) the device.
		/// </summary>
		/// <param name="direction">Operation type.</param>
		/// <param name="data">Data transmitted (or received).</param>
		public DeviceOperationEventArgs(DeviceOperationDirection direction, string data)
		{
			// Data must not be null, but an empty string is accepted.
			if (data == null) throw new ArgumentNullException("data");
			mDirection = direction;
			mData = data;
		}
		/// <summary>
		/// Operation type.
		/// </summary>
		public DeviceOperationDirection Direction { get { return mDirection; } }
		/// <summary>
		/// Data transmitted (or received).
		/// </summary>
		public string Data { get { return mData; } }
	}
}
