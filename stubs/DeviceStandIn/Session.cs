// Device stand-in (see Device.cs): one link to a Connection. Below it are Evrivik.Protocols' own Layer2 and Layer4;
// above them it answers the Layer 7 requests from what the device keeps.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Evrivik;
using Evrivik.Classes;
using Evrivik.Protocols;

namespace DeviceStandIn
{
    /// <summary>One link to a Connection: the layers of the protocol below, the device's answers above.</summary>
    internal class Session : ILayer, IDisposable
    {
        /// <summary>Data bytes of one long-binary fragment, as Connection cuts its own with the default segment length of 200.</summary>
        private const int FragmentSize = 192;
        private const byte SOH = 0x01, STX = 0x02, EOT = 0x04, ACK = 0x06, NAK = 0x15, CAN = 0x18, C = 0x43;
        /// <summary>A system variable record: time (4), id (2), value (16).</summary>
        private const int SystemVariableLength = 22;

        private readonly Device device;
        /// <summary>The socket or client the peer is reached through; it closes with the session.</summary>
        private readonly IDisposable link;
        private readonly Action<byte[]> write;
        private readonly Layer2 layer2;
        private readonly Layer4 layer4;
        private MemoryStream incoming = new MemoryStream();
        /// <summary>Set by IOA_FileName; the next file operation works on it.</summary>
        private string fileName;
        private uint uploadIOA;
        private string uploadName;
        private MemoryStream upload;
        private bool restartPending;

        private readonly object xmodemLock = new object();
        private bool xmodem, xmodemCrc, xmodemStarted;
        private readonly List<byte> xmodemBytes = new List<byte>();
        private MemoryStream xmodemFile;
        private int xmodemBlock;

        public Session(Device device, IDisposable link, Action<byte[]> write)
        {
            this.device = device;
            this.link = link;
            this.write = write;
            layer2 = new Layer2(this, null);
            // The device does not log in anywhere itself.
            layer4 = new Layer4(layer2, this) { SkipAuthentication = true };
            layer2.ParentLayer = layer4;
            layer2.PacketReceived += Layer2Packet;
            layer2.PacketIntercepted += Layer2Packet;
            layer4.PacketReceived += Layer4Packet;
        }

        /// <summary>Bytes from the peer.</summary>
        public void Receive(byte[] buffer, int count)
        {
            lock (xmodemLock)
            {
                if (xmodem)
                {
                    ReceiveXModem(buffer, count);
                    return;
                }
            }
            layer2.AppendBytes(buffer, 0, count, null);
        }

        /// <summary>Layer 2 requests for the RFi modem: a search and its settings.</summary>
        private void Layer2Packet(object sender, PacketL2 packet)
        {
            if (!packet.IsLayer2Header)
                return;
            PacketL2 answer = new PacketL2
            {
                Layer2HeaderType = PacketL2.CTR_L2_LongUNI,
                DestinationPhysicalAddress = packet.SourcePhysicalAddress,
                SourcePhysicalAddress = layer2.SourcePhysicalAddress
            };
            if (packet.Layer2Protocol == PacketL2.Protocol2_SEARCH_Request)
            {
                // Logical address, then the signal of both sides and the ARP count: there is no radio, so they are 0.
                answer.Layer2Protocol = PacketL2.Protocol2_SEARCH_Response;
                answer.Data = BitConverter.GetBytes((ulong)(ushort)layer2.SourceLogicalAddress);
            }
            else if (packet.Layer2Protocol == PacketL2.Protocol2_RFi_Settings)
            {
                lock (device.Sync)
                    device.RFiSettings = PacketSettings.ParseRFiSettings(packet.Data);
                answer.Layer2Protocol = PacketL2.Protocol2_ACK;
            }
            else
                return;
            layer2.SendPacket(answer, null);
        }

        /// <summary>
        /// A login: the user and the hashed password against the device's; the answer carries its access right.
        /// After a restart, once its answer is confirmed, the device starts again: its link counts from the start.
        /// </summary>
        private void Layer4Packet(object sender, PacketL4 packet)
        {
            if (packet.Control == PacketL4.CTR_Ack && restartPending)
            {
                restartPending = false;
                layer4.Reinitialize(false, null);
            }
            if (packet.Control != PacketL4.CTR_Authorization)
                return;
            bool ok = packet.UserName == device.UserName && packet.EncryptedPassword == PacketL4.EncryptPassword(device.Password).TrimEnd('\0');
            // Like the Connection after a login, the link starts counting again.
            if (ok)
                layer4.Reinitialize(false, null);
            PacketL4 answer = new PacketL4();
            answer.Control = ok ? PacketL4.CTR_AuthorizationOK : PacketL4.CTR_AuthorizationError;
            answer.AccessRight = ok ? device.AccessRight : AccessRight.None;
            layer2.SendBytes(answer.ToBytes(), null);
        }

