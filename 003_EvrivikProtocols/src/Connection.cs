using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Evrivik.Classes;
using Evrivik.Devices;

namespace Evrivik.Protocols
{
    public class Connection : ILayer, IDisposable
    {
        protected class PacketL7Pair : Pair<PacketL7, PacketSettings> 
        {
            public PacketL7Pair(PacketL7 packet, PacketSettings settings) : base(packet, settings) {}
        }

        #region Events

        public event ConnectionErrorEventHandler Error;
        public event ConnectionStateChangedEventHandler StateChanged;
        
        public event TelitPacketEventHandler TelitPacketReceived;
        public event TelitPacketEventHandler TelitPacketSent;

        public event PacketL2EventHandler PacketL2Received;
        public event PacketL2EventHandler PacketL2Sent;
        public event PacketL2EventHandler PacketL2Intercepted;
        public event PacketL4EventHandler PacketL4Received;
        public event PacketL4EventHandler PacketL4Sent;
        public event PacketL7EventHandler PacketL7Received;
        public event PacketL7EventHandler PacketL7Sent;
        public event PacketL7EventHandler PacketL7Unprocessed;
        public event PacketL7EventHandler PacketL7Spontaneous;

        public event ConnectionCredentialsEventHandler CredentialsNeeded;
        public event ConnectionCredentialsEventHandler UserAuthenticated;
        public event EventHandler AccessRightChanged;

        public event IncomingConnectionEventHandler IncomingConnection;
        public event IncomingConnectionStateChangedEventHandler IncomingConnectionStateChanged;

        public event ConnectionInformationEventHandler InformationEvent;

        public event ActionCompletedEventHandler ActionCompleted;

        public event Layer2SearchResponseEventHandler RFiSearchResponse;

        public event ConnectionPacketEventHandler PacketGetData;
        public event ConnectionPacketEventHandler ActualDataNeeded;

        public delegate void PacketEventHandler(object sender, PacketL7 Packet);
        public event PacketEventHandler PacketReceived;
        public event PacketEventHandler PacketSent;
        public event InvalidBytesEventHandler InvalidBytes;
        public delegate void InvalidBytesEventHandler(object sender, byte[] bytes);

        public delegate void FileReceivedEventHandler(object sender, BinaryBuffer buffer);
        public event FileReceivedEventHandler FileReceived;

        public event DeviceOperationEventHandler DeviceOperation;

        #endregion // Events

        private Guid guid = Guid.NewGuid();

        private object _syncRoot = new object();

        /// <summary>
        /// Stato della connessione <seealso cref="ConnectionState"/>
        /// </summary>
        private ConnectionState state;
        /// <summary>
        /// Tipologia della connessione <seealso cref="ConnectionType"/>
        /// </summary>
        private ConnectionType type;

        private bool layer4ImmediateReinit = true;

        private ManualResetEvent stopThread = new ManualResetEvent(false);
        private object reinitEvent = new object();

        private ManualResetEvent invalidBytesEvent = new ManualResetEvent(false);
        private const int MaxInvalidBytesLength = 32767;
        private const int MaxInvalidByteTimeout = 350;
        private MemoryStream invalidBytes = new MemoryStream(MaxInvalidBytesLength);
        private byte lastInvalidByte = 0x00;
        private int lastInvalidByteTick = 0;

        private volatile uint maxDataSegmentLength = 200;
        private volatile int ioaSize = 2;

        private object _syncActions = new object();
        private LinkedList<EvrivikAction> Actions = new LinkedList<EvrivikAction>();
        private bool _dtr;

        private Layer2 layer2;
        private Layer4 layer4;

        private byte parserLenSize = 2;
        private int parserExpectedLength = -1;
        private Stream parserStream;
        private BinaryReader parserReader;
        private bool parserLENexpected;
        private object _syncAppend = new object();

        private int ackCount;
        private int ackNeeded;

        private Queue<PacketL7Pair> ReceivedPackets = new Queue<PacketL7Pair>();
        private Queue<byte[]> SendData = new Queue<byte[]>();

        private string text;
        private string safeText;

        private bool useD2XX = false;

        private Thread thread;

        private XModem xmodem;
        private object xmodemLock = new object();
        private Queue<byte[]> XModemSendData = new Queue<byte[]>();

        public bool SupportsDeviceOperationsNotificaton { get; private set; }

        public SSPCommSettings InitializationSettings { get; private set; }
        public Guid InitializationSettingsModificationStamp { get; private set; }

        public List<DeviceAction> DeviceActions { get; private set; }

        public string PhysicalDeviceInformation { get; private set; }

        public bool ShowInitializationProgress { get; set; }

        public bool UseExtendedIOA { get; private set; }

        public Connection()
        {
            this.Text = Strings.Disconnected;
            parserStream = Stream.Synchronized(new MemoryStream(2 * 32767 + 257));
            parserReader = new BinaryReader(parserStream);
            layer2 = new Layer2(this, null);
            layer4 = new Layer4(layer2, this);
            layer2.ParentLayer = layer4;

            layer2.TelitPacketReceived += new TelitPacketEventHandler(Layer2TelitPacketReceived);
            layer2.TelitPacketSent += new TelitPacketEventHandler(Layer2TelitPacketSent);

            layer2.PacketReceived += new Layer2.PacketEventHandler(Layer2PacketReceived);
            layer2.PacketSent += new Layer2.PacketEventHandler(Layer2PacketSent);
            layer2.PacketIntercepted += new Layer2.PacketEventHandler(Layer2PacketIntercepted);
            layer2.InvalidByte += new Layer2.InvalidByteEventHandler(Layer2InvalidByte);
            layer2.PacketMissingAck += new Layer2.PacketEventHandler(Layer2PacketMissingAck);

            layer2.SearchResponse += new Layer2SearchResponseEventHandler(Layer2SearchResponse);

            layer4.PacketReceived += new Layer4.PacketEventHandler(Layer4PacketReceived);
            layer4.PacketSent += new Layer4.PacketEventHandler(Layer4PacketSent);

            layer4.IdAck += new Layer4.IdAckEventHandler(Layer4IdAck);

            layer4.Reinitialized += new Layer4.ReinitializedEventHandler(Layer4Reinitialized);
            layer4.CredentialsNeeded += new Layer4.CredentialsEventHandler(Layer4CredentialsNeeded);
            layer4.UserAuthenticated += new Layer4.CredentialsEventHandler(Layer4UserAuthenticated);
            layer4.AccessRightChanged += new EventHandler(Layer4AccessRightChanged);
            
            this.PacketReceived += new PacketEventHandler(Layer7PacketReceived);
            this.PacketSent += new PacketEventHandler(Layer7PacketSent);
        }

        protected void Layer2TelitPacketReceived(object sender, TelitPacket packet)
        {
            if (TelitPacketReceived != null)
                TelitPacketReceived(sender, packet);
        }

        protected void Layer2TelitPacketSent(object sender, TelitPacket packet)
        {
            if (TelitPacketSent != null)
                TelitPacketSent(sender, packet);
        }

        protected void Layer2PacketReceived(object sender, PacketL2 packet)
        {
            if (PacketL2Received != null)
                PacketL2Received(sender, packet);
        }

        protected void Layer2PacketSent(object sender, PacketL2 packet)
        {
            if (PacketL2Sent != null)
                PacketL2Sent(sender, packet);
        }

        protected void Layer2PacketIntercepted(object sender, PacketL2 packet)
        {
            if (PacketL2Intercepted != null)
                PacketL2Intercepted(sender, packet);
        }

        protected void Layer2InvalidByte(object sender, byte b)
        {
            lock (invalidBytes)
            {
                lastInvalidByteTick = Environment.TickCount;
                if (b == 0x0A /*LF*/ && lastInvalidByte == 0x0D /*CR*/)
                    return;

                invalidBytes.WriteByte(b);
                if (b == 0x0D)
                    OnInvalidBytes();
                else
                {
                    if (invalidBytes.Length >= MaxInvalidBytesLength)
                        invalidBytesEvent.Set();
                }

                lastInvalidByte = b;
            }
        }

        protected void Layer2PacketMissingAck(object sender, PacketL2 packet)
        {
            if (packet != null && packet.IsLayer2Header)
            {
                switch (packet.Layer2Protocol)
                {
                    case PacketL2.Protocol2_RFi_Settings:
                        OnError(new ConnectionRFiSettingsException(null));
                        break;
                }
            }
        }

        protected void Layer2SearchResponse(object sender, Layer2SearchResponseEventArgs e)
        {
            if (RFiSearchResponse != null)
                RFiSearchResponse(this, e);
        }

        protected void Layer4PacketReceived(object sender, PacketL4 packet)
        {
            if (PacketL4Received != null)
                PacketL4Received(sender, packet);
        }

        protected void Layer4PacketSent(object sender, PacketL4 packet)
        {
            if (PacketL4Sent != null)
                PacketL4Sent(sender, packet);
        }

        protected void Layer4IdAck(object sender, uint Id)
        {
            Interlocked.Increment(ref this.ackCount);
        }

        protected void Layer4Reinitialized(object sender)
        {
            if (!Monitor.TryEnter(reinitEvent))
                return;

            try
            {
                parserExpectedLength = -1;
                parserStream.SetLength(0);
                parserStream.Position = 0;
                ackCount = 0;
                ackNeeded = 0;
                lock (_syncActions)
                {
                    if (Actions.Count > 0)
                        Actions.First.Value.Reset();
                }
            }
            finally
            {
                Monitor.Exit(reinitEvent);
            }
        }

        protected void Layer4CredentialsNeeded(object sender, ConnectionCredentialsEventArgs e)
        {
            e.Connection = this;
            OnCredentialsNeeded(e);                       
        }

