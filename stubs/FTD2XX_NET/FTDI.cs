// Stand-in for FTDI's managed D2XX wrapper (FTD2XX_NET), which no package registry serves. It holds only the
// members that 003's FTD2XXDevice calls. There is no driver behind it, so it finds no device: it counts zero
// devices, opens none, and every call on a handle that is not open reports FT_INVALID_HANDLE. Connection uses
// FTD2XXDevice only when FTD2XX.dll loads (never off Windows) and falls back to the serial port otherwise.
using System;

namespace FTD2XX_NET
{
    /// <summary>A D2XX device handle, as FTD2XXDevice uses it.</summary>
    public class FTDI
    {
        /// <summary>Result of each call.</summary>
        public enum FT_STATUS
        {
            FT_OK,
            FT_INVALID_HANDLE,
            FT_DEVICE_NOT_FOUND,
            FT_OTHER_ERROR
        }

        /// <summary>Flow control modes for SetFlowControl.</summary>
        public class FT_FLOW_CONTROL
        {
            public const ushort FT_FLOW_NONE = 0x0000;
            public const ushort FT_FLOW_RTS_CTS = 0x0100;
            public const ushort FT_FLOW_XON_XOFF = 0x0400;
        }

        /// <summary>One entry of the device list.</summary>
        public class FT_DEVICE_INFO_NODE
        {
            public uint LocId;
        }

        /// <summary>Without a driver there is no library version to report.</summary>
        public FT_STATUS GetLibraryVersion(ref uint version)
        {
            return FT_STATUS.FT_OTHER_ERROR;
        }

        public FT_STATUS GetNumberOfDevices(ref uint count)
        {
            count = 0;
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS GetDeviceList(FT_DEVICE_INFO_NODE[] list)
        {
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS OpenByLocation(uint location)
        {
            return FT_STATUS.FT_DEVICE_NOT_FOUND;
        }

        public FT_STATUS Close() { return Status; }

        public FT_STATUS GetCOMPort(out string portName)
        {
            portName = string.Empty;
            return Status;
        }

        public FT_STATUS SetBaudRate(uint baudRate) { return Status; }

        public FT_STATUS SetDataCharacteristics(byte dataBits, byte stopBits, byte parity) { return Status; }

        public FT_STATUS SetFlowControl(ushort flowControl, byte xon, byte xoff) { return Status; }

        public FT_STATUS SetDTR(bool enable) { return Status; }

        public FT_STATUS GetRxBytesAvailable(ref uint count)
        {
            count = 0;
            return Status;
        }

        public FT_STATUS Read(byte[] buffer, uint count, ref uint read)
        {
            read = 0;
            return Status;
        }

        public FT_STATUS Write(byte[] buffer, int count, ref uint written)
        {
            written = 0;
            return Status;
        }

        /// <summary>No handle is ever open here.</summary>
        private FT_STATUS Status
        {
            get { return FT_STATUS.FT_INVALID_HANDLE; }
        }
    }
}