        /// <summary>Layer 7 bytes from Layer4; whole packets are answered.</summary>
        public void AppendBytes(byte[] data, int offset, int count, PacketSettings settings)
        {
            incoming.Write(data, offset, count);
            byte[] bytes = incoming.ToArray();
            int position = 0;
            while (true)
            {
                while (position < bytes.Length && bytes[position] != PacketL7.Sync)
                    position++;
                if (bytes.Length - position < 3)
                    break;
                int length = 3 + (bytes[position + 1] | bytes[position + 2] << 8);
                if (bytes.Length - position < length)
                    break;
                PacketL7 packet = PacketL7.Parse(bytes, position, length, device.IOASize);
                position += length;
                if (packet != null && packet.Data.Count > 0)
                    lock (device.Sync)
                        Answer(packet);
            }
            incoming = new MemoryStream();
            incoming.Write(bytes, position, bytes.Length - position);
        }

        private void Answer(PacketL7 packet)
        {
            if (packet.COT == PacketL7.COT_File_Transfer)
                Fragment(packet.Data[0]);
            else if (packet.COT == PacketL7.COT_Activation)
                Activation(packet);
            else if (packet.ValueType == PacketL7ValueType.GetData)
                Read(packet);
        }

        private void Activation(PacketL7 packet)
        {
            PacketL7Data data = packet.Data[0];
            string name = packet.ValueType == PacketL7ValueType.ShortBinary ? Utils.NullStringToString(data.Data) : null;
            bool ok = true;
            byte[] file;
            // A data point's value changes as any value of the device does; the IOAs below are the device's own (service packets).
            if (!packet.IsService)
                device.SetValue(data);
            else switch (data.IOA)
            {
                case PacketL7.IOA_ModemState:
                    // Connection sends this without awaiting an answer.
                    device.ModemState = data.CounterValue;
                    return;
                case PacketL7.IOA_DateTime:
                    device.ClockOffset = Utils.EvrivikTimeToDateTime(data.CounterValue) - DateTime.Now;
                    break;
                case PacketL7.IOA_Restart:
                    device.Restarts++;
                    restartPending = true;
                    break;
                case PacketL7.IOA_FileName:
                    fileName = name;
                    break;
                case PacketL7.IOA_FileDelete:
                    ok = device.Files.Remove(name);
                    break;
                case PacketL7.IOA_FileCopy:
                case PacketL7.IOA_FileRename:
                    file = null;
                    ok = fileName != null && device.Files.TryGetValue(fileName, out file);
                    if (ok)
                    {
                        if (data.IOA == PacketL7.IOA_FileRename)
                            device.Files.Remove(fileName);
                        device.Files[name] = file;
                    }
                    fileName = null;
                    break;
                case PacketL7.IOA_FormatDrive:
                    device.Files.Clear();
                    break;
                // An erased system log or variables list is an empty one.
                case PacketL7.IOA_EraseAll_SystemLog:
                    device.Binaries[PacketL7.IOA_SystemLog] = new byte[0];
                    break;
                case PacketL7.IOA_EraseAll_SystemVariables:
                    device.Binaries[PacketL7.IOA_SystemVariables] = new byte[0];
                    break;
                case PacketL7.IOA_EraseOne_SystemVariable:
                    EraseSystemVariable(Convert.ToUInt32(data.Value));
                    break;
                case PacketL7.IOA_GlobalError:
                    device.GlobalError = data.CounterValue;
                    break;
                case PacketL7.IOA_RFiSoftwareChange:
                    ok = device.Binaries.TryGetValue(PacketL7.IOA_RFiSoftware, out device.RFiSoftware);
                    break;
                case PacketL7.IOA_DeleteArchive:
                    device.Archive.RemoveAll(value => value.IOA == data.CounterValue);
                    break;
                case PacketL7.IOA_DeleteDataPointDefaultValue:
                    ok = device.DataPoints.Remove(data.CounterValue);
                    break;
                case PacketL7.IOA_DeleteAllArchives:
                    device.Archive.Clear();
                    break;
                case PacketL7.IOA_DeleteAllConfiguredArchives:
                    // The archives of the data points the device has a value of; those of points it no longer knows stay.
                    device.Archive.RemoveAll(value => device.DataPoints.ContainsKey(value.IOA));
                    break;
                case PacketL7.IOA_DeleteAllDefaultValues:
                    device.DataPoints.Clear();
                    break;
                default:
                    if (packet.ValueType == PacketL7ValueType.LongBinaryHeader)
                    {
                        uploadIOA = data.IOA;
                        uploadName = data.LongBinaryHeaderFileName;
                        upload = new MemoryStream();
                    }
                    else
                    {
                        // The RTC setup record may carry a new time for the clock (ChangeDateTime, bit 0 of byte 0).
                        if (data.IOA == PacketL7.IOA_RTCSetup && (data.Data[0] & 1) != 0)
                            device.ClockOffset = Utils.EvrivikTimeToDateTime(BitConverter.ToUInt32(data.Data, 4)) - DateTime.Now;
                        device.ServiceValues[data.IOA] = data.Clone(null);
                    }
                    break;
            }
            Send(ok ? PacketL7.CreateActivationACKPacket(packet, 0) : PacketL7.CreateActivationErrorPacket(packet, 0));
        }