        protected void Layer4UserAuthenticated(object sender, ConnectionCredentialsEventArgs e)
        {
            e.Connection = this;
            if (InitializationSettings != null && InitializationSettingsModificationStamp == InitializationSettings.ModificationStamp)
            {
                InitializationSettings.UserName = e.UserName;
                InitializationSettings.Password = e.Password;
            }
            OnUserAuthenticated(e);
        }

        protected void Layer4AccessRightChanged(object sender, EventArgs e)
        {
            OnAccessRightChanged(e);
        }

        protected void Layer7PacketReceived(object sender, PacketL7 packet)
        {
            if (PacketL7Received != null)
                PacketL7Received(sender, packet);        
        }

        protected void Layer7PacketSent(object sender, PacketL7 packet)
        {
            if (PacketL7Sent != null)
                PacketL7Sent(sender, packet);
        }

        public Guid Guid
        {
            get { return guid; }
        }

        /// <summary>
        /// Stato della connessione <seealso cref="ConnectionState"/>
        /// </summary>
        public ConnectionState State
        {
            get { return state; }
        }

        /// <summary>
        /// Tipologia della connessione <seealso cref="ConnectionType"/>
        /// </summary>
        public ConnectionType Type
        {
            get { return type; }
        }

        public string Text
        {
            get { return text; }
            internal set 
            {
                text = value ?? string.Empty;
                try
                {
                    safeText = Utils.RemoveAccents(text);
                }
                catch
                {
                    safeText = text;
                }
                
                StringBuilder builder = new StringBuilder();
                foreach (char c in safeText)
                {
                    if ('A' <= c && c <= 'Z' || 'a' <= c && c <= 'z' || '0' <= c && c <= '9')
                        builder.Append(c);
                    else
                        builder.Append('_');
                }
                safeText = builder.ToString();
            }
        }

        public string SafeText     // text contains only ASCII characters and digits
        {
            get { return safeText; }
        }

        public string PhysicalDeviceInitializationProgressHistory { get; private set; }

        public bool UseD2XX
        {
            get { return useD2XX; }
            set { useD2XX = value; }
        }

        public bool Layer4ImmediateReinit
        {
            get { return layer4ImmediateReinit; }
            set { layer4ImmediateReinit = value; }
        }

        public AccessRight AccessRight
        {
            get { return layer4.AccessRight; }
        }

        public string UserName 
        {             
            get { return layer4.UserName; }
        }

        public bool IsAuthenticated
        {
            get { return layer4.IsAuthenticated && AccessRight != AccessRight.None;}
        }

        public bool SkipAuthentication
        {
            get { return layer4.SkipAuthentication; }
        }

        public bool IsRFi
        {
            get { return this.layer2 != null && this.layer2.RFiType != Layer2RFiType.None; }
        }

        public uint DestinationPhysicalAddress
        {
            get { return this.layer2 != null ? this.layer2.DestinationPhysicalAddress : 0; }
            set 
            {
                if (this.layer2 != null)
                    this.layer2.DestinationPhysicalAddress = value;
            }
        }

        public uint SourcePhysicalAddress
        {
            get { return this.layer2 != null ? this.layer2.SourcePhysicalAddress : 0; }
            set 
            {
                if (this.layer2 != null)
                    this.layer2.SourcePhysicalAddress = value;
            }
        }

        public uint DestinationLogicalAddress
        {
            get { return this.layer2 != null ? this.layer2.DestinationLogicalAddress : 0; }
            set 
            {
                if (this.layer2 != null)
                    this.layer2.DestinationLogicalAddress = value;
            }
        }

        public uint SourceLogicalAddress
        {
            get { return this.layer2 != null ? this.layer2.SourceLogicalAddress : 0; }
            set 
            {
                if (this.layer2 != null)
                    this.layer2.SourceLogicalAddress = value;
            }
        }

        public int IOASize
        {
            get { return ioaSize; }
            protected set { ioaSize = Math.Max(Math.Min(value, 4), 1); }
        }

        protected ConnectionState InnerState
        {
            get { return State; }
            set 
            {                
                bool changed = false;
                lock (_syncRoot)
                {
                    if (state != value)
                    {
                        state = value;
                        changed = true;
                    }
                }
                if (changed)
                    OnStateChanged();
            }
        }

        private void InitializeLayers(SSPCommSettings settings)
        {
            #region Base

            var rfi = settings as RFiCommSettings;
            var rfiTelit = settings as RFiTelitCommSettings;

            this.layer2.UsePreamble = settings.Layer2UsePreamble;
            this.layer2.PreambleLength = settings.Layer2PreambleLength;
            this.layer2.PreambleByte = settings.Layer2PreambleByte;
            this.layer2.MaxLengthSize = settings.Layer2MaxLenSize;

            if (settings is SerialCommSettings)
            {
                this._dtr = ((SerialCommSettings)settings).DTR;
#if !STANDBY_MGS
                this.layer2.IsTerminal = ((SerialCommSettings)settings).UseAsTerminal;
#endif
            }
            else
            {
                this.layer2.IsTerminal = false;
            }

            if (rfi != null)
                this.layer2.RFiType = Layer2RFiType.Evrivik;
            else if (rfiTelit != null)
            {
                this.layer2.RFiType = Layer2RFiType.Telit;
                this.layer2.TelitLongPreambleTimeout = rfiTelit.WORTimeout + rfiTelit.PLLong * 8 * 1000 / rfiTelit.RFBaudrate + rfiTelit.TXTimeout;
                this.layer2.TelitFlags = rfiTelit.RFFlags;
            }

            #endregion // Base

            #region RFi

            switch (this.layer2.RFiType)
            {
                case Layer2RFiType.Evrivik:
                    this.layer2.DestinationPhysicalAddress = rfi.DestinationPhysicalAddress;
                    this.layer2.SourcePhysicalAddress = rfi.PhysicalAddress;
                    this.layer2.DestinationLogicalAddress = rfi.DestinationLogicalAddress;
                    this.layer2.SourceLogicalAddress = rfi.LogicalAddress;
                    this.layer2.Channel = rfi.Channel;
                    this.layer2.PowerAmplifierOn = rfi.PowerAmplifierOn;
                    this.layer2.PowerLevel = rfi.PowerLevel;
                    this.layer2.Speed = rfi.Speed;
                    this.layer2.PromiscuousMode = rfi.PromiscuousMode;
                    break;

                case Layer2RFiType.Telit:
                    this.layer2.DestinationPhysicalAddress = rfiTelit.DestinationPhysicalAddress;
                    this.layer2.SourcePhysicalAddress = rfiTelit.PhysicalAddress;
                    this.layer2.DestinationLogicalAddress = rfiTelit.DestinationLogicalAddress;
                    this.layer2.SourceLogicalAddress = rfiTelit.LogicalAddress;
                    this.layer2.PromiscuousMode = rfiTelit.PromiscuousMode;
                    break;
            }

            #endregion // RFi

            #region Layer 4

            this.layer4.MaxSentPacketsCount = settings.Layer4MaxSentPackets;
            this.layer4.MaxReceivedPacketsCount = settings.Layer4MaxReceivedPackets;
            this.layer4.MaxErrorCount = settings.Layer4MaxErrorCount;
            this.layer4.MaxTimeout = settings.Layer4Timeout;
            this.layer4.MaxRetryTimeout = settings.Layer4RetryTimeout;
            this.layer4.MaxRetryCount = settings.Layer4RetryCount;
            this.layer4.DestMaxReceivedPacketsCount = settings.Layer4DestMaxReceivedPackets;
            this.layer4.DestMaxTimeout = settings.Layer4DestTimeout;
            this.layer4.WaitInitACK = settings.Layer4WaitInitACK;
            this.layer4.SkipAuthentication = settings.DoNotUseAuthorization
                || settings is SerialCommSettings && ((SerialCommSettings)settings).UseAsTerminal
                || settings is TcpServerCommSettings;
            this.layer4.UserName = settings.UserName;
            this.layer4.Password = settings.Password;

            this.maxDataSegmentLength = settings.Layer7MaxDataSegmentLength;
            this.IOASize = settings.Layer7IOASize;
            this.UseExtendedIOA = settings.UseExtendedIOA;

            #endregion // Layer 4
        }

        private void InitializeDeviceActions(SSPCommSettings settings)
        {
            if (settings.Actions != null && settings.Actions.Count > 0 && !settings.UseStandardActions)
            {
                this.DeviceActions = new List<DeviceAction>(); 
                foreach (var actionType in settings.Actions)                                
                    this.DeviceActions.Add(new DeviceAction(DeviceActionMode.Manual, actionType));        
            }
            else
            {
                this.DeviceActions = null;
            }
        }

