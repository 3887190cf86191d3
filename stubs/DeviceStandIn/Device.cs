// Device stand-in: no device is on these machines, so this small console program plays the device side of the
// protocol on 127.0.0.1 (TCP, and UDP on the same port number) through Evrivik.Protocols' own Layer2, Layer4 and
// PacketL7 classes. It keeps what is written to it and answers reads from that, starting from the files of a data
// folder and what a caller hands it. The CRC, the device time and the access values come from Evrivik.dll, so both
// sides agree. It is no model of a real device beyond what the protocol code asks of one.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Evrivik;
using Evrivik.Classes;
using Evrivik.Protocols;

namespace DeviceStandIn
{
    /// <summary>The device: what it stores, its login, and the ports on 127.0.0.1 where it answers.</summary>
    public class Device : IDisposable
    {
        /// <summary>Size of the file system (its data flash); its free space is this less the size of its files.</summary>
        public const int Capacity = 8 << 20;
        /// <summary>The data flash's block; none of its blocks is worn.</summary>
        public const int FlashBlockSize = 4096;
        /// <summary>Size of the EEPROM.</summary>
        public const int EepromSize = 1 << 16;

        /// <summary>Guards everything below; the sessions take it while they answer.</summary>
        public readonly object Sync = new object();
        /// <summary>Service binaries and logs by IOA: software 1, configuration 2, system log 10, system variables 11, users 12, ...</summary>
        public readonly Dictionary<uint, byte[]> Binaries = new Dictionary<uint, byte[]>();
        /// <summary>The files of the device's file system by name.</summary>
        public readonly Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
        /// <summary>The last value of each data point by IOA (detached items with their type and time).</summary>
        public readonly Dictionary<uint, PacketL7Data> DataPoints = new Dictionary<uint, PacketL7Data>();
        /// <summary>The device's own values written to it by IOA (service packets: COA, product, RTC setup, ...).</summary>
        public readonly Dictionary<uint, PacketL7Data> ServiceValues = new Dictionary<uint, PacketL7Data>();
        /// <summary>Every value the data points took, oldest first.</summary>
        public readonly List<PacketL7Data> Archive = new List<PacketL7Data>();

        public AccessRight AccessRight = AccessRight.Admin;
        public string UserName = "1";
        public string Password = "1234";
        public int IOASize = PacketL7.DefaultIOASize;
        public int Restarts;
        public uint ModemState;
        public RFiCommSettings RFiSettings;
        /// <summary>The software the RFi module runs: what was written to it when it was last changed.</summary>
        public byte[] RFiSoftware;
        public uint GlobalError;
        /// <summary>Bytes written to the data flash (files and binaries).</summary>
        public uint FlashWritten;
        /// <summary>The device clock runs this far from the machine's.</summary>
        public TimeSpan ClockOffset;

        private readonly List<Session> sessions = new List<Session>();
        private TcpListener listener;
        private Socket udp;

        /// <summary>
        /// A device holding the files of dataFolder (if any): "IOA.bin" is the service binary of that IOA, any other file a
        /// device file; a file in a subfolder is on the drive the subfolder names (0/spl/main.spa is 0:/spl/main.spa).
        /// </summary>
        public Device(string dataFolder)
        {
            // The users' serial numbers list starts empty.
            Binaries[PacketL7.IOA_SerialNumbersList] = new byte[0];
            if (dataFolder == null)
                return;
            foreach (string path in Directory.GetFiles(dataFolder, "*", SearchOption.AllDirectories))
            {
                string name = path.Substring(dataFolder.TrimEnd(Path.DirectorySeparatorChar).Length + 1).Replace(Path.DirectorySeparatorChar, '/');
                uint ioa;
                if (name.EndsWith(".bin") && uint.TryParse(Path.GetFileNameWithoutExtension(name), out ioa))
                    Binaries[ioa] = File.ReadAllBytes(path);
                else
                    // A file in a subfolder is on the drive the subfolder names: 0/spl/main.spa is 0:/spl/main.spa.
                    Files[name.Contains("/") ? name.Insert(name.IndexOf('/'), ":") : name] = File.ReadAllBytes(path);
            }
        }

        /// <summary>The TCP port (and UDP port) it answers on.</summary>
        public int Port { get; private set; }

        public DateTime Now
        {
            get { return DateTime.Now + ClockOffset; }
        }

        /// <summary>Listens on 127.0.0.1:port (0 picks a free port) for TCP clients and for one UDP peer.</summary>
        public void Start(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            // A Connection over UDP receives on this same port number on every address, so both sockets share it.
            udp = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            udp.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            udp.Bind(new IPEndPoint(IPAddress.Loopback, Port));
            Run(AcceptTcp);
            Run(ReceiveUdp);
        }

        /// <summary>Calls in to a Connection that listens (server mode) on 127.0.0.1:port.</summary>
        public void CallIn(int port)
        {
            TcpClient client = new TcpClient();
            client.Connect(IPAddress.Loopback, port);
            Serve(client);
        }

