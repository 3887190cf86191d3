/*
 * Drives the Evrivik Connection against a local Device: over loopback TCP and UDP, as a server
 * that accepts a calling Device, and over an RFi serial port that cannot be opened. Link starts
 * the Device, connects the Connection's error, access-right and credentials events to queues and a
 * reset event, and then connects. Tests call WaitForLogin first and then push actions through Run,
 * which blocks until each action completes and checks its result. Some tests seed the Device's
 * files or binaries before login, write through the Connection, and read the data back to compare.
 * Every wait is bounded by Link.Wait, so a silent side fails the test instead of hanging it.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using DeviceStandIn;
using Evrivik;
using Evrivik.Classes;
using Evrivik.Protocols;
using Xunit;

namespace Evrivik.Tests
{
    /// <summary>A Connection logged in to a device stand-in on 127.0.0.1.</summary>
    public sealed class Link : IDisposable
    {
        /// <summary>
        /// Upper bound in milliseconds for each wait on an event, collection or completion in these
        /// tests; the RFi test doubles it for the settings error.
        /// </summary>
        public const int Wait = 30000;
        /// <summary>
        /// The port is read from Device.Port only after Start, so the settings in the constructor
        /// must be built after Start runs.
        /// </summary>
        public readonly Device Device = new Device(null);
        public readonly Connection Connection = new Connection();
        /// <summary>
        /// Every Error the Connection raises is queued here. Tests either assert the queue is empty
        /// or take from it with a timeout.
        /// </summary>
        public readonly BlockingCollection<ConnectionErrorEventArgs> Errors = new BlockingCollection<ConnectionErrorEventArgs>();
        public readonly BlockingCollection<ConnectionCredentialsEventArgs> CredentialsAsked = new BlockingCollection<ConnectionCredentialsEventArgs>();
        /// <summary>
        /// Set on the first access-right change, which these tests treat as login. A
        /// ManualResetEvent stays set, so WaitForLogin passes even if the change came before the
        /// call.
        /// </summary>
        private readonly ManualResetEvent accessRightChanged = new ManualResetEvent(false);

        /// <summary>
        /// The default password is the one the login tests succeed with; the wrong-password test
        /// passes another one to get a refusal.
        /// </summary>
        public Link(AccessRight right = AccessRight.Admin, bool udp = false, string password = "1234")
        {
            // Set before Start and Connect, so the right the Connection reports after login can be
            // checked against it.
            Device.AccessRight = right;
            Device.Start(0);
            // All three handlers are attached before Connect, so no event raised during login is
            // missed.
            Connection.Error += (s, e) => Errors.Add(e);
            Connection.AccessRightChanged += (s, e) => accessRightChanged.Set();
            // Cancel declines to supply new credentials; the arguments are queued so the test can
            // inspect the refused packet.
            Connection.CredentialsNeeded += (s, e) => { e.Cancel = true; CredentialsAsked.Add(e); };
            // UdpCommSettings is assignable to TcpCommSettings, so one set of address, port and
            // login fields serves both transports.
            TcpCommSettings settings = udp ? new UdpCommSettings() : new TcpCommSettings();
            settings.Address = "127.0.0.1";
            settings.Port = Device.Port;
            settings.UserName = "1";
            settings.Password = password;
            Connection.Connect(settings);
        }

        public void WaitForLogin()
        {
            // Fails with "no login" if no access-right change arrives within Wait.
            Assert.True(accessRightChanged.WaitOne(Wait), "no login");
        }

        /// <summary>Runs the action and waits for it to complete.</summary>
        public EvrivikAction Run(EvrivikAction action, bool ok = true)
        {
            ManualResetEvent completed = new ManualResetEvent(false);
            // Completed is subscribed before AddAction, so an action that finishes on another
            // thread right after being queued still sets the event.
            action.Completed += a => completed.Set();
            Connection.AddAction(action);
            Assert.True(completed.WaitOne(Wait), action.Type + " did not complete");
            // With ok false, only completion is checked; the caller inspects State, ErrorCode and
            // ErrorMessage itself, as the refused-delete and timeout tests do.
            if (ok)
                Assert.True(action.State == ActionState.CompletedOK && action.ErrorCode == 0, action.Type + ": " + action.State + " " + action.ErrorMessage);
            // The same action is returned so callers can read its Data, ReceivedData or
            // RemoteFileName.
            return action;
        }

        public void Dispose()
        {
            // The Connection is disposed before the Device it is connected to.
            Connection.Dispose();
            Device.Dispose();
        }
    }

    /// <summary>The connection jobs of Evrivik.Protocols through Connection against the device stand-in.</summary>
    public class ConnectionTests
    {
        /// <summary>
        /// Captured once at type initialization, so every archive window in a run is measured from
        /// the same day.
        /// </summary>
        private static readonly DateTime Day = DateTime.Today;

        /// <summary>
        /// Byte i is (i + 1) * seed truncated to a byte: Bytes(4, 3) gives 3, 6, 9, 12, and
        /// Bytes(3, 100) gives 100, 200, 44. The output is deterministic, so tests rebuild an
        /// expected array instead of storing it.
        /// </summary>
        private static byte[] Bytes(int count, int seed)
        {
            return Enumerable.Range(0, count).Select(i => (byte)(i * seed + seed)).ToArray();
        }

        [Fact]
        public void TcpLoginGivesTheDevicesAccessRightThenDisconnects()
        {
            // System differs from Link's default Admin, so the later check shows the right comes
            // from the Device.
            using (Link link = new Link(AccessRight.System))
            {
                link.WaitForLogin();
                Assert.True(link.Connection.IsAuthenticated);
                Assert.Equal(AccessRight.System, link.Connection.AccessRight);
                Assert.Equal(ConnectionType.Tcp, link.Connection.Type);
                Assert.Equal("1", link.Connection.UserName);
                link.Connection.Disconnect();
                // Disconnect does not wait; State is polled until it becomes Disconnected, bounded
                // by Wait.
                Assert.True(SpinWait.SpinUntil(() => link.Connection.State == ConnectionState.Disconnected, Link.Wait));
                // A clean login and disconnect raise no Error.
                Assert.Empty(link.Errors);
            }
        }

        [Fact]
        public void WrongPasswordIsRefusedAndTheCredentialsAreAskedFor()
        {
            using (Link link = new Link(password: "4321"))
            {
                ConnectionCredentialsEventArgs asked;
                // The refusal surfaces as CredentialsNeeded; Link's handler cancels it and queues
                // the arguments taken here.
                Assert.True(link.CredentialsAsked.TryTake(out asked, Link.Wait));
                Assert.Equal(PacketL4.CTR_AuthorizationError, asked.Packet.Control);
                Assert.Same(link.Connection, asked.Connection);
                // The refused Connection stays unauthenticated.
                Assert.False(link.Connection.IsAuthenticated);
            }
        }

        [Fact]
        public void UdpLoginAndAnAction()
        {
            // udp true selects UdpCommSettings; Write is expected to be enough to set a counter.
            using (Link link = new Link(AccessRight.Write, udp: true))
            {
                link.WaitForLogin();
                Assert.Equal(AccessRight.Write, link.Connection.AccessRight);
                link.Run(link.Connection.SetCounterData(false, 300, 77));
                // Counter 300, written as 77, is read back; Single also asserts that exactly one
                // data item came back.
                Assert.Equal(77u, link.Run(link.Connection.CreateGetDataAction(false, 300)).ReceivedData.Single().CounterValue);
            }
        }

        [Fact]
        public void ServerModeAcceptsACallingDeviceAndRejectsOverMaxClientsAndOtherAddresses()
        {
            int port;
            // Binding port 0 lets the operating system pick a free loopback port. The listener is
            // stopped at once so the server Connection can bind that port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            BlockingCollection<IncomingConnectionState> states = new BlockingCollection<IncomingConnectionState>();
            Connection server = new Connection(), client = null;
            ManualResetEvent clientConnected = new ManualResetEvent(false), listening = new ManualResetEvent(false);
            // The server counts as listening once its State becomes Connected.
            server.StateChanged += (s, e) => { if (server.State == ConnectionState.Connected) listening.Set(); };
            server.IncomingConnection += (s, e) =>
            {
                // Each accepted call arrives as a new Connection with ready settings; the test
                // keeps it in client, which finally reads again for disposal.
                client = e.ClientConnection;
                client.StateChanged += (c, a) => { if (client.State == ConnectionState.Connected) clientConnected.Set(); };
                client.Connect(e.Settings);
            };
            // Each accept or reject decision is queued in order, so the takes below match the
            // calls one to one.
            server.IncomingConnectionStateChanged += (s, e) => states.Add(e.State);
            Device device = new Device(null), other = new Device(null);
            try
            {
                server.Connect(new TcpServerCommSettings { Port = port, MaxClients = 1, Address = "127.0.0.1" });
                Assert.True(listening.WaitOne(Link.Wait));
                // CallIn makes the Device dial the server's port.
                device.CallIn(port);
                IncomingConnectionState state;
                Assert.True(states.TryTake(out state, Link.Wait));
                Assert.Equal(IncomingConnectionState.Accepted, state);
                Assert.True(clientConnected.WaitOne(Link.Wait));
                Assert.Equal(ConnectionType.TcpServer_Client, client.Type);
                Assert.Contains("127.0.0.1", client.Text);
                // An incoming client is expected to be authenticated once connected, without a
                // separate login wait.
                Assert.True(client.IsAuthenticated);
                // Link.Run is not available here, so the subscribe-before-add wait is done by
                // hand.
                ManualResetEvent done = new ManualResetEvent(false);
                EvrivikAction action = client.GetDateTime();
                action.Completed += a => done.Set();
                client.AddAction(action);
                Assert.True(done.WaitOne(Link.Wait));
                Assert.Equal(ActionState.CompletedOK, action.State);

                // The first client is still connected, so with MaxClients 1 this second caller
                // must be rejected.
                other.CallIn(port);
                Assert.True(states.TryTake(out state, Link.Wait));
                Assert.Equal(IncomingConnectionState.Rejected_MaxClients, state);

                server.Disconnect();
                // Reset so the next wait sees the new Connected state rather than the one from the
                // first Connect.
                listening.Reset();
                // Only clients from this address: the loopback address in its IPv6 form, which an IPv4 client never has.
                server.Connect(new TcpServerCommSettings { Port = port, MaxClients = 2, Address = IPAddress.Loopback.MapToIPv6().ToString() });
                Assert.True(listening.WaitOne(Link.Wait));
                other.CallIn(port);
                Assert.True(states.TryTake(out state, Link.Wait));
                Assert.Equal(IncomingConnectionState.Rejected_IPAddress, state);
            }
            finally
            {
                // The finally block runs even when an assertion fails. client is null if no call
                // was ever accepted.
                server.Dispose();
                if (client != null)
                    client.Dispose();
                device.Dispose();
                other.Dispose();
            }
        }

        [Fact]
        public void ServiceBinariesAndADeviceFileReadBackAsWritten()
        {
            using (Link link = new Link())
            {
                link.WaitForLogin();
                Connection c = link.Connection;
                // Each pair holds a send factory and the matching read factory for one binary.
                var binaries = new[]
                {
                    Tuple.Create<Func<byte[], EvrivikAction>, Func<EvrivikAction>>(c.CreateSendConfigurationAction, c.CreateReadConfigurationAction),
                    Tuple.Create<Func<byte[], EvrivikAction>, Func<EvrivikAction>>(c.CreateSendUsersAction, c.CreateReadUsersAction),
                    Tuple.Create<Func<byte[], EvrivikAction>, Func<EvrivikAction>>(c.CreateSendCalibrationAction, c.CreateReadCalibrationAction),
                    Tuple.Create<Func<byte[], EvrivikAction>, Func<EvrivikAction>>(c.CreateSendEepromBinaryAction, c.CreateReadEepromBinaryAction),
                };
                // Lengths 500 to 503 and seeds 3 to 6 make each binary distinct, so a read that
                // returns another binary's data fails.
                for (int i = 0; i < binaries.Length; i++)
                    link.Run(binaries[i].Item1(Bytes(500 + i, i + 3)));
                // All writes finish before any read, so a write that overwrote another binary
                // would show up here.
                for (int i = 0; i < binaries.Length; i++)
                    Assert.Equal(Bytes(500 + i, i + 3), link.Run(binaries[i].Item2()).Data);

                // A named file-transfer binary is read back to check its data, its remote name and
                // that the action type is ReadFile.
                link.Run(c.CreateWriteServiceBinaryAction(PacketL7.IOA_FileTransfer, "main.spa", Bytes(700, 11)));
                EvrivikAction read = link.Run(c.CreateReadServiceBinaryAction(PacketL7.IOA_FileTransfer, "main.spa"));
                Assert.Equal(Bytes(700, 11), read.Data);
                Assert.Equal("main.spa", read.RemoteFileName);
                Assert.Equal(ActionType.ReadFile, read.Type);
            }
        }

        [Fact]
        public void DeviceFilesAreCopiedRenamedDeletedAndTheDriveFormatted()
        {
            using (Link link = new Link())
            {
                // The file exists on the Device before login.
                link.Device.Files["a.txt"] = Bytes(300, 3);
                link.WaitForLogin();
                Connection c = link.Connection;
                // Copying a.txt to b.txt and then renaming b.txt to c.txt leaves a.txt and c.txt,
                // each 300 bytes.
                link.Run(c.CreateSourceDestFileAction(PacketL7.IOA_FileCopy, "a.txt", "b.txt"));
                link.Run(c.CreateSourceDestFileAction(PacketL7.IOA_FileRename, "b.txt", "c.txt"));
                Assert.Equal(Bytes(300, 3), link.Run(c.CreateReadServiceBinaryAction(PacketL7.IOA_FileTransfer, "c.txt")).Data);
                EvrivikAction header = link.Run(c.CreateReadFileHeaderAction("c.txt"));
                Assert.Equal("c.txt", header.RemoteFileName);
                // The first four bytes of the header data, read with BitConverter, hold the length
                // 300.
                Assert.Equal(300u, BitConverter.ToUInt32(header.Data, 0));
                // Two 300-byte files remain, so the expected free space is Capacity minus 600.
                Assert.Equal((uint)(Device.Capacity - 600), link.Run(c.CreateGetFreeSpaceAction("A:")).ReceivedData.Single().CounterValue);

                link.Run(c.CreateDeleteFilesAction(new[] { "a.txt" }));
                // Deleting a.txt a second time must fail; with ok false, Run only waits for
                // completion.
                EvrivikAction refused = link.Run(c.CreateDeleteFilesAction(new[] { "a.txt" }), false);
                Assert.Equal(ActionState.CompletedError, refused.State);
                Assert.Equal(EvrivikAction.Error_Activation, refused.ErrorCode);
                Assert.Contains("71", refused.ErrorMessage);

                link.Run(c.CreateFormatDriveAction("A:"));
                // After the format, reading c.txt ends in an error.
                Assert.Equal(ActionState.CompletedError, link.Run(c.CreateReadServiceBinaryAction(PacketL7.IOA_FileTransfer, "c.txt"), false).State);
            }
        }

        [Fact]
        public void AnUnansweredRequestTimesOutAndTheLinkGoesOn()
        {
            using (Link link = new Link())
            {
                link.WaitForLogin();
                // Connection sends the header of this binary as a counter, which the device takes for the modem state
                // and, as for the modem state, leaves unanswered.
                EvrivikAction action = link.Connection.CreateWriteServiceBinaryAction(PacketL7.IOA_ModemState, string.Empty, new byte[4]);
                // action[0] is the first job of the action. Its timeout is shortened to 1000 so
                // the unanswered request ends well within Link.Wait.
                action[0].Timeout = 1000;
                link.Run(action, false);
                Assert.Equal(ActionState.CompletedError, action.State);
                Assert.Equal(EvrivikAction.Error_Timeout, action.ErrorCode);
                Assert.Equal("The device did not answer in time.", action.ErrorMessage);
                // A later request still completes, so the timeout did not end the connection.
                link.Run(link.Connection.GetDateTime());
            }
        }

        [Fact]
        public void DateTimeAndRTCSetupAreSetAndRead()
        {
            using (Link link = new Link())
            {
                link.WaitForLogin();
                DateTime time = new DateTime(2021, 5, 6, 7, 8, 9);
                link.Run(link.Connection.CreateSetDateTimeAction(time));
                DateTime read = Utils.EvrivikTimeToDateTime(link.Run(link.Connection.GetDateTime()).ReceivedData.Single().CounterValue);
                // The read must fall within ten seconds after the set time, which lets the Device
                // clock run between the set and the read.
                Assert.InRange(read, time, time.AddSeconds(10));

                // UseActualDateTime false with ChangeDateTime true and a date one year ahead; both
                // the RTC setup and the clock read below are expected to show that date.
                Packet_RTCSetup setup = new Packet_RTCSetup { TimeZone = 2, IsDaylightSavingTime = true, UseActualDateTime = false, DateTime = time.AddYears(1), ChangeDateTime = true };
                // The setup is written as a short binary at the RTC setup address and parsed back
                // from the get-data answer.
                link.Run(link.Connection.SetShortBinaryData(true, PacketL7.IOA_RTCSetup, setup.ToShortBinary()));
                Packet_RTCSetup back = Packet_RTCSetup.ParseFrom(link.Run(link.Connection.CreateGetDataAction(true, PacketL7.IOA_RTCSetup)).ReceivedData.Single().Data);
                Assert.Equal(2, back.TimeZone);
                Assert.True(back.IsDaylightSavingTime);
                Assert.InRange(back.DateTime, time.AddYears(1), time.AddYears(1).AddSeconds(10));
                read = Utils.EvrivikTimeToDateTime(link.Run(link.Connection.GetDateTime()).ReceivedData.Single().CounterValue);
                Assert.InRange(read, time.AddYears(1), time.AddYears(1).AddSeconds(10));
            }
        }

        [Fact]
        public void DataPointsAreSetAndReadAndSpontaneousDataRaisesItsEvent()
        {
            using (Link link = new Link())
            {
                link.WaitForLogin();
                Connection c = link.Connection;
                // Five value types are written at addresses 100 to 104.
                link.Run(c.SetAnalogData(false, 100, 1.5f));
                link.Run(c.SetDigitalData(false, 101, 1));
                link.Run(c.SetCounterData(false, 102, 70000));
                link.Run(c.SetIntegerData(false, 103, -5));
                link.Run(c.SetShortBinaryData(false, 104, new byte[] { 1, 2, 3 }));
                EvrivikAction actual = link.Run(c.CreateGetActualDataAction(false));
                // Boxed values compare by type as well, so the expected array holds float, byte,
                // uint, int and byte[]. Each value is picked by IOA, so the order of ReceivedData
                // does not matter.
                Assert.Equal(new object[] { 1.5f, (byte)1, 70000u, -5, new byte[] { 1, 2, 3 } },
                    Enumerable.Range(100, 5).Select(ioa => actual.ReceivedData.Single(d => d.IOA == ioa).Value).ToArray());

                BlockingCollection<PacketL7> spontaneous = new BlockingCollection<PacketL7>();
                // The handler is attached before spontaneous mode is switched on, so the first
                // spontaneous packet is caught.
                c.PacketL7Spontaneous += (s, p) => spontaneous.Add(p);
                link.Run(c.SetDigitalData(true, PacketL7.IOA_SpontaneousMode, 1));
                // A change to the Device's value at 100 must reach the client as a spontaneous
                // packet carrying 2.5.
                link.Device.SetValue(new PacketL7Data(null) { Type = PacketL7ValueType.Analog, IOA = 100, AnalogValue = 2.5f });
                PacketL7 packet;
                Assert.True(spontaneous.TryTake(out packet, Link.Wait));
                Assert.Equal(PacketL7.COT_Spontaneous_Value, packet.COT);
                Assert.Equal(2.5f, packet.Data.Single(d => d.IOA == 100).Value);
            }
        }

        [Fact]
        public void ArchivesLogsAndSystemVariablesAreReadAndErasedAndTheDeviceRestarts()
        {
            using (Link link = new Link())
            {
                // Different lengths and seeds keep the two logs distinguishable.
                byte[] log = Bytes(450, 5), securityLog = Bytes(30, 9);
                // Two system variable records (time, id, 16-byte value): ids 7 and 8.
                byte[] variables = new byte[44];
                // Each record is 22 bytes (4 time, 2 id, 16 value), so the ids sit at offsets 4
                // and 22 + 4 = 26.
                variables[4] = 7;
                variables[26] = 8;
                link.Device.Binaries[PacketL7.IOA_SystemLog] = log;
                link.Device.Binaries[PacketL7.IOA_SecurityLog] = securityLog;
                link.Device.Binaries[PacketL7.IOA_SystemVariables] = variables;
                link.WaitForLogin();
                Connection c = link.Connection;
                // Counter 200 is set twice and counter 201 once; the archive for 200 must return 1
                // and 2 in that order and nothing from 201.
                link.Run(c.SetCounterData(false, 200, 1));
                link.Run(c.SetCounterData(false, 200, 2));
                link.Run(c.SetCounterData(false, 201, 3));
                EvrivikAction archive = link.Run(c.CreateGetArchiveDataAction(false, 0, 200, Day.AddDays(-1), Day.AddDays(2)));
                Assert.Equal(new[] { 1u, 2u }, archive.ReceivedData.Select(d => d.CounterValue));
                // A window that ends yesterday holds nothing written today.
                Assert.Empty(link.Run(c.CreateGetArchiveDataAction(false, 0, 200, Day.AddDays(-2), Day.AddDays(-1))).ReceivedData);

                // MinValue to MaxValue spans the whole log.
                Assert.Equal(log, link.Run(c.CreateReadSystemLogAction(0, DateTime.MinValue, DateTime.MaxValue)).Data);
                Assert.Equal(securityLog, link.Run(c.CreateReadSecurityLogAction()).Data);
                Assert.Equal(variables, link.Run(c.CreateReadSystemVariablesAction()).Data);
                link.Run(c.SetCounterData(true, PacketL7.IOA_EraseOne_SystemVariable, 7));
                // Erasing id 7 removes the first 22-byte record, leaving only the record for id 8,
                // which is Skip(22).
                Assert.Equal(variables.Skip(22), link.Run(c.CreateReadSystemVariablesAction()).Data);
                link.Run(c.SetDigitalData(true, PacketL7.IOA_EraseAll_SystemLog, 1));
                Assert.Empty(link.Run(c.CreateReadSystemLogAction(0, DateTime.MinValue, DateTime.MaxValue)).Data);

                // A restart and a baud rate change each count one restart on the Device.
                link.Run(c.CreateRestartDeviceAction());
                Assert.Equal(1, link.Device.Restarts);
                link.Run(c.CreateSetBaudrateAction(5));
                Assert.Equal(2, link.Device.Restarts);
                // The baud rate argument 5 is stored as the port speed service value.
                Assert.Equal(5u, link.Device.ServiceValues[PacketL7.IOA_PortSpeed].CounterValue);
                link.Run(c.CreateSetModemStateAction(false));
                link.Run(c.CreateCloseConnectionAction());
                // After the restarts the link still carries requests.
                Assert.Equal(0xAA55AA55u, link.Device.ModemState);
                // A request still completes after the modem-state and close-connection actions.
                link.Run(c.GetDateTime());
                Assert.Empty(link.Errors);
            }
        }

        [Fact]
        public void XModemSendsAFileThroughTheConnection()
        {
            using (Link link = new Link())
            {
                link.WaitForLogin();
                byte[] data = Bytes(3000, 13);
                XModem xmodem = new XModem { Type = XModemType.XModem_1K };
                ManualResetEvent end = new ManualResetEvent(false);
                xmodem.TransferEnd += (s, e) => end.Set();
                // AsyncSendFile must report that the transfer started before the Device begins
                // receiving.
                Assert.True(link.Connection.AsyncSendFile(xmodem, data));
                link.Device.ReceiveXModem(true);
                Assert.True(end.WaitOne(Link.Wait));
                Assert.Equal(XModemTransferResult.OK, xmodem.TransferResult);
                // Sending 3000 bytes in 1024-byte blocks takes three blocks, which is 3072 bytes.
                // The first 3000 bytes must match, and the rest fills the last block.
                Assert.Equal(data, link.Device.Binaries[PacketL7.IOA_Software].Take(data.Length));
                Assert.Equal(3072, link.Device.Binaries[PacketL7.IOA_Software].Length);
                // Back to the protocol after the transfer.
                link.Run(link.Connection.GetDateTime());
            }
        }
    }

    /// <summary>Runs apart from the other tests: the RFi settings wait twice 8 s for their acknowledgement.</summary>
    public class RFiConnectionTests
    {
        /// <summary>
        /// RFi goes over a serial port, which Mono cannot serve here (it opens no pseudo terminal and raises no
        /// DataReceived): Connection falls back from FTDI to the serial port, fails to open it, and its Layer2 still sends.
        /// </summary>
        [Fact]
        public void RFiSearchGoesOutAndSettingsWithoutAnAcknowledgementEndInTheirException()
        {
            BlockingCollection<ConnectionErrorEventArgs> errors = new BlockingCollection<ConnectionErrorEventArgs>();
            BlockingCollection<PacketL2> sent = new BlockingCollection<PacketL2>();
            // The Connection is disposed by using even though the port never opened.
            using (Connection c = new Connection { UseD2XX = true })
            {
                c.Error += (s, e) => errors.Add(e);
                c.PacketL2Sent += (s, p) => sent.Add(p);
                // PhysicalAddress 5 and Channel 3 are checked later in the sent packets.
                RFiCommSettings rfi = new RFiCommSettings { PortName = "COM99", PhysicalAddress = 5, LogicalAddress = 6, Channel = 3 };
                c.Connect(rfi);
                ConnectionErrorEventArgs error;
                // A failed open is reported through Error, not thrown from Connect.
                Assert.True(errors.TryTake(out error, Link.Wait));
                Assert.IsType<ConnectionOpeningException>(error.Exception);
                // The serial port's own error, not FTDI's missing library.
                Assert.IsType<System.IO.IOException>(error.Exception.InnerException.InnerException);
                // The Connection keeps the RFi type even though opening failed.
                Assert.Equal(ConnectionType.RFi, c.Type);

                c.StartRFiSearch();
                PacketL2 packet;
                Assert.True(sent.TryTake(out packet, Link.Wait));
                // The search request goes to the broadcast address from physical address 5;
                // Layer2Protocol is cast to uint so all three values compare as one array.
                Assert.Equal(new uint[] { PacketL2.Protocol2_SEARCH_Request, PacketL2.Address_Broadcast, 5 }, new[] { (uint)packet.Layer2Protocol, packet.DestinationPhysicalAddress, packet.SourcePhysicalAddress });

                c.SetRFiSettings(rfi);
                Assert.True(sent.TryTake(out packet, Link.Wait));
                Assert.Equal(PacketL2.Protocol2_RFi_Settings, packet.Layer2Protocol);
                // The settings packet carries channel 3, parsed back from its data.
                Assert.Equal(3, PacketSettings.ParseRFiSettings(packet.Data).Channel);
                // 2 * Wait because no acknowledgement arrives and the settings wait for it before
                // the error is raised.
                Assert.True(errors.TryTake(out error, 2 * Link.Wait));
                Assert.IsType<ConnectionRFiSettingsException>(error.Exception);
            }
        }
    }
}