        public void Connect(SSPCommSettings settings)
        {
            if (this.thread != null)
            {
                stopThread.Set(); 
                thread.Join();

                this.type = ConnectionType.None;
                this.thread = null;
            }

            if (settings == null)
                throw new ArgumentNullException("settings");

            this.InitializationSettings = settings;
            this.InitializationSettingsModificationStamp = settings.ModificationStamp;

            IPhysicalDevice device = null;           

            if (!(settings is TcpServerCommSettings))
            {
                if (settings is TcpServerClientCommSettings)
                    device = new TcpServerClientSocketDevice(settings as TcpServerClientCommSettings);
                else if (settings is UdpCommSettings)
                    device = new UdpSocketDevice(settings as UdpCommSettings);
                else if (settings is TcpCommSettings)
                    device = new TcpSocketDevice(settings as TcpCommSettings);
                else if (settings is RFiTelitCommSettings)
                {
                    device = new RFiTelitDevice(settings as RFiTelitCommSettings);
                    (device as RFiTelitDevice).OperationOccured += (s, e) => { OnDeviceOperation(e); };
                    this.SupportsDeviceOperationsNotificaton = true;
                }
                else
                {
                    if (UseD2XX && FTD2XXDevice.IsFTD2XXLibraryPresent)
                    {
                        try
                        {
                            device = new FTD2XXDevice(settings as SerialCommSettings);
                        }
                        catch
                        {
                        }
                    }
                    if (device == null)
                        device = new SerialPortDevice(settings as SerialCommSettings);
                }

                device.DataReceived += new PhysicalDeviceDataReceivedEventHandler(DataReceived);
            }

            if (settings is TcpServerClientCommSettings)
            {
                var ss = (settings as TcpServerClientCommSettings).ServerSettings;
                InitializeLayers(ss);
                InitializeDeviceActions(ss);
            }
            else
            {
                InitializeLayers(settings);
                InitializeDeviceActions(settings);
            }

            lock (_syncRoot)
            {
                this.guid = settings.Guid;
                if (string.IsNullOrEmpty(settings.Name))
                {
                    if (settings is SerialCommSettings)
                        this.Text = ((SerialCommSettings)settings).PortName;
                    else
                        this.Text = settings.ToString();
                    
                }
                else
                {
                    this.Text = settings.Name;
                }

                if (settings is TcpServerClientCommSettings)
                    type = ConnectionType.TcpServer_Client;
                else if (settings is TcpServerCommSettings)
                    type = ConnectionType.TcpServer;
                else if (settings is TcpCommSettings)
                    type = ConnectionType.Tcp;
                else
                    type = (layer2.RFiType != Layer2RFiType.None) ? ConnectionType.RFi : ((SerialCommSettings)settings).UseAsTerminal ? ConnectionType.RS232 : ConnectionType.RS485;    

                this.stopThread.Reset();

                object threadArgument;
                if (settings is TcpServerCommSettings)
                {
                    thread = new Thread(Listen); 
                    threadArgument = settings;
                }
                else
                {
                    thread = new Thread(Communicate); 
                    threadArgument = device;
                }

                this.thread.IsBackground = true;
                this.thread.CurrentCulture = Thread.CurrentThread.CurrentCulture;
                this.thread.CurrentUICulture = Thread.CurrentThread.CurrentUICulture;
                this.thread.Start(threadArgument);
            }
        }

        protected void Listen(object sourceSettings)
        {
            TcpServerCommSettings settings = sourceSettings as TcpServerCommSettings;

            string baseName;
            if (string.IsNullOrEmpty(settings.Name))
                baseName = string.Format(Strings.ClientFromToServer_Format, settings.ToString());
            else
                baseName = string.Format(Strings.ClientFromToServer_Format, settings.Name);

            int totalConnections = 0;

            TcpListener listener = null;

            this.InnerState = ConnectionState.Connecting;
            try
            {
                listener = new TcpListener(IPAddress.Any, settings.Port);
                listener.Start(settings.MaxClients);
            }
            catch (Exception ex)
            {
                InnerState = ConnectionState.Disconnected;

                OnError(new ConnectionOpeningException(ex));
                return;
            }

            IPAddress remote = null;
            if (!string.IsNullOrEmpty(settings.Address))
            {
                try
                {
                    remote = System.Net.IPAddress.Parse(settings.Address);
                }
                catch {}
            }

            if (IPAddress.Any.Equals(remote) || IPAddress.IPv6Any.Equals(remote))
                remote = null;

            InnerState = ConnectionState.Connected;

            try
            {
                while (true)
                {
                    if (stopThread.WaitOne(100))
                        break;

                    if (listener.Pending())
                    {
                        Socket socket = listener.AcceptSocket();
                        IPEndPoint endpoint = socket.RemoteEndPoint as IPEndPoint;

                        IncomingConnectionStateChangedEventArgs args = new IncomingConnectionStateChangedEventArgs(this, endpoint);
                        if (totalConnections >= settings.MaxClients)
                        {
                            socket.Close();
                            args.State = IncomingConnectionState.Rejected_MaxClients;
                        }
                        else if (remote != null && !endpoint.Address.Equals(remote))
                        {
                            socket.Close();
                            args.State = IncomingConnectionState.Rejected_IPAddress;
                        }
                        else
                        {
                            TcpServerClientCommSettings parameters = new TcpServerClientCommSettings(settings, socket);
                            parameters.Name = string.Format(baseName, endpoint.Address);
                            parameters.Guid = settings.SubGuid;

                            Connection connection = new Connection();
                            connection.StateChanged += new ConnectionStateChangedEventHandler(
                                delegate(object sender, ConnectionEventArgs argument) 
                                {
                                    if (argument.Connection.State == ConnectionState.Disconnected)
                                    {
                                        Interlocked.Decrement(ref totalConnections);
                                        IncomingConnectionStateChangedEventArgs args2 = new IncomingConnectionStateChangedEventArgs(argument.Connection, endpoint);
                                        args2.State = IncomingConnectionState.Disconnected;
                                        OnIncomingConnectionStateChanged(args2);
                                    }
                                });

                            IncomingConnectionEventArgs incoming = new IncomingConnectionEventArgs(this, connection, parameters);
                            OnIncomingConnection(incoming);
                            if (incoming.Canceled)
                            {
                                connection.Dispose();
                                args.State = IncomingConnectionState.Rejected;
                            }
                            else
                            {
                                Interlocked.Increment(ref totalConnections);
                                args.State = IncomingConnectionState.Accepted;
                            }
                        }

                        OnIncomingConnectionStateChanged(args);                        
                    }
                }
            }
            catch (ThreadAbortException) { }
            catch (Exception ex)
            {
                OnError(ex);
            }

            InnerState = ConnectionState.Disconnecting;
            
            if (listener != null) 
            {
                listener.Stop();
                listener = null;
            }

            InnerState = ConnectionState.Disconnected;
        }