        /// <summary>A fragment of the long binary being written; the empty one ends it.</summary>
        private void Fragment(PacketL7Data data)
        {
            if (upload == null)
                return;
            if (data.FragmentLength > 0)
            {
                upload.Write(data.Data, 0, data.Data.Length);
                return;
            }
            if (string.IsNullOrEmpty(uploadName))
                device.Binaries[uploadIOA] = upload.ToArray();
            else
                device.Files[uploadName] = upload.ToArray();
            device.FlashWritten += (uint)upload.Length;
            upload = null;
        }

        private void EraseSystemVariable(uint id)
        {
            byte[] records;
            if (!device.Binaries.TryGetValue(PacketL7.IOA_SystemVariables, out records))
                return;
            List<byte> kept = new List<byte>();
            for (int i = 0; i + SystemVariableLength <= records.Length; i += SystemVariableLength)
                if (BitConverter.ToUInt16(records, i + 4) != id)
                    kept.AddRange(records.Skip(i).Take(SystemVariableLength));
            device.Binaries[PacketL7.IOA_SystemVariables] = kept.ToArray();
        }

        private void Read(PacketL7 packet)
        {
            PacketL7Data request = packet.Data[0];
            string file = fileName;
            fileName = null;
            switch (packet.COT)
            {
                case PacketL7.COT_Command_Read_Actual_Data:
                    Send(PacketL7.CreateActivationACKPacket(packet, 0));
                    foreach (PacketL7Data value in device.DataPoints.Values)
                        SendValue(value, PacketL7.COT_Requested_Value, packet.IsService);
                    break;
                case PacketL7.COT_Command_Read_Archive_Data:
                case PacketL7.COT_Command_Read_Archive_Specified_Data:
                    Send(PacketL7.CreateActivationACKPacket(packet, 0));
                    byte[] log;
                    if (request.IOA == PacketL7.IOA_SystemLog && device.Binaries.TryGetValue(PacketL7.IOA_SystemLog, out log))
                    {
                        SendLongBinary(request.IOA, null, log, packet.IsService);
                        return;
                    }
                    foreach (PacketL7Data value in device.Archive)
                        if ((request.IOA == 0 || value.IOA == request.IOA) && value.Time >= request.TimeFrom && value.Time <= request.TimeTo)
                            SendValue(value, PacketL7.COT_Requested_Value, packet.IsService);
                    break;
                case PacketL7.COT_Command_Read_Actual_Specified_Data:
                    ReadSpecified(packet, request.IOA, file);
                    return;
                default:
                    Send(PacketL7.CreateActivationErrorPacket(packet, 0));
                    return;
            }
            Send(NewPacket(PacketL7.COT_Activation_Cancelled, packet.ValueType, packet.IsService));
        }

        /// <summary>One data point or binary: a file named before, a service binary, or a value.</summary>
        private void ReadSpecified(PacketL7 packet, uint ioa, string file)
        {
            byte[] binary = null;
            PacketL7Data value = packet.IsService ? Measure(ioa) : null;
            if (value != null)
                value.Time = Utils.DateTimeToEvrivikTime(device.Now);
            else if (file != null ? device.Files.TryGetValue(file, out binary) : device.Binaries.TryGetValue(ioa, out binary))
                value = null;
            else if (!(packet.IsService ? device.ServiceValues : device.DataPoints).TryGetValue(ioa, out value))
            {
                Send(PacketL7.CreateActivationErrorPacket(packet, 0));
                return;
            }
            Send(PacketL7.CreateActivationACKPacket(packet, 0));
            if (value != null)
                SendValue(value, PacketL7.COT_Requested_Value, packet.IsService);
            else if (ioa == PacketL7.IOA_FileTransferSpecial)
                // The header of a file: its name and its size.
                SendLongBinary(ioa, file, BitConverter.GetBytes((uint)binary.Length), packet.IsService);
            else
                SendLongBinary(ioa, file, binary, packet.IsService);
        }