        /// <summary>A value of the device that changes, by itself or by a command: kept, archived and, in spontaneous mode, sent to every peer.</summary>
        public void SetValue(PacketL7Data value)
        {
            lock (Sync)
            {
                PacketL7Data stored = Store(value);
                PacketL7Data mode;
                if (ServiceValues.TryGetValue(PacketL7.IOA_SpontaneousMode, out mode) && mode.DigitalValue != 0)
                    foreach (Session session in Sessions)
                        session.SendValue(stored, PacketL7.COT_Spontaneous_Value, false);
            }
        }

        /// <summary>The next bytes from each peer are an XModem transfer into the software (IOA 1); crc selects CRC mode, else checksum.</summary>
        public void ReceiveXModem(bool crc)
        {
            foreach (Session session in Sessions)
                session.StartXModem(crc);
        }

        internal PacketL7Data Store(PacketL7Data value)
        {
            PacketL7Data stored = value.Clone(null);
            stored.Time = Utils.DateTimeToEvrivikTime(Now);
            DataPoints[stored.IOA] = stored;
            Archive.Add(stored);
            return stored;
        }

        private Session[] Sessions
        {
            get { lock (sessions) return sessions.ToArray(); }
        }

        private static void Run(ThreadStart start)
        {
            new Thread(start) { IsBackground = true }.Start();
        }

        private void AcceptTcp()
        {
            try
            {
                while (true)
                    Serve(listener.AcceptTcpClient());
            }
            catch (Exception)
            {
                // The listener was stopped.
            }
        }

        private void Serve(TcpClient client)
        {
            NetworkStream stream = client.GetStream();
            Session session = Add(client, bytes => { lock (stream) stream.Write(bytes, 0, bytes.Length); });
            Run(() =>
            {
                byte[] buffer = new byte[8192];
                try
                {
                    int count;
                    while ((count = stream.Read(buffer, 0, buffer.Length)) > 0)
                        session.Receive(buffer, count);
                }
                catch (Exception)
                {
                    // The peer or Dispose closed the link.
                }
                Remove(session);
            });
        }

        private void ReceiveUdp()
        {
            byte[] buffer = new byte[65536];
            EndPoint from = new IPEndPoint(IPAddress.Any, 0);
            Session session = null;
            try
            {
                while (true)
                {
                    int count = udp.ReceiveFrom(buffer, ref from);
                    if (session == null)
                    {
                        // The peer receives on the port it sent to, so answers go from another socket to that port;
                        // connected to the peer, this socket no longer takes datagrams meant for the peer's port.
                        IPEndPoint peer = (IPEndPoint)from;
                        udp.Connect(peer);
                        IPEndPoint reply = new IPEndPoint(peer.Address, Port);
                        Socket sender = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                        session = Add(sender, bytes => sender.SendTo(bytes, reply));
                    }
                    session.Receive(buffer, count);
                }
            }
            catch (Exception)
            {
                // The socket was closed.
            }
        }

        private Session Add(IDisposable link, Action<byte[]> write)
        {
            Session session = new Session(this, link, write);
            lock (sessions)
                sessions.Add(session);
            return session;
        }

        private void Remove(Session session)
        {
            lock (sessions)
                sessions.Remove(session);
            session.Dispose();
        }

        public void Dispose()
        {
            if (listener != null)
                listener.Stop();
            if (udp != null)
                udp.Close();
            lock (sessions)
            {
                foreach (Session session in sessions)
                    session.Dispose();
                sessions.Clear();
            }
        }

        /// <summary>DeviceStandIn.exe port [--access right] [--user id] [--password text] [--ioa size] [--data folder]</summary>
        public static int Main(string[] args)
        {
            int port;
            if (args.Length == 0 || !int.TryParse(args[0], out port) || args.Length % 2 == 0)
            {
                Console.Error.WriteLine("usage: DeviceStandIn.exe port [--access right] [--user id] [--password text] [--ioa size] [--data folder]");
                return 1;
            }
            Dictionary<string, string> options = new Dictionary<string, string>();
            for (int i = 1; i + 1 < args.Length; i += 2)
                options[args[i]] = args[i + 1];
            string value;
            Device device = new Device(options.TryGetValue("--data", out value) ? value : null);
            if (options.TryGetValue("--access", out value))
                device.AccessRight = (AccessRight)System.Enum.Parse(typeof(AccessRight), value, true);
            if (options.TryGetValue("--user", out value))
                device.UserName = value;
            if (options.TryGetValue("--password", out value))
                device.Password = value;
            if (options.TryGetValue("--ioa", out value))
                device.IOASize = int.Parse(value);
            device.Start(port);
            Console.WriteLine("Device stand-in on 127.0.0.1:{0} (TCP and UDP), user {1}, access {2}", device.Port, device.UserName, device.AccessRight);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
