/*
 * Builds, encodes and parses layer-7 packets made of a sync byte, a 16-bit length, a type byte, a
 * cause of transmission, a 16-bit common object address and a list of data items, and turns
 * information object addresses into text labels. The type byte is held twice: as the raw Type
 * value and as four decoded fields (service flag, data point type, timestamp flag, value type).
 * Setting Type decodes the byte into those fields, and setting any of the fields rebuilds the byte
 * through UpdateType. ToBytes writes a zero length first and patches it after the data items are
 * appended. Parse uses Length as a byte budget for the header and then hands the reader to
 * PacketL7Data.Parse for each item.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using Evrivik.Conversion;

namespace Evrivik.Protocols
{
	/// <summary>
	/// Implementation of protocols according to documents:
	/// 1) Popis_VH_communication_protocols_v3.18_SVN2628.pdf
	/// 2) Popis_protokolu_IEC-101_v3.14_(SCTP13).pdf (draft)
	/// </summary>
	public class PacketL7 : IPacket
	{
		#region Constants Definition
		// Sync byte
		public const byte Sync						= 0x86;

		// Packet type flags:
		public const uint BitServicePacket			= 0x80;
		/// <summary>
		/// Bits 5 and 6 of the type byte select one of the four DataPoint values below. For
		/// example, type 0x94 has the service bit 0x80, the timestamp bit 0x10, data point bits
		/// 0x00 (Variable) and value nibble 0x04 (Analog).
		/// </summary>
		public const uint BitDataPointType			= 0x60;
		public const uint BitTimestamp				= 0x10;
		/// <summary>
		/// The low nibble holds the value type. Nibbles without a constant below (0x00, 0x01, 0x0C
		/// to 0x0E) decode to PacketL7ValueType.None in the Type setter.
		/// </summary>
		public const uint BitValueType				= 0x0F;

		// Packet types mask:
		public const uint DataPointVariable			= 0x00;
		/// <summary>
		/// These are already shifted into the 0x60 field, so they are OR'd into the type byte as
		/// they are and compared against type &amp; BitDataPointType without shifting.
		/// </summary>
		public const uint DataPointCommand			= 0x20;
		public const uint DataPointParameter		= 0x40;
		public const uint DataPointAlarm			= 0x60;

		public const uint ValueDigital				= 0x02;
		public const uint ValueDoubleDigital		= 0x03;
		public const uint ValueAnalog				= 0x04;
		public const uint ValueDouble				= 0x05;
		public const uint ValueCounter				= 0x06;
		public const uint ValueLongCounter			= 0x07;
		public const uint ValueShortBinary			= 0x08;
		public const uint ValueLongBinaryHeader		= 0x09;
		public const uint ValueLongBinaryFragment	= 0x0A;
		public const uint ValueInteger				= 0x0B;
		public const uint ValueGetData				= 0x0F;

		// Defaut max size of data segment
		public const uint DefaultMaxDataSegmentLength = 200;

		// Default field sizes:
		public const int DefaultUpdateIOASize = 3;
		public const int DefaultIOASize = 2;


		// From IEC60870-5-101 (used by Spinel 4):

		/// <summary>
		/// Periodic, cyclic, value.
		/// </summary>
		public const uint COT_Periodic_Cyclic_Value = 1;
		
		/// <summary>
		/// Background value.
		/// </summary>
		public const uint COT_Background_Value = 2;
		
		/// <summary>
		/// Spontaneous value.
		/// </summary>
		public const uint COT_Spontaneous_Value = 3;
		
		/// <summary>
		/// Initialized value.
		/// </summary>
		public const uint COT_Initialized_Value = 4;
		
		/// <summary>
		/// Request value, response to Activation RV or Activation SET.
		/// </summary>
		public const uint COT_Requested_Value = 5;
		
		/// <summary>
		/// Activation.
		/// </summary>
		public const uint COT_Activation = 6;
		
		/// <summary>
		/// Activation confirmation.
		/// </summary>
		public const uint COT_Activation_ACK = 7;
		
		/// <summary>
		/// Deactivation.
		/// </summary>
		public const uint COT_Deactivation = 8;
		
		/// <summary>
		/// Deactivation confirmation.
		/// </summary>
		public const uint COT_Deactivation_ACK = 9;
		
		/// <summary>
		/// Activation cancelled.
		/// </summary>
		public const uint COT_Activation_Cancelled = 10;
		
		/// <summary>
		/// Return value of the remote command from the SPINEL when the device does not evaluate the 9. bit (GT – general Type) of the Layer 2 packet.
		/// </summary>
		public const uint COT_Remote_Command_Return_Value = 11;

		/// <summary>
		/// Return value of the local command from the SPINEL, or the remote command if the device evaluates the 9. bit (GT – General type) of the Layer 2 packet.
		/// </summary>
		public const uint COT_Local_Command_Return_Value = 12;
		
		/// <summary>
		/// File transfer.
		/// </summary>
		public const uint COT_File_Transfer = 13;
		
		/// <summary>
		/// General interrogation for the actual values.
		/// </summary>
		public const uint COT_GI_Value_For_Actuals = 20;
		
		/// <summary>
		/// General interrogation for the archive values.
		/// </summary>
		public const uint COT_GI_Value_For_Archives = 37;
		
		/// <summary>
		/// General command, read all data.
		/// </summary>
		public const uint COT_Command_Read_All_Data = 48;
		
		/// <summary>
		/// General command, read changed data.
		/// </summary>
		public const uint COT_Command_Read_Changed_Data = 49;

		/// <summary>
		/// General command, read actual data.
		/// </summary>
		public const uint COT_Command_Read_Actual_Data = 50;

		/// <summary>
		/// General command, read archive data.
		/// </summary>
		public const uint COT_Command_Read_Archive_Data = 51;
		
		/// <summary>
		/// General command, read all specified data.
		/// </summary>
		public const uint COT_Command_Read_All_Specified_Data = 52;

		/// <summary>
		/// General command, read changed specified data.
		/// </summary>
		public const uint COT_Command_Read_Changed_Specified_Data = 53;

		/// <summary>
		/// General command, read actual specified data.
		/// </summary>
		public const uint COT_Command_Read_Actual_Specified_Data = 54;

		/// <summary>
		/// General command, read archive specified data.
		/// </summary>
		public const uint COT_Command_Read_Archive_Specified_Data = 55;
		
		/// <summary>
		/// Decimal value to set bit of error condition.
		/// </summary>
		public const uint COT_ErrorBit = 0x40;


		/// <summary>
		/// Service object addresses; IOAToString maps each of these to a label, and some of them
		/// act as the first of a run of consecutive addresses.
		/// </summary>
		public const uint IOA_Software                             = 0x0001;
		public const uint IOA_Configuration                        = 0x0002;
		public const uint IOA_DateTime                             = 0x0003;
		public const uint IOA_Restart                              = 0x0004;
		public const uint IOA_SWID                                 = 0x0005;
		public const uint IOA_SpontaneousMode                      = 0x0006;
		public const uint IOA_ProductSerialNumber                  = 0x0007;
		public const uint IOA_ObjectName                           = 0x0008;
		public const uint IOA_CountersCount                        = 0x0009;
		public const uint IOA_SystemLog                            = 0x000A;
		public const uint IOA_SystemVariables                      = 0x000B;
		public const uint IOA_Users                                = 0x000C;
		public const uint IOA_Calibration                          = 0x000D;
		public const uint IOA_ServiceUser                          = 0x000E;
		public const uint IOA_Manufacturer                         = 0x000F;
		public const uint IOA_ServerUser                           = 0x0019;
		public const uint IOA_SecurityLog                          = 0x0010;
		public const uint IOA_COA                                  = 0x0011;
		public const uint IOA_PortSpeed                            = 0x0012;
		public const uint IOA_PortEcho                             = 0x0013;
		public const uint IOA_SerialNumbersList                    = 0x0014;
		public const uint IOA_MainboardSUID                        = 0x0015;
		public const uint IOA_WorkMode                             = 0x0016;
		public const uint IOA_EEPROMSize                           = 0x0017;
		public const uint IOA_EEPROMBinary                         = 0x0018;

		public const uint IOA_GlobalError                          = 0x001A;

		public const uint IOA_EraseAll_SystemLog                   = 0x001D;
		public const uint IOA_EraseOne_SystemVariable              = 0x001E;
		public const uint IOA_EraseAll_SystemVariables             = 0x001F;

		/// <summary>
		/// Each battery constant starts a run of four addresses that IOAToString labels with a
		/// letter: 0x20 to 0x23, 0x24 to 0x27, 0x28 to 0x2B and 0x30 to 0x33.
		/// </summary>
		public const uint IOA_BatteryChange                        = 0x0020;
		public const uint IOA_BatteryVoltage                       = 0x0024;
		public const uint IOA_BatteryTime                          = 0x0028;
		public const uint IOA_BatteryEnergy                        = 0x0030;
		public const uint IOA_BatteriesStatus                      = 0x0038;
		public const uint IOA_BatteriesInputs                      = 0x0039;
		public const uint IOA_PowerCurrSetup                       = 0x003B;

		public const uint IOA_FileTransfer                         = 0x0040;
		public const uint IOA_FileName                             = 0x0041;
		public const uint IOA_DirContents                          = 0x0042;
		public const uint IOA_FileDelete                           = 0x0043;
		public const uint IOA_FreeSpace                            = 0x0044;
		public const uint IOA_FileRename                           = 0x0045;
		public const uint IOA_MakeDir                              = 0x0046;
		public const uint IOA_FileCopy                             = 0x0047;
		public const uint IOA_FormatDrive                          = 0x0048;
		public const uint IOA_FileTransferSpecial                  = 0x0049;

		/// <summary>
		/// First of sixteen consecutive counter addresses, 0x50 to 0x5F, that IOAToString labels
		/// with an index from 0 to 15.
		/// </summary>
		public const uint IOA_CounterValues                        = 0x0050;

		public const uint IOA_ReadDevice                           = 0x0066;
		public const uint IOA_ActivateTransfer                     = 0x0067;
		public const uint IOA_CancelTransfer                       = 0x0068;

		public const uint IOA_DeleteArchive                        = 0x00C8;
		public const uint IOA_DeleteAllConfiguredArchives          = 0x00C9;
		public const uint IOA_DeleteDataPointDefaultValue          = 0x00CA;
		public const uint IOA_DeleteAllArchives                    = 0x00CB;
		public const uint IOA_BlockDataPoint                       = 0x00CC;
		public const uint IOA_UnblockDataPoint                     = 0x00CD;
		public const uint IOA_BlockAllDataPoints                   = 0x00CE;
		public const uint IOA_DeleteAllDefaultValues               = 0x00CF;


		/// <summary>
		/// From here the groups start at the hex form of round decimal numbers: 0x03E8 is 1000,
		/// 0x044C is 1100, 0x0578 is 1400, 0x07D0 is 2000, 0x0AF0 is 2800 and 0x0BB8 is 3000.
		/// </summary>
		public const uint IOA_CalibrationParameters                = 0x03E8;
		public const uint IOA_ADConverterValue                     = 0x03E9;
		public const uint IOA_DAConverterValue                     = 0x03EA;
		public const uint IOA_DataFlashWriteInfo                   = 0x044C;
		public const uint IOA_DataFlashSecurityRegisterUser        = 0x044D;
		public const uint IOA_DataFlashSecurityRegisterFactory     = 0x044E;
		public const uint IOA_DataFlashStatistics                  = 0x044F;
		public const uint IOA_DataFlashBAD                         = 0x0450;
		public const uint IOA_RTCSetup                             = 0x0578;

		public const uint IOA_SPLDebug                             = 0x07D0;
		public const uint IOA_SPLBreak                             = 0x07D1;
		public const uint IOA_SPLStopRunStep                       = 0x07D2;
		public const uint IOA_SPLSpontaneousMode                   = 0x07D3;
		public const uint IOA_SPLStateInformation                  = 0x07D4;
		public const uint IOA_SPLRegisterW                         = 0x07D5;
		public const uint IOA_SPLRegisterCNT                       = 0x07D6;
		public const uint IOA_SPLRegisterCTC                       = 0x07D7;
		public const uint IOA_SPLRegisterALR                       = 0x07D8;
		public const uint IOA_SPLBreakpointSet                     = 0x07D9;

		public const uint IOA_ModemState                           = 0x0AF0;
		public const uint IOA_GSMModemFacilityLock                 = 0x0AF1;
		public const uint IOA_ChangePin                            = 0x0AF2;
		public const uint IOA_PinUnlock                            = 0x0AF3;

		public const uint IOA_RFiSettings                          = 0x0BB8;
		public const uint IOA_RFiSoftware                          = 0x0BB9;
		public const uint IOA_RFiSoftwareChange                    = 0x0BBA;
		public const uint IOA_RFiSoftwareVersion                   = 0x0BBB;

		// Packet type size
		public const int TypeSize							= 1;

		// COT size
		public const int COTSize							= 1;
		
		// COA size
		public const int COASize							= 2;

		// Fragment length size
		public const int FragmentLenSize					= 2;
		#endregion


		#region Class Data
		// Optional field size in bytes
		private int ioaSize;

		// Packet length
		private uint length;

		// 0x00: Regular data
		// 0x10: includes timestamp
		// 0x20: command
		// 0x30: command with time stamp
		// 0x40: parameter
		// 0x50: parameter with time stamp
		// 0x60: alarm
		// 0x70: alarm with time stamp
		// 0x02: digital values
		// 0x03: double digital values
		// 0x04: analogue values
		// 0x05: double analogue values
		// 0x06: counter values
		// 0x07: double counter values
		// 0x08: short binary data
		// 0x09: long binary data header
		// 0x0A: long binary data fragment
		// 0x0B: unsigned int value
		// 0x0F: name
		// 0x80: service packet (optional)
		private uint type;

		/// <summary>
		/// These four fields are the decoded parts of type. The Type setter fills them from the
		/// byte, and their property setters rebuild type through UpdateType, so both views stay in
		/// step as long as changes go through the properties.
		/// </summary>
		private bool isService;

		private PacketL7DataPointType dataPointType;

		private bool timeStampPresent;

		private PacketL7ValueType valueType;

		// Cause of transmition
		private uint cot;

		// Common object address:
		private uint coa;

		/// <summary>
		/// Returns a label for an information object address. Addresses in the battery and counter
		/// runs share one format string and get an index filled in, and any address without a case
		/// comes back as its decimal number.
		/// </summary>
		public static string IOAToString(uint IOA)
        {
			switch (IOA)
			{
				case IOA_Software: return Strings.Software;
				case IOA_Configuration: return Strings.Configuration;
				case IOA_DateTime: return Strings.DateTime;
				case IOA_Restart: return Strings.Restart;
				case IOA_SWID: return Strings.SWID;
				case IOA_SpontaneousMode: return Strings.SpontaneousMode;
				case IOA_ProductSerialNumber: return Strings.ProductSerialNumber;
				case IOA_ObjectName: return Strings.ObjectName;
				case IOA_CountersCount: return Strings.CountersCount;
				case IOA_SystemLog: return Strings.SystemLog;
				case IOA_SystemVariables: return Strings.SystemVariables;
				case IOA_Users: return Strings.Users;
				case IOA_Calibration: return Strings.Calibration;
				case IOA_ServiceUser: return Strings.ServiceUser;
				case IOA_Manufacturer: return Strings.Manufacturer;
				case IOA_SecurityLog: return Strings.SecurityLog;
				case IOA_COA: return Strings.COA;
				case IOA_PortSpeed: return Strings.PortSpeed;
				case IOA_PortEcho: return Strings.PortEcho;
				case IOA_SerialNumbersList: return Strings.SerialNumbersList;
				case IOA_MainboardSUID: return Strings.MainboardSUID;
				case IOA_WorkMode: return Strings.WorkMode;
				case IOA_EEPROMSize: return Strings.EEPROMSize;
				case IOA_EEPROMBinary: return Strings.EEPROMBinary;
				case IOA_GlobalError: return Strings.GlobalError;
				case IOA_EraseAll_SystemLog: return Strings.EraseAll_SystemLog;
				case IOA_EraseOne_SystemVariable: return Strings.EraseOne_SystemVariable;
				case IOA_EraseAll_SystemVariables: return Strings.EraseAll_SystemVariables;
				// The letter is found by adding the offset within the run to 0x41. For example,
				// IOA 0x22 gives 0x41 + 0x22 - 0x20 = 0x43, which is 'C'.
				case IOA_BatteryChange: 
				case IOA_BatteryChange+ 1: 
				case IOA_BatteryChange+ 2: 
				case IOA_BatteryChange+ 3: return string.Format(Strings.BatteryChange, (char)(IOA_FileName + IOA - IOA_BatteryChange));
				case IOA_BatteryVoltage:
				case IOA_BatteryVoltage + 1:
				case IOA_BatteryVoltage + 2:
				case IOA_BatteryVoltage + 3: 
					return string.Format(Strings.BatteryVoltage, (char)(IOA_FileName + IOA - IOA_BatteryVoltage));
				case IOA_BatteryTime:
				case IOA_BatteryTime + 1:
				case IOA_BatteryTime + 2:
				case IOA_BatteryTime + 3: 
					return string.Format(Strings.BatteryTime, (char)(IOA_FileName + IOA - IOA_BatteryTime));
				case IOA_BatteryEnergy:
				case IOA_BatteryEnergy + 1:
				case IOA_BatteryEnergy + 2:
				case IOA_BatteryEnergy + 3: return string.Format(Strings.BatteryEnergy, (char)(IOA_FileName + IOA - IOA_BatteryEnergy));
				case IOA_BatteriesStatus: return Strings.BatteriesStatus;
				case IOA_BatteriesInputs: return Strings.BatteriesInputs;
				case IOA_PowerCurrSetup: return Strings.PowerCurrSetup;
				case IOA_FileTransfer: return Strings.FileTransfer;
				case IOA_FileName: return Strings.FileName;
				case IOA_DirContents: return Strings.DirContents;
				case IOA_FileDelete: return Strings.FileDelete;
				case IOA_FreeSpace: return Strings.FreeSpace;
				case IOA_FileRename: return Strings.FileRename;
				case IOA_MakeDir: return Strings.MakeDir;
				case IOA_FileCopy: return Strings.FileCopy;
				case IOA_FormatDrive: return Strings.FormatDrive;
				case IOA_FileTransferSpecial: return Strings.FileTransferSpecial;
				// Any of the sixteen counter addresses gives the same format string with a numeric
				// index. For example, 0x53 gives 0x53 - 0x50 = 3.
				case IOA_CounterValues:
				case IOA_CounterValues + 1:
				case IOA_CounterValues + 2:
				case IOA_CounterValues + 3:
				case IOA_CounterValues + 4:
				case IOA_CounterValues + 5:
				case IOA_CounterValues + 6:
				case IOA_CounterValues + 7:
				case IOA_CounterValues + 8:
				case IOA_CounterValues + 9:
				case IOA_CounterValues + 10:
				case IOA_CounterValues + 11:
				case IOA_CounterValues + 12:
				case IOA_CounterValues + 13:
				case IOA_CounterValues + 14:
				case IOA_CounterValues + 15:	return string.Format(Strings.CounterValues, IOA - IOA_CounterValues);
				case IOA_ReadDevice: return Strings.ReadDevice;
				case IOA_ActivateTransfer: return Strings.ActivateTransfer;
				case IOA_CancelTransfer: return Strings.CancelTransfer;
				case IOA_DeleteArchive: return Strings.DeleteArchive;
				case IOA_DeleteAllConfiguredArchives: return Strings.DeleteAllConfiguredArchives;
				case IOA_DeleteDataPointDefaultValue: return Strings.DeleteDataPointDefaultValue;
				case IOA_DeleteAllArchives: return Strings.DeleteAllArchives;
				case IOA_BlockDataPoint: return Strings.BlockDataPoint;
				case IOA_UnblockDataPoint: return Strings.UnblockDataPoint;
				case IOA_BlockAllDataPoints: return Strings.BlockAllDataPoints;
				case IOA_DeleteAllDefaultValues: return Strings.DeleteAllDefaultValues;
				case IOA_CalibrationParameters: return Strings.CalibrationParameters;
				case IOA_ADConverterValue: return Strings.ADConverterValue;
				case IOA_DAConverterValue: return Strings.DAConverterValue;
				case IOA_DataFlashWriteInfo: return Strings.DataFlashWriteInfo;
				case IOA_DataFlashSecurityRegisterUser: return Strings.DataFlashSecurityRegisterUser;
				case IOA_DataFlashSecurityRegisterFactory: return Strings.DataFlashSecurityRegisterFactory;
				case IOA_DataFlashStatistics: return Strings.DataFlashStatistics;
				case IOA_DataFlashBAD: return Strings.DataFlashBAD;
				case IOA_RTCSetup: return Strings.RTCSetup;
				case IOA_SPLDebug: return Strings.SPLDebug;
				case IOA_SPLSpontaneousMode: return Strings.SPLSpontaneousMode;
				case IOA_SPLBreak: return Strings.SPLBreak;
				case IOA_SPLStopRunStep: return Strings.SPLStopRunStep;
				case IOA_SPLStateInformation: return Strings.SPLStateInformation;
				case IOA_SPLRegisterW: return Strings.SPLRegisterW;
				case IOA_SPLRegisterCNT: return Strings.SPLRegisterCNT;
				case IOA_SPLRegisterCTC: return Strings.SPLRegisterCTC;
				case IOA_SPLRegisterALR: return Strings.SPLRegisterALR;
				case IOA_SPLBreakpointSet: return Strings.SPLBreakpointSet;
				case IOA_ModemState: return Strings.GSMModemState;
				case IOA_GSMModemFacilityLock: return Strings.GSMModemFacilityLock;
				case IOA_ChangePin: return Strings.GSMModemChangePin;
				case IOA_PinUnlock: return Strings.GSMModemPinUnlock;
				case IOA_RFiSettings: return Strings.RFiSettings;
				case IOA_RFiSoftware: return Strings.RFiSoftware;
				case IOA_RFiSoftwareChange: return Strings.RFiSoftwareChange;
				case IOA_RFiSoftwareVersion: return Strings.RFiSoftwareVersion;
				// The fallback is the decimal form, so 0x1B comes out as "27", not as hex.
				default: return IOA.ToString();
			}
        }

		#endregion

		#region Extended Properties
			
		/// <summary>
		/// Set when the object is created. Parse sets it again to DateTime.Now, and the copy
		/// constructor replaces it with the source's value.
		/// </summary>
		private DateTime timestamp = DateTime.Now;
		
		/// <summary>
		/// The Data property hands out this same list, so callers add items to the packet directly
		/// through it.
		/// </summary>
		private List<PacketL7Data> data = new List<PacketL7Data>();
		#endregion

		#region Constructors
		/// <summary>
		/// Construct basic packet that can be filled with data and encoded
		/// into bytes array.
		/// </summary>
		/// <param name="ioaSize">Information Object Address size.</param>
		public PacketL7(int ioaSize)
		{
			// The value is stored without any check. The type byte stays 0 until a setter runs.
			this.IOASize = ioaSize;
		}

		/// <summary>
		/// Create a deep copy of source packet.
		/// </summary>
		/// <param name="Source"></param>
		public PacketL7(PacketL7 Source)
		{
			// The backing fields are copied directly rather than through the properties, so
			// UpdateType does not run and the type byte is carried over exactly, including any
			// bits it would not rebuild.
			this.ioaSize = Source.ioaSize;
			this.length = Source.length;
			this.type = Source.type;
			this.isService = Source.isService;
			this.dataPointType = Source.dataPointType;
			this.timeStampPresent = Source.timeStampPresent;
			this.valueType = Source.valueType;
			this.timestamp = Source.timestamp;
			this.cot = Source.cot;
			this.coa = Source.coa;

			// Each item is rebuilt by the PacketL7Data constructor, which receives the new packet
			// and the source item, so the copy does not share list entries with the source.
			foreach (PacketL7Data dataP in Source.data) {
				this.data.Add(new PacketL7Data(this, dataP));
			}
		}
		#endregion

		#region Properties
		public int IOASize
		{
			get { return this.ioaSize; }
			set { this.ioaSize = value; }
		}

		/// <summary>
		/// Counts the bytes after the two-byte length field. Parse reads it from the input, and
		/// ToBytes overwrites it with the encoded size, so a value set by hand does not reach the
		/// output.
		/// </summary>
		public uint Length
		{
			get { return this.length; }
			set { this.length = value; }
		}

		/// <summary>
		/// Setting the raw byte decodes it into the four cached fields. Reading it returns whatever
		/// was last set or rebuilt.
		/// </summary>
		public uint Type
		{
			get { return this.type; }
			set
			{
				this.type = value;
				// Each part is taken from its own mask, so one byte such as 0x94 sets isService
				// true, dataPointType Variable, timeStampPresent true and valueType Analog in a
				// single assignment.
				this.isService = (type & BitServicePacket) == BitServicePacket;
				// Because the 0x60 mask allows only four values, Variable is reached through
				// default when the bits are 0x00.
				switch (type & BitDataPointType)
				{
					case DataPointCommand: this.dataPointType = PacketL7DataPointType.Command; break;
					case DataPointParameter: this.dataPointType = PacketL7DataPointType.Parameter; break;
					case DataPointAlarm: this.dataPointType = PacketL7DataPointType.Alarm; break;
					default: this.dataPointType = PacketL7DataPointType.Variable; break;
				}
				this.timeStampPresent = (type & BitTimestamp) == BitTimestamp;
				// Any nibble without a case, for example 0x0C, becomes None. UpdateType will then
				// drop that nibble when the byte is next rebuilt.
				switch (type & BitValueType)
				{
					case ValueDigital: this.valueType = PacketL7ValueType.Digital; break;
					case ValueDoubleDigital: this.valueType = PacketL7ValueType.DoubleDigital; break;
					case ValueAnalog: this.valueType = PacketL7ValueType.Analog; break;
					case ValueDouble: this.valueType = PacketL7ValueType.Double; break;
					case ValueCounter: this.valueType = PacketL7ValueType.Counter; break;
					case ValueLongCounter: this.valueType = PacketL7ValueType.LongCounter; break;
					case ValueShortBinary: this.valueType = PacketL7ValueType.ShortBinary; break;
					case ValueLongBinaryHeader: this.valueType = PacketL7ValueType.LongBinaryHeader; break;
					case ValueLongBinaryFragment: this.valueType = PacketL7ValueType.LongBinaryFragment; break;
					case ValueInteger: this.valueType = PacketL7ValueType.Integer; break;
					case ValueGetData: this.valueType = PacketL7ValueType.GetData; break;
					default: this.valueType = PacketL7ValueType.None; break;
				}
			}
		}

		public DateTime TimeStamp
		{
			get { return this.timestamp; }
			set { this.timestamp = value; }
		}

		/// <summary>
		/// Always the inverse of IsService. Its setter goes through IsService, so the type byte is
		/// rebuilt as well.
		/// </summary>
		public bool IsTechnology
		{
			get { return !this.IsService; }
			set { this.IsService = !value; }
		}

		/// <summary>
		/// Each decoded-field setter stores its value and then calls UpdateType, so Type reflects
		/// the change immediately.
		/// </summary>
		public bool IsService
		{
			get { return this.isService; }
			set
			{
				this.isService = value;
				UpdateType();
			}
		}

		public PacketL7DataPointType DataPointType
		{
			get { return this.dataPointType; }
			set
			{
				this.dataPointType = value;
				UpdateType();
			}
		}

		public bool TimeStampPresent
		{
			get { return this.timeStampPresent; }
			set
			{
				this.timeStampPresent = value;
				UpdateType();
			}
		}

		public PacketL7ValueType ValueType
		{
			get { return this.valueType; }
			set
			{
				this.valueType = value;
				UpdateType();
			}
		}


		/// <summary>
		/// May carry COT_ErrorBit OR'd onto a base cause, as in CreateActivationErrorPacket. Only
		/// the low 8 bits are encoded.
		/// </summary>
		public uint COT
		{
			get { return this.cot; }
			set { this.cot = value; }
		}

		/// <summary>
		/// Only the low 16 bits are encoded by ToBytes. In the factory methods, a value of 0 means
		/// the source packet's address is kept.
		/// </summary>
		public uint COA
		{
			get { return this.coa; }
			set { this.coa = value; }
		}

		/// <summary>
		/// There is no setter, so the list instance stays the same for the packet's lifetime. Parse
		/// and the factory methods append to it.
		/// </summary>
		public List<PacketL7Data> Data
		{
			get { return this.data; }
		}
		#endregion

		#region Methods

		/// <summary>
		/// Update packet type depending on its characteristics.
		/// </summary>
		private void UpdateType()
		{
			// The byte is rebuilt from zero using only the four decoded fields. For example, after
			// Type = 0x0D, setting IsService gives 0x80: the 0x0D nibble decoded to None and adds
			// no bits.
			type = 0;
			if (IsService) type |= BitServicePacket;
			switch (DataPointType)
			{
				case PacketL7DataPointType.Variable: type |= DataPointVariable; break;
				case PacketL7DataPointType.Command: type |= DataPointCommand; break;
				case PacketL7DataPointType.Parameter: type |= DataPointParameter; break;
				case PacketL7DataPointType.Alarm: type |= DataPointAlarm; break;
				// Reached only for a value outside the enum's four named members, for example an
				// integer cast to the enum.
				default: throw new Exception(string.Format("Unknown PacketL7DataPointType value {0}", DataPointType));
			}
			if (TimeStampPresent) type |= BitTimestamp;
			switch (ValueType)
			{
				case PacketL7ValueType.Digital: type |= ValueDigital; break;
				case PacketL7ValueType.DoubleDigital: type |= ValueDoubleDigital; break;
				case PacketL7ValueType.Analog: type |= ValueAnalog; break;
				case PacketL7ValueType.Double: type |= ValueDouble; break;
				case PacketL7ValueType.Counter: type |= ValueCounter; break;
				case PacketL7ValueType.LongCounter: type |= ValueLongCounter; break;
				case PacketL7ValueType.ShortBinary: type |= ValueShortBinary; break;
				case PacketL7ValueType.LongBinaryHeader: type |= ValueLongBinaryHeader; break;
				case PacketL7ValueType.LongBinaryFragment: type |= ValueLongBinaryFragment; break;
				case PacketL7ValueType.Integer: type |= ValueInteger; break;
				case PacketL7ValueType.GetData: type |= ValueGetData; break;
				// None adds no bits, so the value nibble stays 0.
				case PacketL7ValueType.None: break;
				default: throw new Exception(string.Format("Invalid PacketL7ValueType value {0}", ValueType));
			}
		}
		#endregion

		#region Overrides

		/// <summary>
		/// Convert object to array of bytes
		/// </summary>
		public byte[] ToBytes()
		{
			// Layout: sync byte, length placeholder at offset 1, type, COT, COA, then each data
			// item's own bytes.
			Classes.BinaryBuffer buffer = new Classes.BinaryBuffer();
			buffer.SetByte(buffer.Size, Sync);
			// The length is not known until the data items have been written, so two zero bytes
			// reserve its place and are overwritten below.
			buffer.SetUInt16(buffer.Size, 0);
			// Type, COT and COA are masked to their field widths, so higher bits in those values
			// are silently dropped.
			buffer.SetByte(buffer.Size, (byte)(Type & 0xFF));
			buffer.SetByte(buffer.Size, (byte)(COT & 0xFF));
			buffer.SetUInt16(buffer.Size, (ushort)(COA & 0xFFFF));
			foreach (PacketL7Data dataP in Data) {
				// Null entries in the list are skipped and add no bytes.
				if (dataP != null) buffer.SetBlock(buffer.Size, dataP.ToBytes());
			}
			// Length excludes the sync byte and the length field itself. For example, with no data
			// the buffer holds 7 bytes, so the length is 7 - 1 - 2 = 4 (type, COT and two COA
			// bytes). The value is also stored back into Length.
			this.Length = (uint)buffer.Size - 1 - FragmentLenSize;
			buffer.SetUInt16(1, (ushort)this.Length);
			return buffer.ToArray();
		}

		/// <summary>
		/// Builds a label such as "Service Analog Variable with TimeStamp" for type 0x94, or
		/// "Analog Variable" for 0x04.
		/// </summary>
		public string TypeToString()
        {
			StringBuilder strBuilder = new StringBuilder();
			if (IsService) strBuilder.Append("Service");
			// Only true when "Service" was appended, so non-service labels start with no leading
			// space.
			if (strBuilder.Length > 0) strBuilder.Append(' ');
			strBuilder.Append(ValueType.ToString());
			strBuilder.Append(' ');
			strBuilder.Append(DataPointType.ToString());
			if (TimeStampPresent) strBuilder.Append(" with TimeStamp");
			return strBuilder.ToString();
		}

		///<summary>
		/// Parse raw data as PacketL7.
		///</summary>
		public static PacketL7 Parse(byte[] data, int IOASize)
		{
			// A null array gives null. Otherwise the whole array is parsed.
			return data != null ? Parse(data, 0, data.Length, IOASize) : null;
		}

		/// <summary>
		/// The extra overloads only wrap the input in a BinaryReader for Parse(BinaryReader, int).
		/// </summary>
		public static PacketL7 Parse(byte[] data, int offset, int count, int IOASize)
		{
			if (data == null) return null;
			// The MemoryStream constructor throws when offset and count fall outside the array.
			// That happens before the try block, so it reaches the caller instead of turning into
			// null.
			MemoryStream mem = new MemoryStream(data, offset, count);
			BinaryReader reader = new BinaryReader(mem);
			try
			{
				// Position is relative to the segment, so 0 is the byte at offset in the array.
				mem.Position = 0;
				return Parse(reader, IOASize);
			}
			finally
			{
				// Closing the reader also closes the MemoryStream.
				reader.Close();
			}
		}

		///<summary>
		/// Parse raw data as PacketL7.
		///</summary>
		public static PacketL7 Parse(BinaryReader reader, int IOASize)
		{
			// Reads the packet from the reader's current position and consumes the bytes it uses.
			if (reader == null) return null;

			// Any exception inside, such as EndOfStreamException when the input ends early, makes
			// the method return null instead of a partly filled packet.
			try
			{
				// A wrong first byte returns null, and that byte is already consumed from the
				// reader.
				if (reader.ReadByte() != Sync) return null;

				// Counts the bytes read after the length field. Each header step is read only
				// while this count is below Length, so a short Length yields a packet with only
				// the leading fields filled.
				uint size = 0;

				PacketL7 packet = new PacketL7(IOASize);
				// The time of parsing is recorded, not any time carried in the bytes.
				packet.TimeStamp = DateTime.Now;

				// Length:
				packet.Length = reader.ReadUInt16();

				// Packet type:
				if (size >= packet.Length) return packet;
				// Reached only when Length is at least 1. With Length 0, the packet is returned
				// with the type byte still 0.
				packet.Type = reader.ReadByte();

				// Cause Of Transmition
				size++;
				// With Length 1, the packet is returned after the type byte, with COT and COA
				// still 0.
				if (size >= packet.Length) return packet;
				packet.COT = reader.ReadByte();

				// Common Object Address
				size++;
				// With Length 2, the packet is returned after COT, with COA still 0.
				if (size >= packet.Length) return packet;
				packet.COA = reader.ReadUInt16();
				// After a full header, size is 4. Data items are parsed only when Length is
				// greater than 4.
				size += 2;

				// data:
				while (size < packet.Length)
				{
					// PacketL7Data.Parse advances size through the ref argument by the bytes it
					// consumed. A null result ends the loop, and the items already read are kept.
					PacketL7Data data = PacketL7Data.Parse(reader, packet, ref size);
					if (data == null) break;
					packet.data.Add(data);
				}
				return packet;
			}
			catch { return null; }
		}

		/// <summary>
		/// Create packet with activation error.
		/// </summary>
		public static PacketL7 CreateActivationErrorPacket(PacketL7 Source, uint COA)
		{
			// Starts from a copy of the request, so the type and data items are echoed back
			// unchanged.
			PacketL7 packet = new PacketL7(Source);
			// Marks the confirmation as failed by OR'ing the error bit onto the cause: 0x07 | 0x40
			// = 0x47.
			packet.COT = PacketL7.COT_Activation_ACK | PacketL7.COT_ErrorBit;
			// A COA of 0 keeps the source packet's address.
			if (COA != 0) packet.COA = COA;
			return packet;
		}

		/// <summary>
		/// Create packet with activation confirmation.
		/// </summary>
		public static PacketL7 CreateActivationACKPacket(PacketL7 Source, uint COA)
		{
			PacketL7 packet = new PacketL7(Source);
			// The same as the error reply except that the error bit is not set, so COT is 7.
			packet.COT = PacketL7.COT_Activation_ACK; // SPINEL_COT_ACTIVACION_CON
			if (COA != 0) packet.COA = COA;
			return packet;
		}

		/// <summary>
		/// Create packet with uint data values requested by IOS values.
		/// </summary>
		public static PacketL7 CreateRequestedValuePacket(int IOASize, uint COA, bool IsService, params uint[] IOAs)
		{
			// IOASize is only stored. The packet is then shaped as a Requested Value variable
			// packet for the given COA.
			PacketL7 packet = new PacketL7(IOASize);
			packet.COT = PacketL7.COT_Requested_Value;
			packet.DataPointType = PacketL7DataPointType.Variable;
			packet.COA = COA;
			// Set after DataPointType. Each setter rebuilds the type byte from all four fields, so
			// the order does not change the result.
			packet.IsService = IsService;
			foreach (uint IOA in IOAs)
			{
				PacketL7Data data = new PacketL7Data(packet);
				// Every item gets the current time converted by Utils.DateTimeToEvrivikTime. With
				// no IOAs passed, the packet has an empty data list.
				data.Time = Utils.DateTimeToEvrivikTime(DateTime.Now);
				data.IOA = IOA;
				packet.Data.Add(data);
			}
			return packet;
		}
		#endregion
	}
}