        /// <summary>A value the device works out from its state; null for any other IOA.</summary>
        private PacketL7Data Measure(uint ioa)
        {
            uint free = (uint)(Device.Capacity - device.Files.Values.Sum(f => f.Length));
            PacketL7Data value = new PacketL7Data(null) { Type = PacketL7ValueType.Counter, IOA = ioa };
            switch (ioa)
            {
                case PacketL7.IOA_DateTime:
                    value.CounterValue = Utils.DateTimeToEvrivikTime(device.Now);
                    break;
                case PacketL7.IOA_FreeSpace:
                    value.CounterValue = free;
                    break;
                case PacketL7.IOA_SWID:
                    byte[] software;
                    value.CounterValue = Version(device.Binaries.TryGetValue(PacketL7.IOA_Software, out software) ? software : null);
                    break;
                case PacketL7.IOA_RFiSoftwareVersion:
                    value.CounterValue = Version(device.RFiSoftware);
                    break;
                case PacketL7.IOA_EEPROMSize:
                    value.CounterValue = Device.EepromSize;
                    break;
                case PacketL7.IOA_GlobalError:
                    value.CounterValue = device.GlobalError;
                    break;
                case PacketL7.IOA_DataFlashWriteInfo:
                    value.CounterValue = device.FlashWritten;
                    break;
                case PacketL7.IOA_RTCSetup:
                    // The setup last written, with the clock's time now.
                    PacketL7Data stored;
                    Packet_RTCSetup setup = device.ServiceValues.TryGetValue(ioa, out stored) ? Packet_RTCSetup.ParseFrom(stored.Data) : new Packet_RTCSetup();
                    setup.DateTime = device.Now;
                    setup.UseActualDateTime = false;
                    value.Type = PacketL7ValueType.ShortBinary;
                    value.Data = setup.ToShortBinary();
                    break;
                case PacketL7.IOA_DataFlashStatistics:
                    // Block size, total, reserved, blocks worn up to 20 % and up to 70 % (all free ones), unusable.
                    uint[] statistics = { Device.FlashBlockSize, Device.Capacity / Device.FlashBlockSize, 0, free / Device.FlashBlockSize, free / Device.FlashBlockSize, 0 };
                    value.Type = PacketL7ValueType.ShortBinary;
                    value.Data = statistics.SelectMany(BitConverter.GetBytes).ToArray();
                    break;
                default:
                    return null;
            }
            return value;
        }

        /// <summary>The version vMM.mm.rrrr that a software names in its bytes, as the device reports it (0 for none).</summary>
        private static uint Version(byte[] software)
        {
            string version = software != null ? Evrivik.Devices.Eldarix.GetSoftwareVersion(software, false) : null;
            if (string.IsNullOrEmpty(version))
                return 0;
            return uint.Parse(version.Substring(1, 2)) << 24 | uint.Parse(version.Substring(4, 2)) << 16 | uint.Parse(version.Substring(7, 4));
        }

        internal void SendValue(PacketL7Data value, uint cot, bool isService)
        {
            PacketL7 packet = NewPacket(cot, value.Type, isService);
            packet.DataPointType = PacketL7DataPointType.Variable;
            packet.TimeStampPresent = true;
            packet.Data.Add(value.Clone(packet));
            Send(packet);
        }

        private void SendLongBinary(uint ioa, string name, byte[] data, bool isService)
        {
            PacketL7 header = NewPacket(PacketL7.COT_File_Transfer, PacketL7ValueType.LongBinaryHeader, isService);
            header.Data.Add(new PacketL7Data(header) { IOA = ioa, LongBinaryHeaderValue = (uint)data.Length, LongBinaryHeaderFileName = name ?? string.Empty });
            Send(header);
            for (int position = 0; ; position += FragmentSize)
            {
                int count = Math.Max(0, Math.Min(FragmentSize, data.Length - position));
                PacketL7 fragment = NewPacket(PacketL7.COT_File_Transfer, PacketL7ValueType.LongBinaryFragment, isService);
                fragment.Data.Add(new PacketL7Data(fragment) { IOA = ioa, Data = data.Skip(position).Take(count).ToArray() });
                Send(fragment);
                if (count == 0)
                    break;
            }
        }