        protected void Communicate(object deviceObject)
        {
            IPhysicalDevice device = deviceObject as IPhysicalDevice;

            InnerState = ConnectionState.Connecting;
            try
            {
                device.Open();
            }
            catch (Exception ex)
            {
                try { device.Close(); } catch { }
                InnerState = ConnectionState.Disconnected;

                OnError(new ConnectionOpeningException(ex));
                return;
            }

            var telit = device as RFiTelitDevice;
            if (telit != null)
            {
                StringBuilder information = new StringBuilder();
                information.AppendLine(string.Format("Firmware: {0}", telit.VersionFirmware));
                information.AppendLine(string.Format("Bootloader: {0}", telit.VersionBootloader));
                information.Append(string.Format("Serial: {0}", telit.SerialNumber));
                this.PhysicalDeviceInformation = information.ToString();
                this.PhysicalDeviceInitializationProgressHistory = telit.InitializationProgressHistory;                
            }

            Thread.Sleep(500);
            
            InnerState = ConnectionState.Connected;

            byte[] sendingData = null;            
            try
            {
                while (!stopThread.WaitOne(TimeSpan.Zero) && device.IsOpen)
                {                    
                    #region XModem

                    if (xmodem == null)
                    {
                        if ((invalidBytesEvent.WaitOne(TimeSpan.Zero) || lastInvalidByteTick + MaxInvalidByteTimeout <= Environment.TickCount))
                            OnInvalidBytes();
                        lock (_syncActions)
                        {
                            if (Actions.Count > 0)
                                ProcessAction(Actions.First.Value);
                        }

                        while (ackCount > 0)
                        {
                            if (ackNeeded > 0)
                                Interlocked.Decrement(ref ackNeeded);
                            else
                            {
                                lock (_syncActions)
                                {
                                    if (Actions.Count > 0)
                                        Actions.First.Value.AckPacket();
                                }
                            }
                            Interlocked.Decrement(ref ackCount);
                        }

                        PacketL7Pair argument;
                        lock (ReceivedPackets)
                        {
                            if (ReceivedPackets.Count > 0)
                                argument = ReceivedPackets.Dequeue();
                            else
                                argument = null;
                        }

                        if (argument != null && argument.First != null)
                        {
                            switch (argument.First.COT)
                            {
                                case PacketL7.COT_Spontaneous_Value:
                                    OnSpontaneousPacket(argument.First);
                                    break;

                                case PacketL7.COT_Command_Read_Actual_Specified_Data:
                                    PacketL7 packet;
                                    if (argument.First.DataPointType == PacketL7DataPointType.Command && argument.First.ValueType == PacketL7ValueType.GetData)
                                    {
                                        ConnectionPacketEventArgs eventArgs = new ConnectionPacketEventArgs(this, argument.First);
                                        OnPacketGetData(eventArgs);
                                        if (eventArgs.Cancel)
                                        {
                                            packet = PacketL7.CreateActivationErrorPacket(argument.First, SourceLogicalAddress);
                                            ChildLayer.SendPacket(packet, argument.Second);
                                            OnPacketSent(packet);
                                        }
                                        else
                                        {
                                            packet = PacketL7.CreateActivationACKPacket(argument.First, SourceLogicalAddress);
                                            ChildLayer.SendPacket(packet, argument.Second);
                                            OnPacketSent(packet);

                                            foreach (PacketL7Data data in argument.First.Data)
                                            {
                                                packet = PacketL7.CreateRequestedValuePacket(IOASize, SourceLogicalAddress, argument.First.IsService, new uint[] { data.IOA });
                                                eventArgs = new ConnectionPacketEventArgs(this, packet);
                                                OnActualDataNeeded(eventArgs);
                                                if (!eventArgs.Cancel)
                                                {
                                                    ChildLayer.SendPacket(eventArgs.Packet, argument.Second);
                                                    OnPacketSent(eventArgs.Packet as PacketL7);
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        packet = PacketL7.CreateActivationErrorPacket(argument.First, SourceLogicalAddress);
                                        ChildLayer.SendPacket(packet, argument.Second);
                                        OnPacketSent(packet);
                                    }
                                    break;

                                default:
                                    lock (_syncActions)
                                    {
                                        if (Actions.Count > 0)
                                        {
                                            EvrivikAction currentAction = Actions.First.Value;
                                            bool processed;
                                            lock (currentAction.SyncRoot)
                                            {
                                                processed = currentAction.ProcessPacket(argument.First, argument.Second);
                                            }
                                            if (!processed)
                                                OnPacketL7Unprocessed(argument.First);
                                        }
                                    }
                                    break;
                            }
                        }
                    }

                    #endregion // XModem

                    #region data send
                    
                    if (xmodem == null)
                    {
                        lock (SendData)
                        {
                            if (SendData.Count > 0)
                                sendingData = SendData.Dequeue();
                            else
                                sendingData = null;
                        }
                    }
                    else
                    {
                        lock (xmodemLock)
                        {
                            if (XModemSendData.Count > 0)
                                sendingData = XModemSendData.Dequeue();
                            else
                                sendingData = null;
                        }
                    }

                    if (sendingData != null && sendingData.Length > 0 && device.IsOpen)
                    {
                        device.Write(sendingData, 0, sendingData.Length);
                    }

                    #endregion // data send

#if !STANDBY_MGS

                    var serial = device as SerialPortDevice;
                    if (serial != null)
                    {
                        if (serial.DTR != this._dtr)
                            serial.DTR = this._dtr;
                    }
#endif

                    Thread.Sleep(1);
                }
            }
            catch (IOException)
            {
                OnError(Strings.ComPortNotExist);
            }
            catch (Exception ex)
            {
                OnError(ex);
            }

            if (device.IsOpen)
            {
                InnerState = ConnectionState.Disconnecting;
                device.Close();
            }
            device.Dispose();
            InnerState = ConnectionState.Disconnected;
        }

        public void DTR(bool NewDTR)
        {
            if (type == ConnectionType.RS232)
                this._dtr = NewDTR;
        }

        protected virtual void OnError(string message)
        {
            if (this.Error != null)
                this.Error(this, new ConnectionErrorEventArgs(this, message));
            else
                throw new ConnectionException(message);
        }

        protected virtual void OnError(Exception exception)
        {
            if (exception is ConnectionException)
            {
                switch ((exception as ConnectionException).ErrorCode)
                {
                    case (int)ConnectionExceptionErrorCode.COM_PORT_NOT_EXIST:
                        InnerState = ConnectionState.Disconnected;
                        break;
                }
            }
            if (this.Error != null)
                this.Error(this, new ConnectionErrorEventArgs(this, exception));
            else
                throw exception;
        }

        protected virtual void OnStateChanged()
        {
            if (State == ConnectionState.Connected)
            {
                lock (_syncActions)
                {
                    Actions.Clear();                    
                }
                if (Layer4ImmediateReinit)
                    layer4.Reinitialize(true, null);                                        
            }

            if (StateChanged != null)
                StateChanged(this, new ConnectionEventArgs(this));
        }

        protected virtual void OnCredentialsNeeded(ConnectionCredentialsEventArgs e)
        {
            if (CredentialsNeeded != null)
                CredentialsNeeded(this, e);
        }

        protected virtual void OnUserAuthenticated(ConnectionCredentialsEventArgs e)
        {
            if (UserAuthenticated != null)
                UserAuthenticated(this, e);
        }

        protected virtual void OnAccessRightChanged(EventArgs e)
        {
            if (AccessRightChanged != null)
                AccessRightChanged(this, e);
        }

        protected virtual void OnIncomingConnection(IncomingConnectionEventArgs e)
        {
            if (IncomingConnection != null)
                IncomingConnection(this, e);
        }

        protected virtual void OnIncomingConnectionStateChanged(IncomingConnectionStateChangedEventArgs e)
        {
            if (IncomingConnectionStateChanged != null)
                this.IncomingConnectionStateChanged(this, e);
        }

        protected virtual void OnInformationEvent(string information)
        {
            if (InformationEvent != null)
                InformationEvent(this, new ConnectionInformationEventArgs(this, information));
        }

        protected virtual void OnDeviceOperation(DeviceOperationEventArgs e)
        {
            if (DeviceOperation != null)
                DeviceOperation(this, e);
        }

        protected virtual void OnInvalidBytes()
        {
            lock (invalidBytes)
            {
                invalidBytesEvent.Reset();
                if (InvalidBytes != null && invalidBytes.Length > 0)
                    InvalidBytes(this, invalidBytes.ToArray());
                invalidBytes.SetLength(0);
                invalidBytes.Position = 0;
            }
        }

        protected virtual void OnFileReceived(BinaryBuffer buffer)
        {
            if (FileReceived != null)
                FileReceived(this, buffer);
        }

        protected virtual void OnPacketL7Unprocessed(PacketL7 Packet)
        {
            if (PacketL7Unprocessed != null)
                PacketL7Unprocessed(this, Packet);
        }

        protected virtual void OnSpontaneousPacket(PacketL7 Packet)
        {
            if (PacketL7Spontaneous != null)
                PacketL7Spontaneous(this, Packet);
        }

        protected virtual void OnPacketReceived(PacketL7 Packet)
        {
            if (PacketReceived != null)
                PacketReceived(this, Packet);
        }

        protected virtual void OnPacketSent(PacketL7 Packet)
        {
            if (PacketSent != null)
                PacketSent(this, Packet);
        }

        protected virtual void OnActionCompleted(EvrivikAction action)
        {
            if (ActionCompleted != null)
                ActionCompleted(this, action);
        }

        protected virtual void OnPacketGetData(ConnectionPacketEventArgs e)
        {
            if (this.PacketGetData != null)
                this.PacketGetData(this, e);
            else
                e.Cancel = true;
        }

        protected virtual void OnActualDataNeeded(ConnectionPacketEventArgs e)
        {
            if (this.ActualDataNeeded != null)
                this.ActualDataNeeded(this, e);
            else
                e.Cancel = true;
        }

        public ILayer ParentLayer
        {
            get { return null; }
            set { }
        }

        public ILayer ChildLayer
        {
            get { return layer4; }
            set { }
        }

        public int MaxDataSegmentLength
        {
            get { return (int)maxDataSegmentLength; }
            set { maxDataSegmentLength = (uint)value; }
        }

        protected void InnerActionCompleted(EvrivikAction action)
        {
            lock (_syncActions)
            {
                if (Actions.First != null && Actions.First.Value == action)
                {
                    Interlocked.Add(ref ackNeeded, Math.Max(0, Actions.First.Value.SentPacketsCount - Actions.First.Value.ReceivedAckCount));
                    Actions.RemoveFirst();                                        
                    if (action.State == ActionState.CompletedError && action.ErrorCode == 0)
                    {
                        action.ErrorCode = EvrivikAction.Error_Unknown;
                        action.ErrorMessage = Strings.ErrorUnknown;
                    }
                    else if (action.State != ActionState.CompletedError && action.State != ActionState.CompletedOK)
                    {
                        action.ErrorCode = EvrivikAction.Error_Missing;
                        action.ErrorMessage = string.Format(Strings.ErrorUnknownActionState, action.State);
                    }
                    OnActionCompleted(action);
                }                
            }
        }

        protected void ProcessAction(EvrivikAction action)
        {
            if (!(layer4.IsAuthenticated))
                return;

            lock (action.SyncRoot)
            {
                if (action.State == ActionState.Waiting)
                    action.State = ActionState.Processing;

                if (!action.IsCompleted && action.Current != null)
                {                    
                    lock (action.Current.SyncRoot)
                    {
                        if (!action.Current.PacketSent && action.Current.Packet != null)
                        {
                            action.Current.Packet.TimeStamp = DateTime.Now;

                            if (ChildLayer != null)
                            {
                                ChildLayer.SendPacket(action.Current.Packet, action.Current.PacketSettings);
                                OnPacketSent(action.Current.Packet);
                            }

                            action.Current.PacketSent = true;
                            action.SentPacketsCount++;
                        }

                        switch (action.Current.Type)
                        {
                            case Layer7ActionType.Send:
                                action.MoveToNextSubAction(ActionState.CompletedAckWait);
                                break;

                            case Layer7ActionType.Reinit:
                                PacketSettings settings = action.Current.PacketSettings;
                                action.MoveToNextSubAction(ActionState.CompletedOK);
                                layer4.Reinitialize(false, settings);
                                break;

                            default:
                                if (action.Current.Ticks + action.Current.Timeout >= Environment.TickCount)
                                    break;

                                switch (action.Current.Type)
                                {
                                    case Layer7ActionType.Wait:
                                        action.MoveToNextSubAction(ActionState.CompletedOK);
                                        break;
                                    
                                    default:
                                        action.ErrorCode = EvrivikAction.Error_Timeout;
                                        action.ErrorMessage = Strings.ErrorTimeout;
                                        action.MoveToNextSubAction(ActionState.CompletedError);
                                        layer4.RemovePackets();
                                        break;
                                }
                                break;
                        }
                    }
                }
                else if (!action.IsCompleted)
                {
                    if (action.Type == ActionType.CloseConnection)
                    {
                        action.State = ActionState.CompletedOK;
                    } 
                    else if (action.Ticks + action.Timeout < Environment.TickCount)
                    {
                        action.ErrorCode = EvrivikAction.Error_Timeout;
                        action.ErrorMessage = Strings.ErrorTimeout;
                        action.State = ActionState.CompletedError;
                        layer4.RemovePackets();
                    }
                }
            }            
        }

        public void AppendPacket(IPacket packet, PacketSettings settings)
        {
            PacketL7 p = packet as PacketL7;
            if (p != null)
            {
                lock (ReceivedPackets)
                {
                    ReceivedPackets.Enqueue(new PacketL7Pair(p, settings));
                }
            }
        }

        public void AppendBytes(byte[] data, PacketSettings settings)
        {
            if (data != null)
                AppendBytes(data, 0, data.Length, settings);
        }

        public void AppendBytes(byte[] data, int offset, int count, PacketSettings settings)
        {
            if (data == null) 
                return;

            count = Math.Min(data.Length - offset, count);
            lock (_syncAppend)
            {
                for (int i = offset; i < offset + count; i++)
                {
                    byte b = data[i];
                    if (b == PacketL7.Sync && this.parserStream.Length == 0)
                    {
                        this.parserStream.Position = 0;
                        this.parserStream.WriteByte(b);

                        this.parserLENexpected = true;
                        this.parserLenSize = 2;
                        this.parserExpectedLength = -1;
                    }
                    else if (this.parserLENexpected)
                    {
                        this.parserStream.WriteByte(b);

                        if (this.parserExpectedLength < 0)
                            this.parserExpectedLength = b;
                        else
                            this.parserExpectedLength = b * 0x100 + this.parserExpectedLength;

                        this.parserLenSize--;
                        if (this.parserLenSize == 0)
                            this.parserLENexpected = false;
                    }
                    else if (this.parserExpectedLength > 0)
                    {
                        this.parserStream.WriteByte(b);

                        this.parserExpectedLength--;
                        if (this.parserExpectedLength == 0)
                        {
                            this.parserStream.Position = 0;
                            PacketL7 packet = PacketL7.Parse(parserReader, IOASize);
                            if (packet != null)
                            {
                                OnPacketReceived(packet);
                                this.AppendPacket(packet, settings);
                            }
                            this.parserStream.SetLength(0);
                            this.parserStream.Position = 0;
                        }
                    }
                }
            }
        }

        public void SendPacket(IPacket packet, PacketSettings settings)
        {
            throw new NotSupportedException();
        }

        public void SendBytes(byte[] data, PacketSettings settings)
        {
            if (data != null)
                SendBytes(data, 0, data.Length, settings);
        }

        public void SendBytes(byte[] data, int offset, int count, PacketSettings settings)
        {
            if (data != null)
            {
                count = Math.Min(data.Length - offset, count);
                if (count > 0)
                {
                    byte[] buffer = new byte[count];
                    Array.Copy(data, offset, buffer, 0, count);

                    if (xmodem == null || !XModem.XModemThreadName.Equals(Thread.CurrentThread.Name))
                    {
                        lock (SendData)
                        {
                            SendData.Enqueue(buffer);
                        }
                    }
                    else
                    {
                        lock (xmodemLock)
                        {
                            XModemSendData.Enqueue(buffer);
                        }
                    }
                }
            }
        }

        public void Reinitialize(bool value, PacketSettings settings)
        {
        }

        public void AddAction(EvrivikAction action)
        {
            if (action != null)
            {
                action.InnerCompleted += InnerActionCompleted;
                lock (_syncActions)
                {
                    Actions.AddLast(action);
                }
            }
        }

        public bool RemoveAction(EvrivikAction action)
        {
            if (action != null && action.State == ActionState.Waiting)
            {
                lock (_syncActions)
                {
                    Actions.Remove(action);
                }
                return true;
            }
            return false;
        }

        public void Reinitialize()
        {
            lock (_syncActions)
            {
                Actions.Clear();
            }
            lock (ReceivedPackets)
            {
                ReceivedPackets.Clear();
            }
            lock (SendData)
            {
                SendData.Clear();
            }
            layer4.Reinitialize(false, null);
        }

        public void Disconnect()
        {            
            if (thread != null)
            {
                stopThread.Set();         
                thread.Join(2500);
                
                this.type = ConnectionType.None;
                this.Text = Strings.Disconnected;
                thread = null;
            }
        }

        public void Logout()
        {
            layer4.Logout();
            Disconnect();
        }

        public void Dispose()
        {
            this.Disconnect();

            this.layer2.Close();
            this.layer4.Close();

            if (xmodem != null)
                xmodem.Stop();
            
            this.parserReader.Close();
        }

        #region RFi

        public void SetRFiSettings(RFiCommSettings rfi)
        {
            if (rfi != null && Type == ConnectionType.RFi)
            {
                DestinationPhysicalAddress = rfi.PhysicalAddress;
                DestinationLogicalAddress = rfi.LogicalAddress;
                layer2.DoRFiSettings(rfi);
            }
        }

        public void StartRFiSearch()
        {
            layer2.DoSearchRequest();
        }

        public void StartPing(uint destinationPhysicalAddress)
        {
            layer2.DoPingRequest(destinationPhysicalAddress);
        }

        #endregion // RFi

        #region XModem

        public bool AsyncSendFile(XModem XModem, byte[] data)
        {
            if (XModem == null || xmodem != null)
                return false;

            if (XModem.IsActive)
                return false;

            lock (xmodemLock)
            {
                XModemSendData.Clear();
            }

            this.xmodem = XModem;

            xmodem.ChildLayer = this;
            xmodem.TransferEnd += new EventHandler(XModemTransferEnd);

            xmodem.SendFile(data);
            return true;
        }

        protected void DataReceived(object sender, EventArgs e)
        {
            IPhysicalDevice device = sender as IPhysicalDevice;
            if (device.BytesToRead > 0)
            {
                byte[] buffer = new byte[device.BytesToRead];
                int readed = device.Read(buffer, 0, buffer.Length);

                if (xmodem == null)
                    layer2.AppendBytes(buffer, 0, readed, null);
                else
                    xmodem.AppendBytes(buffer, 0, readed, null);                
            }
        }

        protected void XModemTransferEnd(object sender, EventArgs e)
        {
            lock (xmodemLock)
            {
                XModemSendData.Clear();
            }
            xmodem = null;
        }

        #endregion // XModem

        #region Actions

        public EvrivikAction CreateWriteServiceBinaryAction(uint IOA, string RemoteFilename, byte[] buffer)
        {
            EvrivikAction Action = new EvrivikAction(this);
            if (IOA == PacketL7.IOA_Software)
                Action.Type = ActionType.WriteSoftware;
            else if (IOA == PacketL7.IOA_Configuration)
                Action.Type = ActionType.WriteConfiguration;
            else if (IOA == PacketL7.IOA_Users)
                Action.Type = ActionType.WriteUsers;
            else if (IOA == PacketL7.IOA_Calibration)
                Action.Type = ActionType.WriteCalibration;
            else if (IOA == 2800)
                Action.Type = ActionType.WriteCalibration;
            else
                Action.Type = ActionType.WriteFile;

            Action.RemoteFileName = RemoteFilename;
            Action.Data = buffer;

            Layer7Action LAction = new Layer7Action(Action) { Type = Layer7ActionType.ReceiveActivationAck };
            PacketL7 Packet = new PacketL7(IOASize);
            Packet.IsService = true;
            Packet.DataPointType = PacketL7DataPointType.Command;
            Packet.TimeStampPresent = false;
            if (IOA == 2800)
                Packet.ValueType = PacketL7ValueType.Counter;
            else
                Packet.ValueType = PacketL7ValueType.LongBinaryHeader;
            Packet.COT = PacketL7.COT_Activation;
            Packet.COA = 0;
            PacketL7Data PacketData = new PacketL7Data(Packet);
            PacketData.IOA = IOA;
            PacketData.LongBinaryHeaderValue = (uint)buffer.Length;
            PacketData.LongBinaryHeaderFileName = RemoteFilename;
            Packet.Data.Add(PacketData);
            LAction.Packet = Packet;

            int MaxSendSize = MaxDataSegmentLength - 1 /*COT*/ - 1/*StatusValue*/ - 2 - ioaSize/*upload*/ - 2/*Length fragment*/;
            int ToSend = 0;
            while (ToSend < buffer.Length)
            {
                int Count = Math.Min(buffer.Length - ToSend, MaxSendSize);

                LAction = new Layer7Action(Action) { Type = Layer7ActionType.Send };
                Packet = new PacketL7(IOASize);
                Packet.IsService = true;
                Packet.DataPointType = PacketL7DataPointType.Command;
                Packet.TimeStampPresent = false;
                Packet.ValueType = PacketL7ValueType.LongBinaryFragment;
                Packet.COT = PacketL7.COT_File_Transfer;
                Packet.COA = 0;
                PacketData = new PacketL7Data(Packet);
                PacketData.IOA = IOA;
                PacketData.Data = new byte[Count];
                Array.Copy(buffer, ToSend, PacketData.Data, 0, Count);
                Packet.Data.Add(PacketData);
                LAction.Packet = Packet;

                ToSend += Count;
            }

            LAction = new Layer7Action(Action) { Type = Layer7ActionType.Send };
            Packet = new PacketL7(IOASize);
            Packet.IsService = true;
            Packet.DataPointType = PacketL7DataPointType.Command;
            Packet.TimeStampPresent = false;
            Packet.ValueType = PacketL7ValueType.LongBinaryFragment;
            Packet.COT = PacketL7.COT_File_Transfer;
            Packet.COA = 0;
            PacketData = new PacketL7Data(Packet);
            PacketData.IOA = IOA;
            PacketData.Data = new byte[0];
            Packet.Data.Add(PacketData);
            LAction.Packet = Packet;

            return Action;
        }

        public EvrivikAction CreateSendConfigurationAction(byte[] buffer)
        {
            return CreateWriteServiceBinaryAction(PacketL7.IOA_Configuration, string.Empty, buffer);
        }

        public EvrivikAction CreateSendUsersAction(byte[] buffer)
        {
            return CreateWriteServiceBinaryAction(PacketL7.IOA_Users, string.Empty, buffer);
        }

        public EvrivikAction CreateSendCalibrationAction(byte[] buffer)
        {
            return CreateWriteServiceBinaryAction(PacketL7.IOA_Calibration, string.Empty, buffer);
        }

        public EvrivikAction CreateSendSoftwareAction(byte[] buffer)
        {
            return CreateWriteServiceBinaryAction(PacketL7.IOA_Software, string.Empty, buffer);
        }

        public EvrivikAction CreateSendRFiSoftwareAction(byte[] buffer)
        {
            return CreateWriteServiceBinaryAction(PacketL7.IOA_RFiSoftware, string.Empty, buffer);
        }

        public EvrivikAction CreateSendEepromBinaryAction(byte[] buffer)
        {
            return CreateWriteServiceBinaryAction(PacketL7.IOA_EEPROMBinary, string.Empty, buffer);
        }

        public EvrivikAction CreateReadServiceBinaryAction(uint IOA, string RemoteFileName)
        {
            EvrivikAction Action = new EvrivikAction(this);
            if (IOA == PacketL7.IOA_Software)
                Action.Type = ActionType.ReadSoftware;
            else if (IOA == PacketL7.IOA_Configuration)
                Action.Type = ActionType.ReadConfiguration;
            else if (IOA == PacketL7.IOA_Users)
                Action.Type = ActionType.ReadUsers;
            else if (IOA == PacketL7.IOA_Calibration)
                Action.Type = ActionType.ReadCalibration;
            else
                Action.Type = ActionType.ReadFile;

            if (RemoteFileName != null && RemoteFileName.Length > 0) 
            {
                Action.RemoteFileName = RemoteFileName;
                Layer7Action RFNAction = new Layer7Action(Action) { Type = Layer7ActionType.ReceiveActivationAck };
                PacketL7 RFNPacket = new PacketL7(IOASize);
                RFNPacket.IsService = true;
                RFNPacket.DataPointType = PacketL7DataPointType.Command;
                RFNPacket.TimeStampPresent = false;
                RFNPacket.ValueType = PacketL7ValueType.ShortBinary;
                RFNPacket.COT = PacketL7.COT_Activation;
                RFNPacket.COA = 0;
                PacketL7Data RFNData = new PacketL7Data(RFNPacket);
                RFNData.IOA = PacketL7.IOA_FileName;
                RFNData.Data = System.Text.Encoding.Default.GetBytes(RemoteFileName + '\0');
                RFNPacket.Data.Add(RFNData);
                RFNAction.Packet = RFNPacket;
            }

            Layer7Action LAction = new Layer7Action(Action) { Type = Layer7ActionType.ReceiveActivationAck };
            PacketL7 Packet = new PacketL7(IOASize);
            Packet.IsService = true;
            Packet.DataPointType = PacketL7DataPointType.Command;
            Packet.TimeStampPresent = false;
            Packet.ValueType = PacketL7ValueType.GetData;
            Packet.COT = PacketL7.COT_Command_Read_Actual_Specified_Data;
            Packet.COA = 0;
            PacketL7Data PacketData = new PacketL7Data(Packet);
            PacketData.IOA = IOA;
            PacketData.TimeFrom = 0;
            PacketData.TimeTo = 0;
            Packet.Data.Add(PacketData);
            LAction.Packet = Packet;

            LAction = new Layer7Action(Action) { Type = Layer7ActionType.ReceiveOne };
            LAction.Timeout = 30000;
            return Action;
        }

        public EvrivikAction GetDateTime()
        {
            return CreateGetDataAction(true, PacketL7.IOA_DateTime);
        }

        public EvrivikAction CreateReadConfigurationAction()
        {
            return CreateReadServiceBinaryAction(PacketL7.IOA_Configuration, null);
        }

        public EvrivikAction CreateReadUsersAction()
        {
            return CreateReadServiceBinaryAction(PacketL7.IOA_Users, null);
        }

        public EvrivikAction CreateReadCalibrationAction()
        {
            return CreateReadServiceBinaryAction(PacketL7.IOA_Calibration, null);
        }

        public EvrivikAction CreateReadEepromBinaryAction()
        {
            return CreateReadServiceBinaryAction(PacketL7.IOA_EEPROMBinary, null);
        }

        public EvrivikAction CreateReadFileHeaderAction(string RemoteFileName)
        {
            return CreateReadServiceBinaryAction(73, RemoteFileName);
        }

        public EvrivikAction CreateRestartDeviceAction()
        {
            EvrivikAction Action = new EvrivikAction(this){Type = ActionType.Restart};
            Layer7Action LAction;
            PacketL7 Packet;
            PacketL7Data PacketData;

            // Request 
            LAction = new Layer7Action(Action) { Type = Layer7ActionType.ReceiveActivationAck }; 
            Packet = new PacketL7(IOASize);
            Packet.IsService = true;
            Packet.DataPointType = PacketL7DataPointType.Command;
            Packet.TimeStampPresent = false;
            Packet.ValueType = PacketL7ValueType.Digital;
            Packet.COT = PacketL7.COT_Activation;
            Packet.COA = 0;
            PacketData = new PacketL7Data(Packet);
            PacketData.IOA = PacketL7.IOA_Restart;
            PacketData.DigitalValue = 1;
            Packet.Data.Add(PacketData);
            LAction.Packet = Packet;
            
            // Wait for timeout restart
            LAction = new Layer7Action(Action) { Type = Layer7ActionType.Wait };
            LAction.Timeout = 3000;
            LAction = new Layer7Action(Action) { Type = Layer7ActionType.Reinit };

            return Action;
        }

        public EvrivikAction CreateSetDateTimeAction(DateTime datetime)
        {
            EvrivikAction Action = new EvrivikAction(this){Type = ActionType.SetDateTime};
            Layer7Action LAction = new Layer7Action(Action) { Type = Layer7ActionType.ReceiveActivationAck };
            PacketL7 Packet = new PacketL7(IOASize);
            Packet.IsService = true;
            Packet.DataPointType = PacketL7DataPointType.Command;
            Packet.TimeStampPresent = false;
            Packet.ValueType = PacketL7ValueType.Counter;
            Packet.COT = PacketL7.COT_Activation;
            Packet.COA = 0;
            PacketL7Data PacketData = new PacketL7Data(Packet);
            PacketData.IOA = PacketL7.IOA_DateTime;
            PacketData.CounterValue = Utils.DateTimeToEvrivikTime(datetime);
            Packet.Data.Add(PacketData);
            LAction.Packet = Packet;
            return Action;
        }

        public EvrivikAction CreateSetModemStateAction(bool state)
        {
            EvrivikAction Action = new EvrivikAction(this){Type = ActionType.SetModemState};
            Layer7Action LAction = new Layer7Action(Action) { Type = Layer7ActionType.Send };
            PacketL7 Packet = new PacketL7(IOASize);
            Packet.IsService = true;
            Packet.DataPointType = PacketL7DataPointType.Command;
            Packet.TimeStampPresent = false;
            Packet.ValueType = PacketL7ValueType.Counter;
            Packet.COT = PacketL7.COT_Activation;
            Packet.COA = 0;
            PacketL7Data PacketData = new PacketL7Data(Packet);
            PacketData.IOA = PacketL7.IOA_ModemState;
            if (state)
                PacketData.CounterValue = 0xFFFFFFFF;
            else
                PacketData.CounterValue = 0xAA55AA55;
            Packet.Data.Add(PacketData);
            LAction.Packet = Packet;
            return Action;
        }

        public EvrivikAction CreateGetActualDataAction(bool isService)
        {
            EvrivikAction Action = new EvrivikAction(this){Type = ActionType.GetActualData};
            Layer7Action LAction = new Layer7Action(Action) { Type = Layer7ActionType.ReceiveActivationAck };
            PacketL7 Packet = new PacketL7(IOASize);
            Packet.IsService = isService;
            Packet.DataPointType = PacketL7DataPointType.Command;
            Packet.TimeStampPresent = false;
            Packet.ValueType = PacketL7ValueType.GetData;
            Packet.COT = PacketL7.COT_Command_Read_Actual_Data;
            Packet.COA = 0;
            PacketL7Data PacketData = new PacketL7Data(Packet);
            PacketData.IOA = 0;
            PacketData.TimeFrom = 0;
            PacketData.TimeTo = 0;
            Packet.Data.Add(PacketData);
            LAction.Packet = Packet;
            LAction = new Layer7Action(Action) { Type = Layer7ActionType.ReceiveActivationCancelled };
            LAction.Timeout = 10000;
            return Action;
        }

        public EvrivikAction CreateGetDataAction(bool isService, uint IOA)
        {
            EvrivikAction Action = new EvrivikAction(this){Type = ActionType.GetData};
            Layer7Action LAction = new Layer7Action(Action) { Type = Layer7ActionType.ReceiveActivationAck };
            PacketL7 Packet = new PacketL7(IOASize);
            Packet.IsService = isService;
            Packet.DataPointType = PacketL7DataPointType.Command;
            Packet.TimeStampPresent = false;
            Packet.ValueType = PacketL7ValueType.GetData;
            Packet.COT = PacketL7.COT_Command_Read_Actual_Specified_Data;
            Packet.COA = 0;
            PacketL7Data PacketData = new PacketL7Data(Packet);
            PacketData.IOA = IOA;
            PacketData.TimeFrom = 0;
            PacketData.TimeTo = 0;
            Packet.Data.Add(PacketData);
            LAction.Packet = Packet;

            LAction = new Layer7Action(Action) { Type = Layer7ActionType.ReceiveOne };
            return Action;
        }

        private EvrivikAction CreateGetDataAction(bool isService, uint COA, params uint[] IOAList)
        {
            EvrivikAction Action = new EvrivikAction(this){Type = ActionType.GetData};
            Layer7Action LAction = new Layer7Action(Action) { Type = Layer7ActionType.ReceiveActivationAck };
            PacketL7 Packet = new PacketL7(IOASize);
            Packet.IsService = isService;
            Packet.DataPointType = PacketL7DataPointType.Command;
            Packet.TimeStampPresent = false;
            Packet.ValueType = PacketL7ValueType.GetData;
            Packet.COT = PacketL7.COT_Command_Read_Actual_Specified_Data;
            Packet.COA = COA;
            foreach (uint IOA in IOAList)
            {
                PacketL7Data PacketData = new PacketL7Data(Packet);
                PacketData.IOA = IOA;
                PacketData.TimeFrom = 0;
                PacketData.TimeTo = 0;
                Packet.Data.Add(PacketData);
            }
            LAction.Packet = Packet;

            LAction = new Layer7Action(Action) { Type = Layer7ActionType.ReceiveOne };
            return Action;
        }

        public EvrivikAction CreateGetArchiveDataAction(bool isService, uint COA, uint IOA, DateTime datefrom, DateTime dateto)
        {
            EvrivikAction Action = new EvrivikAction(this) {Type = ActionType.GetArchiveData};
            Layer7Action LAction = new Layer7Action(Action) { Type = Layer7ActionType.ReceiveActivationAck };
            PacketL7 Packet = new PacketL7(IOASize);
            Packet.IsService = isService;
            Packet.DataPointType = PacketL7DataPointType.Command;
            Packet.TimeStampPresent = false;
            Packet.ValueType = PacketL7ValueType.GetData;
            Packet.COT = PacketL7.COT_Command_Read_Archive_Specified_Data;
            Packet.COA = COA;
            PacketL7Data PacketData = new PacketL7Data(Packet);
            PacketData.IOA = IOA;
            if (datefrom.CompareTo(Utils.MinEvrivikDateTime) < 0)
                PacketData.TimeFrom = Utils.DateTimeToEvrivikTime(Utils.MinEvrivikDateTime);
            else
                PacketData.TimeFrom = Utils.DateTimeToEvrivikTime(datefrom);
            if (dateto.CompareTo(Utils.MaxEvrivikDateTime) > 0)
                PacketData.TimeTo = Utils.DateTimeToEvrivikTime(Utils.MaxEvrivikDateTime);
            else
                PacketData.TimeTo = Utils.DateTimeToEvrivikTime(dateto);
            Packet.Data.Add(PacketData);
            LAction.Packet = Packet;

            LAction = new Layer7Action(Action) { Type = Layer7ActionType.ReceiveActivationCancelled };
            return Action;
        }

        public EvrivikAction CreateGetDataAction(uint COT, bool isService, DateTime dateFrom, DateTime dateTo)
        {
            EvrivikAction Action = new EvrivikAction(this){Type = ActionType.GetData};
            Layer7Action LAction = new Layer7Action(Action) { Type = Layer7ActionType.ReceiveActivationAck };
            PacketL7 Packet = new PacketL7(IOASize);
            Packet.IsService = isService;
            Packet.DataPointType = PacketL7DataPointType.Command;
            Packet.TimeStampPresent = false;
            Packet.ValueType = PacketL7ValueType.GetData;
            Packet.COT = COT;
            Packet.COA = 0;
            PacketL7Data PacketData = new PacketL7Data(Packet);
            PacketData.IOA = 0;
            PacketData.TimeFrom = Utils.DateTimeToEvrivikTime(dateFrom);
            PacketData.TimeTo = Utils.DateTimeToEvrivikTime(dateTo);
            Packet.Data.Add(PacketData);
            LAction.Packet = Packet;

            LAction = new Layer7Action(Action) { Type = Layer7ActionType.ReceiveActivationCancelled };

            return Action;
        }

        public EvrivikAction CreateSourceDestFileAction(uint IOA, string SourceFileName, string DestFileName)
        {
            EvrivikAction Action = new EvrivikAction(this);

            Layer7Action LAction = new Layer7Action(Action) { Type = Layer7ActionType.ReceiveActivationAck };
            PacketL7 Packet = new PacketL7(IOASize);
            Packet.IsService = true;
            Packet.DataPointType = PacketL7DataPointType.Command;
            Packet.TimeStampPresent = false;
            Packet.ValueType = PacketL7ValueType.ShortBinary;
            Packet.COT = PacketL7.COT_Activation;
            Packet.COA = 0;
            PacketL7Data PacketData = new PacketL7Data(Packet);
            PacketData.IOA = PacketL7.IOA_FileName;
            PacketData.Data = System.Text.Encoding.Default.GetBytes(SourceFileName + '\0');
            Packet.Data.Add(PacketData);
            LAction.Packet = Packet;

            LAction = new Layer7Action(Action) { Type = Layer7ActionType.ReceiveActivationAck };
            Packet = new PacketL7(IOASize);
            Packet.IsService = true;
            Packet.DataPointType = PacketL7DataPointType.Command;
            Packet.TimeStampPresent = false;
            Packet.ValueType = PacketL7ValueType.ShortBinary;
            Packet.COT = PacketL7.COT_Activation;
            Packet.COA = 0;
            PacketData = new PacketL7Data(Packet);
            PacketData.IOA = IOA; 
            PacketData.Data = System.Text.Encoding.Default.GetBytes(DestFileName + '\0');
            Packet.Data.Add(PacketData);
            LAction.Packet = Packet;

            return Action;
        }

        public EvrivikAction SetDigitalData(bool isService, uint IOA, byte value)
        {
            EvrivikAction Action = new EvrivikAction(this) {Type = ActionType.SetData};
            Layer7Action LAction = new Layer7Action(Action) { Type = Layer7ActionType.ReceiveActivationAck };
            PacketL7 Packet = new PacketL7(IOASize);
            Packet.IsService = isService;
            Packet.DataPointType = PacketL7DataPointType.Command;
            Packet.TimeStampPresent = false;
            Packet.ValueType = PacketL7ValueType.Digital;
            Packet.COT = PacketL7.COT_Activation;
            Packet.COA = 0;
            PacketL7Data PacketData = new PacketL7Data(Packet);
            PacketData.IOA = IOA;
            PacketData.DigitalValue = value;
            Packet.Data.Add(PacketData);
            LAction.Packet = Packet;
            return Action;
        }

        public EvrivikAction SetDoubleDigitalData(bool isService, uint IOA, byte value)
        {
            EvrivikAction Action = new EvrivikAction(this) {Type = ActionType.SetData};
            Layer7Action LAction = new Layer7Action(Action) { Type = Layer7ActionType.ReceiveActivationAck };
            PacketL7 Packet = new PacketL7(IOASize);
            Packet.IsService = isService;
            Packet.DataPointType = PacketL7DataPointType.Command;
            Packet.TimeStampPresent = false;
            Packet.ValueType = PacketL7ValueType.DoubleDigital;
            Packet.COT = PacketL7.COT_Activation;
            Packet.COA = 0;
            PacketL7Data PacketData = new PacketL7Data(Packet);
            PacketData.IOA = IOA;
            PacketData.DigitalValue = value;
            Packet.Data.Add(PacketData);
            LAction.Packet = Packet;
            return Action;
        }

        public EvrivikAction SetAnalogData(bool isService, uint IOA, float value)
        {
            EvrivikAction Action = new EvrivikAction(this) {Type = ActionType.SetData};
            Layer7Action LAction = new Layer7Action(Action) { Type = Layer7ActionType.ReceiveActivationAck };
            PacketL7 Packet = new PacketL7(IOASize);
            Packet.IsService = isService;
            Packet.DataPointType = PacketL7DataPointType.Command;
            Packet.TimeStampPresent = false;
            Packet.ValueType = PacketL7ValueType.Analog;
            Packet.COT = PacketL7.COT_Activation;
            Packet.COA = 0;
            PacketL7Data PacketData = new PacketL7Data(Packet);
            PacketData.IOA = IOA;
            PacketData.AnalogValue = value;
            Packet.Data.Add(PacketData);
            LAction.Packet = Packet;
            return Action;
        }

        public EvrivikAction SetCounterData(bool isService, uint IOA, uint value)
        {
            EvrivikAction Action = new EvrivikAction(this) {Type = ActionType.SetData};
            Layer7Action LAction = new Layer7Action(Action) { Type = Layer7ActionType.ReceiveActivationAck };
            PacketL7 Packet = new PacketL7(IOASize);
            Packet.IsService = isService;
            Packet.DataPointType = PacketL7DataPointType.Command;
            Packet.TimeStampPresent = false;
            Packet.ValueType = PacketL7ValueType.Counter;
            Packet.COT = PacketL7.COT_Activation;
            Packet.COA = 0;
            PacketL7Data PacketData = new PacketL7Data(Packet);
            PacketData.IOA = IOA;
            PacketData.CounterValue = value;
            Packet.Data.Add(PacketData);
            LAction.Packet = Packet;
            return Action;
        }

        public EvrivikAction SetLongCounterData(bool isService, uint IOA, ulong value)
        {
            EvrivikAction Action = new EvrivikAction(this) {Type = ActionType.SetData};
            Layer7Action LAction = new Layer7Action(Action) { Type = Layer7ActionType.ReceiveActivationAck };
            PacketL7 Packet = new PacketL7(IOASize);
            Packet.IsService = isService;
            Packet.DataPointType = PacketL7DataPointType.Command;
            Packet.TimeStampPresent = false;
            Packet.ValueType = PacketL7ValueType.LongCounter;
            Packet.COT = PacketL7.COT_Activation;
            Packet.COA = 0;
            PacketL7Data PacketData = new PacketL7Data(Packet);
            PacketData.IOA = IOA;
            PacketData.LongCounterValue = value;
            Packet.Data.Add(PacketData);
            LAction.Packet = Packet;
            return Action;
        }

        public EvrivikAction SetIntegerData(bool isService, uint IOA, int value)
        {
            EvrivikAction Action = new EvrivikAction(this) {Type = ActionType.SetData};
            Layer7Action LAction = new Layer7Action(Action) { Type = Layer7ActionType.ReceiveActivationAck };
            PacketL7 Packet = new PacketL7(IOASize);
            Packet.IsService = isService;
            Packet.DataPointType = PacketL7DataPointType.Command;
            Packet.TimeStampPresent = false;
            Packet.ValueType = PacketL7ValueType.Integer;
            Packet.COT = PacketL7.COT_Activation;
            Packet.COA = 0;
            PacketL7Data PacketData = new PacketL7Data(Packet);
            PacketData.IOA = IOA;
            PacketData.IntegerValue = value;
            Packet.Data.Add(PacketData);
            LAction.Packet = Packet;
            return Action;
        }

        public EvrivikAction SetShortBinaryData(bool isService, uint IOA, byte[] binaryData)
        {
            EvrivikAction Action = new EvrivikAction(this) {Type = ActionType.SetData};
            Layer7Action LAction = new Layer7Action(Action) { Type = Layer7ActionType.ReceiveActivationAck };
            PacketL7 Packet = new PacketL7(IOASize);
            Packet.IsService = isService;
            Packet.DataPointType = PacketL7DataPointType.Command;
            Packet.TimeStampPresent = false;
            Packet.ValueType = PacketL7ValueType.ShortBinary;
            Packet.COT = PacketL7.COT_Activation;
            Packet.COA = 0;
            PacketL7Data PacketData = new PacketL7Data(Packet);
            PacketData.IOA = IOA;
            PacketData.Data = binaryData;
            Packet.Data.Add(PacketData);
            LAction.Packet = Packet;
            return Action;
        }

        public EvrivikAction CreateDeleteFilesAction(string[] filenames)
        {
            if (filenames == null || filenames.Length == 0)  
                return null;

            EvrivikAction Action = new EvrivikAction(this);
            Action.Type = ActionType.None;
            foreach (string n in filenames)
            {
                Layer7Action LAction = new Layer7Action(Action) { Type = Layer7ActionType.ReceiveActivationAck };
                PacketL7 Packet = new PacketL7(IOASize);
                Packet.IsService = true;
                Packet.DataPointType = PacketL7DataPointType.Command;
                Packet.TimeStampPresent = false;
                Packet.ValueType = PacketL7ValueType.ShortBinary;
                Packet.COT = PacketL7.COT_Activation;
                Packet.COA = 0;
                PacketL7Data PacketData = new PacketL7Data(Packet);
                PacketData.IOA = PacketL7.IOA_FileDelete;
                PacketData.Data = System.Text.Encoding.Default.GetBytes(n + '\0');
                Packet.Data.Add(PacketData);
                LAction.Packet = Packet;
            }

            return Action;
        }

        public EvrivikAction CreateGetFreeSpaceAction(string filename)
        {
            EvrivikAction Action = new EvrivikAction(this){RemoteFileName = filename, LocalFileName = filename};
            Layer7Action LAction = new Layer7Action(Action) { Type = Layer7ActionType.ReceiveActivationAck };
            PacketL7 Packet = new PacketL7(IOASize);
            Packet.IsService = true;
            Packet.DataPointType = PacketL7DataPointType.Command;
            Packet.TimeStampPresent = false;
            Packet.ValueType = PacketL7ValueType.ShortBinary;
            Packet.COT = PacketL7.COT_Activation;
            Packet.COA = 0;
            PacketL7Data PacketData = new PacketL7Data(Packet);
            PacketData.IOA = PacketL7.IOA_FileName;
            PacketData.Data = System.Text.Encoding.Default.GetBytes(filename + '\0');
            Packet.Data.Add(PacketData);
            LAction.Packet = Packet;

            LAction = new Layer7Action(Action) { Type = Layer7ActionType.ReceiveActivationAck };
            Packet = new PacketL7(IOASize);
            Packet.IsService = true;
            Packet.DataPointType = PacketL7DataPointType.Command;
            Packet.TimeStampPresent = false;
            Packet.ValueType = PacketL7ValueType.GetData;
            Packet.COT = PacketL7.COT_Command_Read_Actual_Specified_Data;
            Packet.COA = 0;
            PacketData = new PacketL7Data(Packet);
            PacketData.IOA = PacketL7.IOA_FreeSpace;
            PacketData.TimeFrom = 0;
            PacketData.TimeTo = 0;
            Packet.Data.Add(PacketData);
            LAction.Packet = Packet;

            LAction = new Layer7Action(Action) { Type = Layer7ActionType.ReceiveOne };
            return Action;
        }

        public EvrivikAction CreateFormatDriveAction(string filename)
        {
            EvrivikAction Action = new EvrivikAction(this) {Type = ActionType.SetData};

            Layer7Action LAction = new Layer7Action(Action) { Type = Layer7ActionType.ReceiveActivationAck };
            PacketL7 Packet = new PacketL7(IOASize); 
            Packet.IsService = true;
            Packet.DataPointType = PacketL7DataPointType.Command;
            Packet.TimeStampPresent = false;
            Packet.ValueType = PacketL7ValueType.ShortBinary;
            Packet.COT = PacketL7.COT_Activation;
            Packet.COA = 0;
            PacketL7Data PacketData = new PacketL7Data(Packet);
            PacketData.IOA = PacketL7.IOA_FormatDrive;
            PacketData.Data = System.Text.Encoding.Default.GetBytes(filename + '\0');
            Packet.Data.Add(PacketData);
            LAction.Timeout = 30000;
            LAction.Packet = Packet;

            LAction = new Layer7Action(Action) { Type = Layer7ActionType.ReceiveActivationAck };
            Packet = new PacketL7(IOASize);
            Packet.IsService = true;
            Packet.DataPointType = PacketL7DataPointType.Command;
            Packet.TimeStampPresent = false;
            Packet.ValueType = PacketL7ValueType.Digital;
            Packet.COT = PacketL7.COT_Activation;
            Packet.COA = 0;
            PacketData = new PacketL7Data(Packet);
            PacketData.IOA = PacketL7.IOA_Restart;
            PacketData.DigitalValue = 1;
            Packet.Data.Add(PacketData);
            LAction.Packet = Packet;

            LAction = new Layer7Action(Action) { Type = Layer7ActionType.Wait };
            LAction.Timeout = 3000;
            LAction = new Layer7Action(Action) { Type = Layer7ActionType.Reinit };
            return Action;
        }

        public EvrivikAction CreateSetBaudrateAction(int baudrateId)
        {
            EvrivikAction action = this.SetCounterData(true, PacketL7.IOA_PortSpeed, (uint)baudrateId);

            Layer7Action LAction = new Layer7Action(action) { Type = Layer7ActionType.ReceiveActivationAck };
            PacketL7 Packet = new PacketL7(IOASize);
            Packet.IsService = true;
            Packet.DataPointType = PacketL7DataPointType.Command;
            Packet.TimeStampPresent = false;
            Packet.ValueType = PacketL7ValueType.Digital;
            Packet.COT = PacketL7.COT_Activation;
            Packet.COA = 0;
            PacketL7Data PacketData = new PacketL7Data(Packet);
            PacketData.IOA =  PacketL7.IOA_Restart;
            PacketData.DigitalValue = 1;
            Packet.Data.Add(PacketData);
            LAction.Packet = Packet;

            LAction = new Layer7Action(action) { Type = Layer7ActionType.Wait };
            LAction.Timeout = 3000;

            return action;
        }

        public EvrivikAction GetLongBinaryData(bool isService, uint COA, uint IOA)
        {
            EvrivikAction Action = new EvrivikAction(this){Type = ActionType.ReadFile};
            Layer7Action LAction = new Layer7Action(Action) { Type = Layer7ActionType.ReceiveActivationAck };

            PacketL7 Packet = new PacketL7(IOASize); 
            Packet.IsService = isService;
            Packet.DataPointType = PacketL7DataPointType.Command;
            Packet.TimeStampPresent = false;
            Packet.ValueType = PacketL7ValueType.GetData;
            Packet.COT = PacketL7.COT_Command_Read_Actual_Specified_Data;
            Packet.COA = COA;
            PacketL7Data PacketData = new PacketL7Data(Packet);
            PacketData.IOA = IOA;
            PacketData.TimeFrom = 0;
            PacketData.TimeTo = 0;
            Packet.Data.Add(PacketData);
            LAction.Packet = Packet;

            LAction = new Layer7Action(Action) { Type = Layer7ActionType.ReceiveOne };
            LAction.Timeout = 30000;

            return Action;
        }

        public EvrivikAction CreateReadSystemVariablesAction()
        {
            return GetLongBinaryData(true, 0, PacketL7.IOA_SystemVariables);
        }

        public EvrivikAction CreateReadSecurityLogAction()
        {
            return GetLongBinaryData(true, 0, PacketL7.IOA_SecurityLog);
        }

        public EvrivikAction CreateReadSystemLogAction(uint COA, DateTime datefrom, DateTime dateto)
        {
            EvrivikAction Action = new EvrivikAction(this){Type = ActionType.GetArchiveData};
            Layer7Action LAction = new Layer7Action(Action) { Type = Layer7ActionType.ReceiveActivationAck }; 
            PacketL7 Packet = new PacketL7(IOASize);
            Packet.IsService = true;
            Packet.DataPointType = PacketL7DataPointType.Command;
            Packet.TimeStampPresent = false;
            Packet.ValueType = PacketL7ValueType.GetData;
            Packet.COT = PacketL7.COT_Command_Read_Archive_Specified_Data;
            Packet.COA = COA;
            PacketL7Data PacketData = new PacketL7Data(Packet);
            PacketData.IOA = PacketL7.IOA_SystemLog;
            if (datefrom.CompareTo(Utils.MinEvrivikDateTime) < 0)
                PacketData.TimeFrom = Utils.DateTimeToEvrivikTime(Utils.MinEvrivikDateTime);
            else
                PacketData.TimeFrom = Utils.DateTimeToEvrivikTime(datefrom);
            if (dateto.CompareTo(Utils.MaxEvrivikDateTime) > 0)
                PacketData.TimeTo = Utils.DateTimeToEvrivikTime(Utils.MaxEvrivikDateTime);
            else
                PacketData.TimeTo = Utils.DateTimeToEvrivikTime(dateto);
            Packet.Data.Add(PacketData);
            LAction.Packet = Packet;
            LAction = new Layer7Action(Action) { Type = Layer7ActionType.ReceiveLongBinaryOrActivationCancelled };
            return Action;
        }

        public EvrivikAction CreateCloseConnectionAction()
        {
            return new EvrivikAction(this){Type = ActionType.CloseConnection};
        }

        #endregion // Actions
    }
}
