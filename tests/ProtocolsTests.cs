/*
 * Tests run the protocol stack with no transport. A PacketL7 is wrapped in a PacketL4, and that in
 * a PacketL2 frame; each is serialized, parsed back and compared. Single Layer2 and Layer4
 * instances are fed bytes, with a recording stub standing in as the layer above, and the tests
 * wait with SpinWait for what is handed up. Other tests check the login packet's credential block,
 * access-right mapping, the RTC setup's short binary, which packets a log read takes, and the text
 * forms of values and states. XModem runs against XModemReceiver, a child layer that answers each
 * block from inside SendBytes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using Evrivik;
using Evrivik.Classes;
using Evrivik.CRC;
using Evrivik.Encryption;
using Evrivik.Protocols;
using Xunit;

namespace Evrivik.Tests
{
    /// <summary>Evrivik.Protocols without a connection: packet codecs, login credentials, RTC setup, XModem and value texts.</summary>
    public class ProtocolsTests
    {
        /// <summary>
        /// Builds one packet down the stack, then parses each layer back up and checks that every
        /// field and the L7 bytes survive the trip.
        /// </summary>
        [Fact]
        public void PacketsRoundTripAndADamagedFrameIsRefused()
        {
            // The same 2 is passed to PacketL7.Parse below; the round trip is only checked with
            // matching values on both sides.
            PacketL7 l7 = new PacketL7(2) { COT = PacketL7.COT_Requested_Value, COA = 7 };
            l7.IsService = true;
            l7.TimeStampPresent = true;
            l7.ValueType = PacketL7ValueType.Analog;
            // Entry one carries state 0x80 and time 1000; entry two leaves State unset, and only
            // its value and time are checked after parsing.
            l7.Data.Add(new PacketL7Data(l7) { IOA = 0x1234, AnalogValue = 2.5f, State = 0x80, Time = 1000 });
            l7.Data.Add(new PacketL7Data(l7) { IOA = 0x0042, AnalogValue = -1f, Time = 2000 });
            PacketL4 l4 = new PacketL4 { Control = PacketL4.CTR_Data, Id = 9, Data = l7.ToBytes() };
            PacketL2 l2 = new PacketL2 { Layer2HeaderType = PacketL2.CTR_L2_LongUNI, Layer3HeaderType = PacketL2.CTR_L3_LongSSP, DestinationPhysicalAddress = 3, SourcePhysicalAddress = 4, DestinationLogicalAddress = 5, SourceLogicalAddress = 6 };
            l2.Data = l4.ToBytes();
            byte[] frame = l2.ToBytes();

            PacketL2 l2back = PacketL2.Parse(frame);
            // The stored CRC is expected over frame.Length - 3 bytes starting at index 1, so the
            // first byte and the last two (the CRC itself) are outside it: for a 40-byte frame
            // that is bytes 1 to 37.
            Assert.Equal(CRC16.Get(frame, 1, frame.Length - 3), l2back.ReceivedCRC16);
            Assert.Equal(l2back.ReceivedCRC16, l2back.ComputedCRC16);
            // Parse must give the four addresses back as they were set, destination before source,
            // physical before logical.
            Assert.Equal(new uint[] { 3, 4, 5, 6 }, new[] { l2back.DestinationPhysicalAddress, l2back.SourcePhysicalAddress, l2back.DestinationLogicalAddress, l2back.SourceLogicalAddress });
            // A frame built with the LongSSP layer-3 header type reports Protocol2_SSP as its
            // layer-2 protocol.
            Assert.Equal(PacketL2.Protocol2_SSP, l2back.Layer2Protocol);
            PacketL4 l4back = PacketL4.Parse(l2back.Data);
            Assert.Equal(new uint[] { PacketL4.CTR_Data, 9 }, new[] { l4back.Control, l4back.Id });
            PacketL7 l7back = PacketL7.Parse(l4back.Data, 2);
            // Re-serializing the parsed packet must give the exact bytes it came from, so no field
            // is lost, changed or reordered.
            Assert.Equal(l7.ToBytes(), l7back.ToBytes());
            // Value comes back boxed as float, and State and Time as uint, so the expected array
            // uses 2.5f, 0x80u and 1000u; a boxed int would not be Equal to a boxed uint.
            Assert.Equal(new object[] { 2.5f, 0x80u, 1000u, -1f, 2000u }, new object[] { l7back.Data[0].Value, l7back.Data[0].State, l7back.Data[0].Time, l7back.Data[1].Value, l7back.Data[1].Time });

            // An acknowledgement carries Control, Id and Type; ACK_Error must survive a ToBytes
            // and Parse round trip.
            PacketL4 ack = PacketL4.Parse(new PacketL4 { Control = PacketL4.CTR_Ack, Id = 9, Type = PacketL4.ACK_Error }.ToBytes());
            Assert.Equal(new uint[] { PacketL4.CTR_Ack, 9, PacketL4.ACK_Error }, new[] { ack.Control, ack.Id, ack.Type });

            // One damaged byte: Layer2 finds the CRC wrong and hands nothing up.
            frame[frame.Length - 5] ^= 0x10;
            // Index frame.Length - 5 lies inside the CRC range (1 to Length - 3), so flipping bit
            // 0x10 there makes the computed CRC differ from the stored one.
            PacketL2 damaged = PacketL2.Parse(frame);
            Assert.NotEqual(damaged.ReceivedCRC16, damaged.ComputedCRC16);
            List<byte[]> handedUp = new List<byte[]>();
            // The layer's source addresses 3 and 5 equal the frame's destination physical and
            // logical addresses, and the Recorder passed second collects what the layer hands up.
            using (Layer2 layer2 = new Layer2(null, new Recorder(handedUp)) { SourcePhysicalAddress = 3, SourceLogicalAddress = 5 })
            {
                // The damaged frame goes in first; flipping the same bit back restores the
                // original bytes, which are then appended as a second frame.
                layer2.AppendBytes(frame, null);
                frame[frame.Length - 5] ^= 0x10;
                layer2.AppendBytes(frame, null);
                // Waits up to 10 s for the first hand-up; the short sleep afterwards leaves room
                // for a second one, which Assert.Single below would catch if the damaged frame had
                // gone up too.
                Assert.True(SpinWait.SpinUntil(() => handedUp.Count > 0, 10000));
                Thread.Sleep(100);
            }
            // Only the L2 payload, the PacketL4 bytes, is handed up: the L2 header and CRC are
            // stripped.
            Assert.Equal(l4.ToBytes(), Assert.Single(handedUp));
        }

        /// <summary>
        /// Layer4 gets a recording child and a recording parent; only the parent's list is checked.
        /// </summary>
        [Fact]
        public void ASetupPacketIsTakenInOrderAndTheDataAfterItGoesUp()
        {
            // A peer with a window above one sends a setup packet (window 2, timeout 100 ms) before its data.
            List<byte[]> handedUp = new List<byte[]>();
            using (Layer4 layer4 = new Layer4(new Recorder(new List<byte[]>()), new Recorder(handedUp)))
            {
                // The setup packet has Id 0 and the data packet Id 1, so the data follows it in
                // sequence.
                layer4.AppendBytes(new PacketL4 { Control = PacketL4.CTR_Setup, Id = 0, Data = new byte[] { 2, 100, 0, 0, 0 } }.ToBytes(), null);
                layer4.AppendBytes(new PacketL4 { Control = PacketL4.CTR_Data, Id = 1, Data = new byte[] { 7, 8 } }.ToBytes(), null);
                // handedUp is read under the same lock Recorder takes when it adds to it.
                Assert.True(SpinWait.SpinUntil(() => { lock (handedUp) return handedUp.Count > 0; }, 10000), "the data after the setup packet was not handed up");
            }
            // The parent gets just the two data bytes, without the L4 header.
            Assert.Equal(new byte[] { 7, 8 }, Assert.Single(handedUp));
        }

        [Fact]
        public void AReadThatMeetsAnotherPacketWaitsOnForItsAnswer()
        {
            using (Connection connection = new Connection())
            {
                // A system log read for id 1 over the whole DateTime range, from MinValue to
                // MaxValue.
                EvrivikAction read = connection.CreateReadSystemLogAction(1, DateTime.MinValue, DateTime.MaxValue);
                // Activation_ACK is taken by the read (true) and leaves it waiting for the log or
                // its end.
                Assert.True(read.ProcessPacket(new PacketL7(2) { COT = PacketL7.COT_Activation_ACK }, null));
                // A spontaneous value, neither the log nor its end, is not the read's.
                System.Threading.Tasks.Task<bool> other = System.Threading.Tasks.Task.Run(() => read.ProcessPacket(new PacketL7(2) { COT = PacketL7.COT_Spontaneous_Value, ValueType = PacketL7ValueType.Counter }, null));
                // Run on a task with a 10 s limit so a ProcessPacket that blocks fails the test
                // instead of hanging it.
                Assert.True(other.Wait(10000), "the read hung on another packet");
                // false tells the caller this action did not take the packet.
                Assert.False(other.Result);
                // Activation_Cancelled is taken as the end of the read, which then stands at
                // CompletedOK.
                Assert.True(read.ProcessPacket(new PacketL7(2) { COT = PacketL7.COT_Activation_Cancelled }, null));
                Assert.Equal(ActionState.CompletedOK, read.State);
            }
        }

        [Fact]
        public void LoginCredentialsAreScrambledAndTheAccessValueMapsToAnAccessRight()
        {
            // Authorization packet with a numeric user name, which comes back below as the uint
            // 42.
            PacketL4 login = new PacketL4 { Control = PacketL4.CTR_Authorization, UserName = "42", Password = "secret" };
            byte[] first = login.ToBytes(), second = login.ToBytes();
            // 18 bytes: two before the credentials and a 16-byte scrambled block, as the Skip(2)
            // below relies on.
            Assert.Equal(18, first.Length);
            // A random nonce leads the scrambled credentials, so the same login never looks the same.
            Assert.NotEqual(first, second);
            // Eldarix.Decrypt works in place on this copy; the decrypted block holds the user id
            // as a uint at offset 4 and the 8-character password hash at offset 8.
            byte[] credentials = first.Skip(2).ToArray();
            Eldarix.Decrypt(credentials);
            Assert.NotEqual(first.Skip(2), credentials);
            Assert.Equal(42u, BitConverter.ToUInt32(credentials, 4));
            Assert.Equal(UkiHash.Encrypt("secret", 8), System.Text.Encoding.Default.GetString(credentials, 8, 8));
            // Parse decrypts too: the user name comes back as text, and the password only in its
            // encrypted form, equal to EncryptPassword of the clear text.
            PacketL4 back = PacketL4.Parse(second);
            Assert.Equal("42", back.UserName);
            Assert.Equal(PacketL4.EncryptPassword("secret"), back.EncryptedPassword);

            // Each raw value 0 to 7 is cast to AccessRight, sent in an AuthorizationOK packet and
            // parsed back; 0 maps to None, 1 to 3 to Write, 4 and 5 to System, 6 and 7 to Admin,
            // so 5 comes back as System.
            AccessRight[] mapped = Enumerable.Range(0, 8).Select(value =>
                PacketL4.Parse(new PacketL4 { Control = PacketL4.CTR_AuthorizationOK, AccessRight = (AccessRight)value }.ToBytes()).AccessRight).ToArray();
            Assert.Equal(new[] { AccessRight.None, AccessRight.Write, AccessRight.Write, AccessRight.Write, AccessRight.System, AccessRight.System, AccessRight.Admin, AccessRight.Admin }, mapped);
        }

        [Fact]
        public void RTCSetupGoesToItsShortBinaryAndBack()
        {
            DateTime time = new DateTime(2024, 3, 31, 1, 59, 58);
            Packet_RTCSetup setup = new Packet_RTCSetup
            {
                DateTime = time,
                UseActualDateTime = false,
                TimeZone = -4,
                IsDaylightSavingTime = true,
                IsSwitchingBetweenDaylightSavingTimeAndStandardTimeEnabled = false,
                IsTimeZoneFromConfigurationEnabled = true,
                ChangeDateTime = true,
                ChangeTimeZone = true
            };
            // ToShortBinary puts four setting bytes before the time; byte 3 is 0xFC, the TimeZone
            // -4 as a two's-complement byte.
            byte[] binary = setup.ToShortBinary();
            Assert.Equal(new byte[] { 0x03, 0x00, 0x41, 0xFC }, binary.Take(4).ToArray());
            // Bytes 4 to 7 hold the time as the uint Utils.DateTimeToEvrivikTime gives.
            Assert.Equal(Utils.DateTimeToEvrivikTime(time), BitConverter.ToUInt32(binary, 4));

            // ParseFrom restores the time to the second and the flags set above;
            // IsSynchronizationFromConfigurationEnabled, never set, reads back false.
            Packet_RTCSetup back = Packet_RTCSetup.ParseFrom(binary);
            Assert.Equal(time, back.DateTime);
            Assert.Equal(-4, back.TimeZone);
            Assert.True(back.IsDaylightSavingTime && back.IsTimeZoneFromConfigurationEnabled);
            Assert.False(back.IsSwitchingBetweenDaylightSavingTimeAndStandardTimeEnabled || back.IsSynchronizationFromConfigurationEnabled);
            // Seven bytes are fewer than the eight read above for the settings and time, so
            // ParseFrom throws ArgumentException.
            Assert.Throws<ArgumentException>(() => Packet_RTCSetup.ParseFrom(new byte[7]));
        }

        /// <summary>
        /// Block length is a 3-byte header plus payload plus check: 3+128+1 = 132 with the one-byte
        /// checksum a NAK start selects, 3+128+2 = 133 with the CRC a 'C' start selects, 3+1024+2 =
        /// 1029 for XModem_1K.
        /// </summary>
        [Theory]
        [InlineData(XModemType.XModem, XModemReceiver.NAK, 132)]
        [InlineData(XModemType.XModem, (byte)'C', 133)]
        [InlineData(XModemType.XModem_1K, (byte)'C', 1029)]
        public void XModemSendsAFileInEachMode(XModemType type, byte start, int blockLength)
        {
            // 1100 bytes fill neither block size: 9 blocks of 128 (1152, so 52 bytes of padding)
            // or 2 of 1024 (2048, so 948 of padding).
            byte[] data = Enumerable.Range(0, 1100).Select(i => (byte)(i * 7)).ToArray();
            // NakFirstBlock = 1 makes the receiver refuse only the first block it gets.
            XModemReceiver receiver = new XModemReceiver { NakFirstBlock = 1 };
            XModem xmodem = receiver.Run(type, start, data);

            Assert.Equal(XModemTransferResult.OK, xmodem.TransferResult);
            // Naks counts the sender's PacketNak events: exactly the one NAK given.
            Assert.Equal(1, receiver.Naks);
            // The NAKed first block is sent again unchanged, then every block in turn, then EOT.
            Assert.Equal(receiver.Blocks[0], receiver.Blocks[1]);
            // Dropping the refused copy leaves one entry per data block, followed by the EOT byte.
            List<byte[]> blocks = receiver.Blocks.Skip(1).ToList();
            Assert.Equal(new byte[] { 0x04 }, blocks.Last());
            blocks.RemoveAt(blocks.Count - 1);
            int size = blockLength == 1029 ? 1024 : 128;
            // Integer division rounding up: (1100 + 127) / 128 = 9 and (1100 + 1023) / 1024 = 2.
            Assert.Equal((data.Length + size - 1) / size, blocks.Count);
            for (int i = 0; i < blocks.Count; i++)
            {
                Assert.Equal(blockLength, blocks[i].Length);
                // Each block starts with 0x01 for 128 bytes or 0x02 for 1024, then the block
                // number from 1 and its complement: block 1 has 1 and 0xFE, block 2 has 2 and
                // 0xFD.
                Assert.Equal(new byte[] { (byte)(size == 1024 ? 0x02 : 0x01), (byte)(i + 1), (byte)(0xFE - i) }, blocks[i].Take(3).ToArray());
                // The one-byte checksum is the sum of the 128 data bytes modulo 256; the byte cast
                // drops the carries.
                if (blockLength == 132)
                    Assert.Equal((byte)blocks[i].Skip(3).Take(128).Sum(b => (int)b), blocks[i][131]);
            }
            // Joining the payloads gives the file followed by 0x1A padding up to the block
            // boundary.
            byte[] received = blocks.SelectMany(b => b.Skip(3).Take(size)).ToArray();
            Assert.Equal(data, received.Take(data.Length).ToArray());
            Assert.All(received.Skip(data.Length), b => Assert.Equal(0x1A, b));
        }

        [Fact]
        public void PacketL7DataShowsValuesAndStatesAsText()
        {
            // A Counter packet, so the entry's value is read as CounterValue.
            PacketL7 packet = new PacketL7(2) { COT = PacketL7.COT_Requested_Value };
            packet.ValueType = PacketL7ValueType.Counter;
            PacketL7Data data = new PacketL7Data(packet) { IOA = 9, CounterValue = 17, State = 0x05, Time = 3600 };
            // Counter 17 prints as 17, and with a unit as the number, a space and the unit.
            Assert.Equal("17", data.ToString());
            Assert.Equal("17 kWh", data.ToString(null, "kWh"));
            // The formatter gets the value and the entry's time; Time 3600 maps to one hour past
            // the DateTime the expected string builds.
            Assert.Equal("#17 @ " + new DateTime(2000, 1, 1, 1, 0, 0).ToString("s"),
                data.ToString((value, time) => "#" + value + " @ " + time.ToString("s"), (System.Globalization.CultureInfo)null));

            // Two enums name the state bits: the first for bits that are set, the second for bits
            // that are clear.
            Evrivik.Classes.Enum set = new Evrivik.Classes.Enum(null);
            set.Values.Add(1, "Alarm", "Alarm", 0, Color.Empty, Color.Empty, null, null);
            set.Values.Add(2, "Blocked", "Blocked", 0, Color.Empty, Color.Empty, null, null);
            set.Values.Add(4, "Forced", "Forced", 0, Color.Empty, Color.Empty, null, null);
            Evrivik.Classes.Enum unset = new Evrivik.Classes.Enum(null);
            unset.Values.Add(2, "Free", "Free", 0, Color.Empty, Color.Empty, null, null);
            // State 0x05 has values 1 and 4 set and 2 clear: Alarm, then Free for the clear 2,
            // then Forced, in bit order.
            Assert.Equal("Alarm,Free,Forced", data.StateToString(set, unset));
            // The third argument lists bit positions in display order: bit 2 (value 4) Forced, bit
            // 0 (value 1) Alarm, and bit 9, which has no name, adds nothing.
            Assert.Equal("Forced,Alarm", data.StateToString(set, null, new[] { 2, 0, 9 }));
            // With no enums, state 0x05 reads OK and 0x80 reads Invalid.
            Assert.Equal("OK", data.StateToString());
            data.State = 0x80;
            Assert.Equal("Invalid", data.StateToString());

            packet.ValueType = PacketL7ValueType.Digital;
            // The digital NaN marker makes IsValueNaN true; ToString still prints the stored
            // number and leaves out the unit.
            data.DigitalValue = Consts.DigitalNaNValue;
            Assert.True(data.IsValueNaN);
            Assert.Equal("255", data.ToString(null, "kWh"));
            // IOAToString names known IOAs: IOA_BatteryVoltage + 2 is the third battery, C.
            Assert.Equal("Battery C voltage", PacketL7.IOAToString(PacketL7.IOA_BatteryVoltage + 2));
        }

        /// <summary>A parent layer that keeps what it is handed.</summary>
        private class Recorder : ILayer
        {
            /// <summary>
            /// Shared with the test, which reads it under the same lock.
            /// </summary>
            private readonly List<byte[]> handedUp;

            public Recorder(List<byte[]> handedUp) { this.handedUp = handedUp; }

            public ILayer ParentLayer { get; set; }
            public ILayer ChildLayer { get; set; }
            public int MaxDataSegmentLength { get { return 200; } }
            public void AppendPacket(IPacket packet, PacketSettings settings) { }
            /// <summary>
            /// The only member that records; every other call is ignored. The lock pairs with the
            /// test's reads on its own threads.
            /// </summary>
            public void AppendBytes(byte[] data, PacketSettings settings) { lock (handedUp) handedUp.Add(data); }
            public void AppendBytes(byte[] data, int offset, int count, PacketSettings settings) { }
            public void SendPacket(IPacket packet, PacketSettings settings) { }
            public void SendBytes(byte[] data, PacketSettings settings) { }
            public void SendBytes(byte[] data, int offset, int count, PacketSettings settings) { }
            public void Reinitialize(bool value, PacketSettings settings) { }
        }
    }

    /// <summary>The receiving end of an XModem transfer as XModem's child layer: one reply byte per block, as a receiver sends them.</summary>
    public class XModemReceiver : ILayer
    {
        /// <summary>
        /// NAK starts a checksum-mode transfer and refuses a block; accepted blocks get 0x06 (ACK)
        /// in SendBytes.
        /// </summary>
        public const byte NAK = 0x15;
        /// <summary>
        /// Every block the sender wrote, as a copy, refused ones included; guarded by locking the
        /// list itself.
        /// </summary>
        public readonly List<byte[]> Blocks = new List<byte[]>();
        /// <summary>
        /// How many of the first blocks are answered with NAK; 0 accepts all of them.
        /// </summary>
        public int NakFirstBlock;
        public int Naks;
        /// <summary>
        /// When set, Run sends no start byte, so the sender never begins and ends by its own
        /// timeout.
        /// </summary>
        public bool Silent;
        private XModem sender;

        /// <summary>Sends data and waits for the end of the transfer.</summary>
        public XModem Run(XModemType type, byte start, byte[] data)
        {
            // The receiver is the sender's child layer: what XModem writes arrives in SendBytes
            // below.
            sender = new XModem(this) { Type = type };
            ManualResetEvent end = new ManualResetEvent(false);
            // Both handlers are attached before SendFile so no event of the transfer is missed.
            sender.TransferEnd += (s, e) => end.Set();
            sender.PacketNak += (s, id, pos) => Naks++;
            sender.SendFile(data);
            // Like a receiver, it repeats its start byte until the first block comes: the sender's thread drops
            // what came before it started.
            while (!Silent && !end.WaitOne(0))
            {
                // Locked as SendBytes locks it; once a block is in, the start byte is no longer
                // sent.
                lock (Blocks)
                    if (Blocks.Count == 0)
                        sender.AppendBytes(new[] { start }, null);
                // Waits up to a second before repeating the start byte, and leaves the loop as
                // soon as the transfer ends.
                end.WaitOne(1000);
            }
            // Up to 30 s more for the end; a Silent run spends its time here until the sender
            // times out.
            Assert.True(end.WaitOne(30000), "XModem transfer did not end");
            return sender;
        }

        /// <summary>
        /// Answers from inside the sender's own call, one reply byte per block.
        /// </summary>
        public void SendBytes(byte[] data, PacketSettings settings)
        {
            lock (Blocks)
                Blocks.Add(data.ToArray());
            // Blocks.Count already includes this block, so with NakFirstBlock = 1 block 1 gets NAK
            // and the repeat, entry 2, gets ACK.
            sender.AppendBytes(new[] { Blocks.Count <= NakFirstBlock ? NAK : (byte)0x06 }, null);
        }

        public ILayer ParentLayer { get; set; }
        public ILayer ChildLayer { get; set; }
        public int MaxDataSegmentLength { get { return 1024; } }
        public void AppendPacket(IPacket packet, PacketSettings settings) { }
        public void AppendBytes(byte[] data, PacketSettings settings) { }
        public void AppendBytes(byte[] data, int offset, int count, PacketSettings settings) { }
        public void SendPacket(IPacket packet, PacketSettings settings) { }
        public void SendBytes(byte[] data, int offset, int count, PacketSettings settings) { }
        public void Reinitialize(bool value, PacketSettings settings) { }
    }

    /// <summary>Runs apart from the other tests: XModem waits 15 s for the receiver before it gives up.</summary>
    public class XModemTimeoutTests
    {
        [Fact]
        public void XModemWithoutAnAnswerEndsInTimeout()
        {
            // Silent keeps any start byte from being sent; the 0 passed to Run as start byte is
            // never used.
            XModemReceiver receiver = new XModemReceiver { Silent = true };
            XModem xmodem = receiver.Run(XModemType.XModem_CRC, 0, new byte[10]);
            // The sender gives up by itself and reports Timeout without writing a single block.
            Assert.Equal(XModemTransferResult.Timeout, xmodem.TransferResult);
            Assert.Empty(receiver.Blocks);
        }
    }
}
