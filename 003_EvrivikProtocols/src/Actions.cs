using System.Linq;
using Evrivik.Classes;

namespace Evrivik.Protocols
{
	/// <summary>
	/// Specifies all action types that are available while communicating via the protocol.
	/// </summary>
	public enum ActionType
	{
		/// <summary>
		/// Not yet specified whether an action is to be requested or change the accepting device by an event handler.
		/// </summary>
		None = 0,
		/// <summary>
		/// Reads the name and version of the installed software.
		/// </summary>
		ReadSoftware = 1,
		/// <summary>
		/// Writes a new software to the device. This action must be assigned an action handler or the WriteSoftware ILayer.
		/// </summary>
		WriteSoftware = 2,
		/// <summary>
		/// Reads the device configuration.
		/// </summary>
		ReadConfiguration = 3,
		/// <summary>
		/// Writes a new configuration to the device.
		/// </summary>
		WriteConfiguration = 4,
		/// <summary>
		/// Restarts the device.
		/// </summary>
		Restart = 5,
		/// <summary>
		/// Sets the internal RTC clock on the device.
		/// </summary>
		SetDateTime = 6,
		/// <summary>
		/// Uploads data to the device. Typically this is data from the Actual and Archive data classes.
		/// </summary>
		SetData = 7,
		/// <summary>
		/// Downloads data from the device. Typically this is data from the Command, Parameter and Alarm data classes.
		/// </summary>
		GetData = 8,
		/// <summary>
		/// Downloads the actual data. This is similar to GetData, but downloads specific data classes. See PacketL7ValueType.
		/// </summary>
		GetActualData = 9,
		/// <summary>
		/// Downloads the archive data. This is similar to GetData, but downloads specific data classes; See PacketL7ValueType.
		/// </summary>
		GetArchiveData = 10,
		/// <summary>
		/// Reads the whole raw data memory of the device.
		/// </summary>
		ReadFile = 11,
		/// <summary>
		/// Writes the whole raw data memory of the device.
		/// </summary>
		WriteFile = 12,
		/// <summary>
		/// Reads the user list from the device.
		/// </summary>
		ReadUsers = 13,
		/// <summary>
		/// Writes a new user or replaces the user list of the device.
		/// </summary>
		WriteUsers = 14,
		/// <summary>
		/// Reads the calibration data of the device.
		/// </summary>
		ReadCalibration = 15,
		/// <summary>
		/// Writes calibration data to the device.
		/// </summary>
		WriteCalibration = 16,
		/// <summary>
		/// Changes the state of the active device modem. This is ignored by devices that do not support this feature.
		/// </summary>
		SetModemState = 17,
		/// <summary>
		/// Closes the connection to the device.
		/// </summary>
		CloseConnection = 18
	}

	/// <summary>
	/// The state of an action or query object.
	/// </summary>
	public enum ActionState
	{
		/// <summary>
		/// The query or action has not yet started.
		/// </summary>
		Waiting = 0,
		/// <summary>
		/// The query or action is processing data.
		/// </summary>
		Processing = 1,
		/// <summary>
		/// The query or action has successfully completed.
		/// </summary>
		CompletedOK = 2,
		/// <summary>
		/// The action has completed and waits for an acknowledge. This only applies to PacketL7.
		/// </summary>
		CompletedAckWait = 3,
		/// <summary>
		/// The query or action has completed with an error.
		/// </summary>
		CompletedError = 4
	}
}