        private PacketL7 NewPacket(uint cot, PacketL7ValueType type, bool isService)
        {
            PacketL7 packet = new PacketL7(device.IOASize);
            packet.IsService = isService;
            packet.DataPointType = PacketL7DataPointType.Command;
            packet.ValueType = type;
            packet.COT = cot;
            return packet;
        }

        private void Send(PacketL7 packet)
        {
            layer4.SendBytes(packet.ToBytes(), null);
        }

        /// <summary>Starts an XModem receive: 'C' (CRC) or NAK (checksum) every 3 s until the first block comes.</summary>
        public void StartXModem(bool crc)
        {
            lock (xmodemLock)
            {
                xmodem = true;
                xmodemCrc = crc;
                xmodemStarted = false;
                xmodemBytes.Clear();
                xmodemFile = new MemoryStream();
                xmodemBlock = 1;
            }
            new Thread(() =>
            {
                for (int i = 0; i < 10; i++)
                {
                    lock (xmodemLock)
                    {
                        if (!xmodem || xmodemStarted)
                            return;
                        write(new byte[] { crc ? C : NAK });
                    }
                    Thread.Sleep(3000);
                }
            }) { IsBackground = true }.Start();
        }

        /// <summary>Blocks of 128 (SOH) or 1024 (STX) bytes, each answered by one byte; EOT ends the file.</summary>
        private void ReceiveXModem(byte[] buffer, int count)
        {
            xmodemBytes.AddRange(buffer.Take(count));
            while (xmodem && xmodemBytes.Count > 0)
            {
                byte first = xmodemBytes[0];
                if (first == EOT || first == CAN)
                {
                    xmodemBytes.Clear();
                    xmodem = false;
                    if (first == EOT)
                    {
                        lock (device.Sync)
                            device.Binaries[PacketL7.IOA_Software] = xmodemFile.ToArray();
                        write(new byte[] { ACK });
                    }
                    return;
                }
                int size = first == STX ? 1024 : first == SOH ? 128 : 0;
                if (size == 0)
                {
                    xmodemBytes.RemoveAt(0);
                    continue;
                }
                int length = 3 + size + (xmodemCrc ? 2 : 1);
                if (xmodemBytes.Count < length)
                    return;
                byte[] block = xmodemBytes.GetRange(0, length).ToArray();
                xmodemBytes.RemoveRange(0, length);
                xmodemStarted = true;
                bool good = block[2] == (byte)(0xFF - block[1]) && CheckXModem(block, size);
                if (good && block[1] == (byte)xmodemBlock)
                {
                    xmodemFile.Write(block, 3, size);
                    xmodemBlock++;
                    write(new byte[] { ACK });
                }
                else
                    // A repeated block is confirmed again without keeping it twice.
                    write(new byte[] { good && block[1] == (byte)(xmodemBlock - 1) ? ACK : NAK });
            }
        }

        /// <summary>The checksum (sum of the data) or XModem's own CRC (high byte first) at the end of a block.</summary>
        private bool CheckXModem(byte[] block, int size)
        {
            if (!xmodemCrc)
                return block[3 + size] == (byte)block.Skip(3).Take(size).Sum(b => (int)b);
            return XModem.CRC_XModem(block, 3, size) == (block[3 + size] << 8 | block[4 + size]);
        }

        public void Dispose()
        {
            link.Dispose();
            layer2.Close();
            layer4.Close();
        }

        #region ILayer: Layer4 hands Layer 7 bytes up, Layer2 hands frames down

        public ILayer ParentLayer { get { return null; } set { } }

        public ILayer ChildLayer { get { return layer4; } set { } }

        public int MaxDataSegmentLength { get { return (int)PacketL7.DefaultMaxDataSegmentLength; } }

        public void AppendPacket(IPacket packet, PacketSettings settings)
        {
            AppendBytes(packet.ToBytes(), settings);
        }

        public void AppendBytes(byte[] data, PacketSettings settings)
        {
            AppendBytes(data, 0, data.Length, settings);
        }

        public void SendPacket(IPacket packet, PacketSettings settings)
        {
            SendBytes(packet.ToBytes(), settings);
        }

        public void SendBytes(byte[] data, PacketSettings settings)
        {
            SendBytes(data, 0, data.Length, settings);
        }

        public void SendBytes(byte[] data, int offset, int count, PacketSettings settings)
        {
            try
            {
                write(data.Skip(offset).Take(count).ToArray());
            }
            catch (Exception)
            {
                // The link is gone; its reader ends the session.
            }
        }

        public void Reinitialize(bool value, PacketSettings settings)
        {
        }

        #endregion
    }
}
