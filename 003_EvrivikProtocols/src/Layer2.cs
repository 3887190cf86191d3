/*
 * Sits between a byte-level child layer and a parent layer, turning outgoing payloads into
 * PacketL2 frames and incoming bytes back into packets. SendPacket and SendBytes build frames and
 * put them in a synchronized send queue. A background thread started by the constructor takes them
 * off that queue and writes them to the child layer, wrapping them in a TelitPacket for Telit
 * radios; an RFi settings frame is held until an ACK arrives or one retry times out. AppendBytes
 * runs a byte-by-byte state machine (optional Telit address prefix, sync, control byte, length,
 * payload plus CRC, optional RSSI byte), raises events, and queues frames whose CRC checks out.
 * The same thread then routes those frames to the parent layer or handles ACK and search
 * responses. Close stops the thread.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Threading;
using Evrivik.Classes;

namespace Evrivik.Protocols
{
    public class Layer2 : ILayer, IDisposable
    {
        #region Events
        public event TelitPacketEventHandler TelitPacketReceived;
        public event TelitPacketEventHandler TelitPacketSent;
        public event PacketEventHandler PacketReceived;
        public event PacketEventHandler PacketSent;
        public event PacketEventHandler PacketMissingAck;
        public event PacketEventHandler PacketIntercepted;
        public event InvalidByteEventHandler InvalidByte;
        public event Layer2SearchResponseEventHandler SearchResponse;

        public delegate void PacketEventHandler(object sender, PacketL2 packet);
        public delegate void InvalidByteEventHandler(object sender, byte b);
        #endregion

        #region Constants
        /// <summary>
        /// Milliseconds an RFi settings frame waits for an ACK, measured against
        /// Environment.TickCount.
        /// </summary>
        protected const int AckPacketTimeout = 8000;
        /// <summary>
        /// With one retry, a settings frame is sent at most twice before PacketMissingAck is
        /// raised.
        /// </summary>
        protected const int MaxAckPacketRetryCount = 1;
        #endregion

        #region Variables
        /// <summary>
        /// Holds the frame being assembled, from the sync byte through the CRC; it is emptied after
        /// each complete frame, on a timeout reset and by Reinitialize.
        /// </summary>
        private Stream parserStream;
        private BinaryReader parserReader;
        /// <summary>
        /// TickCount of the last sync byte; AppendBytes resets the parser if more than 5000 ms have
        /// passed since then.
        /// </summary>
        private int syncByteTicks;
        private bool parserCTRexpected;
        private byte parserCTR;
        /// <summary>
        /// Number of length bytes still to read; it is set from the control byte and counted down
        /// to zero.
        /// </summary>
        private byte parserLenSize = 1;
        private bool parserLENexpected;
        /// <summary>
        /// -1 until the first length byte arrives; after the length is complete it counts the
        /// payload and CRC bytes still expected.
        /// </summary>
        private int parserExpectedLength = -1;
        /// <summary>
        /// Together with lastTelitPacket, this decides whether the next Telit transmission needs a
        /// long or a short preamble.
        /// </summary>
        private int lastTelitPacketTicks = 0;
        private PacketL2 lastTelitPacket;

        /// <summary>
        /// These four values are copied into every frame that SendBytes builds.
        /// </summary>
        private volatile bool usePreamble;
        private volatile uint preambleLength = 2;
        private volatile byte preambleByte = 0x0F;
        private volatile uint maxLengthSize = 1;
        private bool isTerminal;
        private Layer2RFiType rfiType;
        private uint dstPHY;
        private uint srcPHY;
        private uint dstLA;
        private uint srcLA;
        private int channel;
        private int speed = 4;
        private bool powerAmplifierOn;
        private int powerlevel;
        private bool promiscuousMode;
        /// <summary>
        /// Used only with Monitor.TryEnter, so a Reinitialize call made while another is running
        /// returns at once and does not wait.
        /// </summary>
        private object reinitEvent = new object();
        private int telitLongPreambleTimeout = 2000;

        private Thread thread;
        private ManualResetEvent stopThread;
        private ILayer parentLayer;
        private ILayer childLayer;
        /// <summary>
        /// Filled by AppendBytes and drained one pair per loop by LayerThread.
        /// </summary>
        private Queue ReceivedData = Queue.Synchronized(new Queue());
        /// <summary>
        /// Filled by SendPacket and SendBytes and drained by LayerThread, at most one pair per
        /// loop.
        /// </summary>
        private Queue SendPackets = Queue.Synchronized(new Queue());
        /// <summary>
        /// The RFi settings frame waiting for an ACK. While it is set, LayerThread takes nothing
        /// new from SendPackets. It is cleared by a received ACK or when the retries run out.
        /// </summary>
        private PacketL2Pair PacketNeedAck = null;
        private int ackPacketTicks;
        private int ackPacketRetryCount;

        /// <summary>
        /// Telit wrapper for the frame being received; it is created when the 0x3D byte follows the
        /// two address bytes.
        /// </summary>
        private TelitPacket parserTelitPacket;
        /// <summary>
        /// True at the start of each frame in Telit mode, because two address bytes and a 0x3D byte
        /// come before the sync byte.
        /// </summary>
        private bool parserTelitAddressExpected;
        private int parserTelitAddress;
        private int parserTelitAddressLength;
        /// <summary>
        /// Set once a frame completes in Telit mode with bit 0x80 of TelitFlags on. One more byte
        /// then carries the RSSI, and the receive events wait for it.
        /// </summary>
        private bool parserTelitRSSIExpected;
        /// <summary>
        /// Makes AppendBytes calls run one at a time and guards the parser reset in Reinitialize.
        /// </summary>
        private object _syncAppend = new Object();
        #endregion

        #region Constructor
        public Layer2(ILayer childLayer, ILayer parentLayer)
        {
            this.childLayer = childLayer;
            this.parentLayer = parentLayer;

            // A 32767-byte initial capacity holds a frame with a one-byte length easily; the
            // stream grows for two-byte lengths.
            parserStream = Stream.Synchronized(new MemoryStream(32767));
            // The reader shares parserStream, so the parser rewinds Position to 0 before each
            // PacketL2.Parse call.
            parserReader = new BinaryReader(parserStream);

            stopThread = new ManualResetEvent(false);
            // Background thread, so it does not keep the process alive; Close is what stops it.
            thread = new Thread(new ThreadStart(LayerThread));
            thread.IsBackground = true;
            thread.CurrentCulture = Thread.CurrentThread.CurrentCulture;
            thread.CurrentUICulture = Thread.CurrentThread.CurrentUICulture;
            thread.Start();
        }
        #endregion

        #region Properties
        public bool UsePreamble
        {
            get { return usePreamble; }
            set { usePreamble = value; }
        }
        public uint PreambleLength
        {
            get { return preambleLength; }
            set { preambleLength = value; }
        }
        public byte PreambleByte
        {
            get { return preambleByte; }
            set { preambleByte = value; }
        }
        /// <summary>
        /// MaxDataSegmentLength accepts only 1 or 2 here; the value becomes LengthSize of each
        /// built frame.
        /// </summary>
        public uint MaxLengthSize
        {
            get { return maxLengthSize; }
            set
            {
                maxLengthSize = value;
            }
        }
        public Layer2RFiType RFiType
        {
            get { return rfiType; }
            set { rfiType = value; }
        }
        public bool IsTerminal
        {
            get { return isTerminal; }
            set { isTerminal = value; }
        }
        public uint DestinationPhysicalAddress
        {
            get { return dstPHY; }
            set { dstPHY = value; }
        }
        public uint SourcePhysicalAddress
        {
            get { return srcPHY; }
            set { srcPHY = value; }
        }
        public uint DestinationLogicalAddress
        {
            get { return dstLA; }
            set { dstLA = value; }
        }
        public uint SourceLogicalAddress
        {
            get { return srcLA; }
            set { srcLA = value; }
        }
        public int Channel
        {
            get { return channel; }
            set { channel = value; }
        }
        public bool PowerAmplifierOn
        {
            get { return powerAmplifierOn; }
            set { powerAmplifierOn = value; }
        }
        public int PowerLevel
        {
            get { return powerlevel; }
            set { powerlevel = value; }
        }
        public int Speed
        {
            get { return speed; }
            set { speed = value; }
        }
        public bool PromiscuousMode
        {
            get { return promiscuousMode; }
            set { promiscuousMode = value; }
        }
        public int TelitLongPreambleTimeout
        {
            get { return telitLongPreambleTimeout; }
            set { telitLongPreambleTimeout = value; }
        }
        /// <summary>
        /// Only bit 0x80 is read in this class; it turns on the trailing RSSI byte in Telit receive
        /// parsing.
        /// </summary>
        public int TelitFlags
        { get; set; }
        #endregion

        #region Event methods
        protected virtual void OnPacketReceived(PacketL2 Packet)
        {
            if (PacketReceived != null)
            {
                PacketReceived(this, Packet);
            }
        }
        protected virtual void OnPacketSent(PacketL2 Packet)
        {
            if (PacketSent != null)
            {
                PacketSent(this, Packet);
            }
        }
        protected virtual void OnTelitPacketReceived(TelitPacket Packet)
        {
            if (TelitPacketReceived != null)
            {
                TelitPacketReceived(this, Packet);
            }
        }
        protected virtual void OnTelitPacketSent(TelitPacket Packet)
        {
            if (TelitPacketSent != null)
            {
                TelitPacketSent(this, Packet);
            }
        }
        protected virtual void OnInvalidByte(byte b)
        {
            if (InvalidByte != null)
            {
                InvalidByte(this, b);
            }
        }
        protected virtual void OnPacketIntercepted(PacketL2 Packet)
        {
            if (PacketIntercepted != null)
            {
                PacketIntercepted(this, Packet);
            }
        }
        /// <summary>
        /// Null packets are skipped. The arguments carry the sender's physical address, the data
        /// and the timestamp, with the Telit format flag taken from RFiType.
        /// </summary>
        protected virtual void OnSearchResponse(PacketL2 Packet)
        {
            if (SearchResponse != null && Packet != null)
            {
                Evrivik.Protocols.Layer2SearchResponseEventArgs srea = new Layer2SearchResponseEventArgs(Packet.SourcePhysicalAddress, Packet.Data);
                srea.UseTelitFormat = this.RFiType == Layer2RFiType.Telit;
                srea.TimeStamp = Packet.TimeStamp;
                SearchResponse(this, srea);
            }
        }
        protected virtual void OnMissingAck(PacketL2 Packet)
        {
            if (PacketMissingAck != null)
            {
                PacketMissingAck(this, Packet);
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Each pass does at most one send step (a new frame or an ACK retry) and one receive step,
        /// then sleeps 1 ms, until stopThread is set.
        /// </summary>
        protected void LayerThread()
        {
            // Backdates the last send so that TickCount - 1 is below the current TickCount, which
            // makes the first Telit transmission use a long preamble.
            lastTelitPacketTicks = Environment.TickCount - TelitLongPreambleTimeout - 1;
            while (!stopThread.WaitOne(TimeSpan.Zero))
            {
                PacketL2Pair pair;
                if (PacketNeedAck == null)
                {
                    // Holding SyncRoot makes the Count check and the Dequeue one step, so another
                    // thread cannot empty the queue between them.
                    lock (SendPackets.SyncRoot)
                    {
                        if (SendPackets.Count > 0)
                        {
                            pair = SendPackets.Dequeue() as PacketL2Pair;
                        }
                        else
                        {
                            pair = null;
                        }
                    }
                    // A pair taken off the queue while ChildLayer is null is not sent and is not
                    // requeued.
                    if (pair != null && pair.First != null && ChildLayer != null)
                    {
                        TelitPacket tp = null;
                        // The timestamp records when the frame is actually handed to the child
                        // layer, not when it was queued.
                        pair.First.TimeStamp = DateTime.Now;
                        // Telit mode wraps only frames that have a layer-2 header; every other
                        // frame is written raw.
                        if (RFiType == Layer2RFiType.Telit && pair.First.IsLayer2Header)
                        {
                            tp = CreateTelitPacketForSend(pair.First);
                            ChildLayer.SendBytes(tp.ToBytes(), pair.Second);
                        }
                        else
                        {
                            ChildLayer.SendBytes(pair.First.ToBytes(), pair.Second);
                        }
                        // RFi settings is the only protocol that waits for an acknowledgement
                        // here.
                        if (pair.First.IsLayer2Header && pair.First.Layer2Protocol == PacketL2.Protocol2_RFi_Settings)
                        {
                            PacketNeedAck = pair;
                            ackPacketTicks = Environment.TickCount;
                            ackPacketRetryCount = 0;

                        }

                        OnPacketSent(pair.First);
                        if (tp != null)
                        {
                            OnTelitPacketSent(tp);
                        }
                    }
                }
                else
                {
                    // Example: a frame sent at tick 10000 times out at 18001. The retry count
                    // becomes 1, which is within the limit, so the frame is sent again and the
                    // timer restarts. After another timeout the count is 2, so OnMissingAck fires
                    // and the frame is dropped.
                    if (ackPacketTicks + AckPacketTimeout < Environment.TickCount)
                    {
                        ackPacketRetryCount++;
                        if (ackPacketRetryCount <= MaxAckPacketRetryCount)
                        {

                            TelitPacket tp = null;
                            if (RFiType == Layer2RFiType.Telit && PacketNeedAck.First.IsLayer2Header)
                            {
                                tp = CreateTelitPacketForSend(PacketNeedAck.First);
                                ChildLayer.SendBytes(tp.ToBytes(), PacketNeedAck.Second);
                            }
                            else
                            {
                                ChildLayer.SendBytes(PacketNeedAck.First.ToBytes(), PacketNeedAck.Second);
                            }
                            // Restarts the timer, so the retry gets a full AckPacketTimeout to be
                            // acknowledged.
                            ackPacketTicks = Environment.TickCount;

                            OnPacketSent(PacketNeedAck.First);
                            if (tp != null)
                            {
                                OnTelitPacketSent(tp);
                            }
                        }
                        else
                        {
                            OnMissingAck(PacketNeedAck.First);
                            PacketNeedAck = null;
                        }
                    }
                }


                // Handles one received pair per loop, after the send step.
                if (ReceivedData.Count > 0)
                {
                    pair = ReceivedData.Dequeue() as PacketL2Pair;
                }
                else
                {
                    pair = null;
                }
                if (pair != null && pair.First != null)
                {
                    // Frames without a layer-2 or layer-3 header are raw payload and go straight
                    // to the parent layer.
                    if (!pair.First.IsLayer2Header && !pair.First.IsLayer3Header)
                    {
                        if (ParentLayer != null)
                        {
                            ParentLayer.AppendBytes(pair.First.Data, pair.Second);
                        }
                    }
                    else if (pair.First.IsLayer2Header)
                    {

                        // An ACK frees the pending settings frame, a search response raises
                        // SearchResponse, and SSP payload goes up. Other protocols, and frames
                        // that have only a layer-3 header, get no action here.
                        switch (pair.First.Layer2Protocol)
                        {
                            case PacketL2.Protocol2_ACK:
                                PacketNeedAck = null;
                                break;

                            case PacketL2.Protocol2_SEARCH_Response:
                                OnSearchResponse(pair.First);
                                break;

                            case PacketL2.Protocol2_SSP:
                                if (ParentLayer != null)
                                {
                                    ParentLayer.AppendBytes(pair.First.Data, pair.Second);
                                }
                                break;

                        }

                    }
                }
                Thread.Sleep(1);
            }
        }

        /// <summary>
        /// Builds the Telit wrapper for one transmission. GetTelitPreambleType records this send,
        /// so call it once per frame actually written.
        /// </summary>
        private TelitPacket CreateTelitPacketForSend(PacketL2 packet)
        {
            TelitPacket tp = new TelitPacket();
            // avoid sending the Telit broadcast address
            if (packet.DestinationPhysicalAddress == PacketL2.Address_Broadcast)
            {
                tp.Address = 0;
            }
            else
            {
                tp.Address = packet.DestinationPhysicalAddress;
            }
            tp.Packet = packet;
            tp.PreambleType = GetTelitPreambleType(packet);
            return tp;
        }
        /// <summary>
        /// Returns Long when more than TelitLongPreambleTimeout ms have passed since the last Telit
        /// send, when there was no earlier send, or when the destination changed; otherwise Short.
        /// Both branches record this packet and time. Example with the 2000 ms default: sends to
        /// address 5 at t=0 and t=500 give Long then Short, and a send to address 7 at t=600 gives
        /// Long.
        /// </summary>
        private TelitPacketPreambleType GetTelitPreambleType(PacketL2 packet)
        {
            if (lastTelitPacketTicks + TelitLongPreambleTimeout < Environment.TickCount
                || lastTelitPacket == null
                || lastTelitPacket.DestinationPhysicalAddress != packet.DestinationPhysicalAddress)
            {
                lastTelitPacket = packet;
                lastTelitPacketTicks = Environment.TickCount;
                return TelitPacketPreambleType.Long;
            }
            else
            {
                lastTelitPacket = packet;
                lastTelitPacketTicks = Environment.TickCount;
                return TelitPacketPreambleType.Short;
            }
        }
        /// <summary>
        /// Signals the thread and waits until it leaves its loop before the reader is closed.
        /// Closing the BinaryReader also closes parserStream.
        /// </summary>
        public void Close()
        {
            if (thread != null)
            {
                stopThread.Set();
                thread.Join();
                thread = null;
            }
            if (parserReader != null)
            {
                parserReader.Close();
                parserReader = null;
            }
            // Only these three events are detached; subscribers to the other events stay attached.
            PacketReceived = null;
            PacketSent = null;
            InvalidByte = null;
        }

        /// <summary>
        /// Works only for Evrivik radios. The frame is sent with null data and the RFi settings
        /// protocol, so SendBytes takes its payload from GetRFiSettings, and LayerThread then waits
        /// for its ACK.
        /// </summary>
        protected void DoRFiSettings()
        {
            if (RFiType == Layer2RFiType.Evrivik)
            {
                PacketSettings par = new PacketSettings();
                par.Layer2Protocol = PacketL2.Protocol2_RFi_Settings;
                par.SourcePhysicalAddress = SourcePhysicalAddress;
                par.SourceLogicalAddress = SourceLogicalAddress;

                // Only the low byte is kept, so a Channel of 260 is sent as 4.
                par.RFiSettings.Channel = (byte)(Channel & 0xFF);
                par.RFiSettings.PowerAmplifierOn = PowerAmplifierOn;
                par.RFiSettings.PowerLevel = (byte)(PowerLevel & 0xFF);
                par.RFiSettings.Speed = Speed;
                par.RFiSettings.PromiscuousMode = PromiscuousMode;

                SendBytes(null, par);
            }
        }
        /// <summary>
        /// Copies only Channel and Speed from the argument before sending; for any other radio type
        /// it throws.
        /// </summary>
        public void DoRFiSettings(RFiCommSettings rfiSettings)
        {
            if (RFiType == Layer2RFiType.Evrivik)
            {
                Channel = rfiSettings.Channel;
                Speed = rfiSettings.Speed;
                DoRFiSettings();
            }
            else if (RFiType != Layer2RFiType.Evrivik)
            {
                throw new NotImplementedException("Telit DoRFiSettings not implemented");
            }
        }
        /// <summary>
        /// Broadcasts a search request. Both radio types build the same frame; other RFiType values
        /// send nothing. In Telit mode the broadcast destination becomes Telit address 0 when sent.
        /// </summary>
        public void DoSearchRequest()
        {
            switch (RFiType)
            {
                case Layer2RFiType.Evrivik:
                    {
                        PacketSettings par = new PacketSettings();
                        par.SourcePhysicalAddress = SourcePhysicalAddress;
                        par.DestinationPhysicalAddress = PacketL2.Address_Broadcast;
                        par.Layer2Protocol = PacketL2.Protocol2_SEARCH_Request;
                        SendBytes(null, par);
                    }
                    break;
                case Layer2RFiType.Telit:
                    {
                        PacketSettings par = new PacketSettings();
                        par.SourcePhysicalAddress = SourcePhysicalAddress;
                        par.DestinationPhysicalAddress = PacketL2.Address_Broadcast;
                        par.Layer2Protocol = PacketL2.Protocol2_SEARCH_Request;
                        SendBytes(null, par);
                    }
                    break;
            }
        }
        /// <summary>
        /// Sends the search request protocol to a single physical address instead of broadcasting,
        /// so only that node should answer with a search response.
        /// </summary>
        public void DoPingRequest(uint destinationPhysicalAddress)
        {
            switch (RFiType)
            {
                case Layer2RFiType.Evrivik:
                    {
                        PacketSettings par = new PacketSettings();
                        par.SourcePhysicalAddress = SourcePhysicalAddress;
                        par.DestinationPhysicalAddress = destinationPhysicalAddress;
                        par.Layer2Protocol = PacketL2.Protocol2_SEARCH_Request;
                        SendBytes(null, par);
                    }
                    break;
                case Layer2RFiType.Telit:
                    {
                        PacketSettings par = new PacketSettings();
                        par.SourcePhysicalAddress = SourcePhysicalAddress;
                        par.DestinationPhysicalAddress = destinationPhysicalAddress;
                        par.Layer2Protocol = PacketL2.Protocol2_SEARCH_Request;
                        SendBytes(null, par);
                    }
                    break;
            }
        }
        #endregion

        #region ILayer
        public ILayer ParentLayer
        {
            get
            {
                return parentLayer;
            }
            set
            {
                parentLayer = value;
            }
        }
        public ILayer ChildLayer
        {
            get
            {
                return childLayer;
            }
            set
            {
                childLayer = value;
            }
        }
        public int MaxDataSegmentLength
        {
            get
            {
                // Values other than 1 or 2 throw ConnectionException. With two length bytes the
                // limit is 65529 for Evrivik and 65520 for other radios.
                switch (MaxLengthSize)
                {
                    case 1:
                        // Frame limit minus 2 CRC bytes, and for non-Evrivik radios 5 and 4 more
                        // bytes; with a one-byte length a Evrivik link allows 250 and others 241.
                        return 252 - (RFiType != Layer2RFiType.Evrivik ? 5 : 0) - (RFiType != Layer2RFiType.Evrivik ? 4 : 0) - 2;
                    case 2:
                        return 65531 - (RFiType != Layer2RFiType.Evrivik ? 5 : 0) - (RFiType != Layer2RFiType.Evrivik ? 4 : 0) - 2;
                    default:
                        throw new ConnectionException("Invalid Layer2.MaxLengthSize");
                }
            }
        }
        /// <summary>
        /// The serialized packet goes through the same parser as bytes from the child layer.
        /// </summary>
        public void AppendPacket(IPacket packet, PacketSettings settings)
        {
            if (packet == null)
            {
                return;
            }
            AppendBytes(packet.ToBytes(), settings);
        }
        public void AppendBytes(byte[] data, PacketSettings settings)
        {
            if (data == null)
            {
                return;
            }

            AppendBytes(data, 0, data.Length, settings);
        }
        /// <summary>
        /// Each byte is handled by the first branch that matches, checked in this order: Telit
        /// address, sync, control byte, length, payload, RSSI, and otherwise an invalid byte. For
        /// example, with data of length 10, offset 4 and count 100, count is clamped to 6.
        /// </summary>
        public void AppendBytes(byte[] data, int offset, int count, PacketSettings settings)
        {
            if (data == null)
            {
                return;
            }
            count = Math.Min(data.Length - offset, count);
            lock (_syncAppend)
            {
                unchecked
                {
                    // More than 5000 ms since the last sync byte drops any partial frame and
                    // returns the parser to its start state, which in Telit mode is waiting for an
                    // address.
                    if (syncByteTicks + 5000 < Environment.TickCount)
                    {
                        parserStream.SetLength(0);
                        parserStream.Position = 0;

                        parserCTRexpected = false;
                        parserLENexpected = false;
                        parserExpectedLength = -1;

                        parserTelitPacket = null;
                        parserTelitAddressExpected = RFiType == Layer2RFiType.Telit;
                        parserTelitRSSIExpected = false;
                        parserTelitAddress = 0;
                        parserTelitAddressLength = 0;
                    }

                    for (int i = offset; i < offset + count; i++)
                    {

                        byte b = data[i];
                        // The two address bytes are taken high byte first: 0x12 then 0x34 gives
                        // 0x1234. The third byte must be 0x3D.
                        if (parserTelitAddressExpected)
                        {
                            // Parse Telit address (2 bytes)
                            if (parserTelitAddressLength < 2)
                            {
                                parserTelitAddress = (parserTelitAddress << 8) | b;
                                parserTelitAddressLength++;
                            }
                            else
                            {
                                if (b == 0x3D)    // Telit Escape Data (Standard)
                                {
                                    parserTelitPacket = new TelitPacket();
                                    parserTelitPacket.Address = (uint)(parserTelitAddress & 0xFFFF);   // Telit Address
                                    parserTelitAddressExpected = false;
                                    parserTelitAddressLength = 0;
                                    parserTelitAddress = 0;
                                    parserTelitRSSIExpected = false;
                                }
                                else
                                {
                                    // On a mismatch the three bytes are reported as invalid, and
                                    // address collection starts over because
                                    // parserTelitAddressExpected stays true.
                                    OnInvalidByte((byte)((parserTelitAddress & 0xFF00) >> 8));  // High bits
                                    OnInvalidByte((byte)(parserTelitAddress & 0xFF));   // Low bits
                                    OnInvalidByte(b);   // this byte
                                    parserTelitAddressLength = 0;
                                    parserTelitAddress = 0;
                                    parserTelitRSSIExpected = false;
                                }
                            }
                        }
                        else if (b == PacketL2.Sync && parserStream.Length == 0)
                        {
                            parserStream.Position = 0;
                            parserStream.WriteByte(b);
                            parserCTRexpected = true;
                            syncByteTicks = Environment.TickCount;
                        }
                        else if (parserCTRexpected)
                        {
                            parserStream.WriteByte(b);
                            parserCTR = b;
                            // A control byte without the length-present flag cannot be sized, so
                            // the partial frame is thrown away.
                            if ((parserCTR & PacketL2.CTR_LenPresent) != PacketL2.CTR_LenPresent)
                            {
                                parserStream.SetLength(0);
                                parserStream.Position = 0;
                            }
                            else
                            {
                                if ((parserCTR & PacketL2.CTR_Len2B) == PacketL2.CTR_Len2B)
                                {
                                    parserLenSize = 2;
                                }
                                else
                                {
                                    parserLenSize = 1;
                                }
                                parserCTRexpected = false;
                                parserLENexpected = true;
                                parserExpectedLength = -1;
                            }
                        }
                        else if (parserLENexpected)
                        {
                            parserStream.WriteByte(b);

                            // The length is little-endian: bytes 0x2C then 0x01 give 44 + 256 =
                            // 300, and adding CRCSize gives the count of bytes still to read.
                            if (parserExpectedLength < 0)
                            {
                                parserExpectedLength = (int)b;
                            }
                            else
                            {
                                parserExpectedLength = b * 256 + parserExpectedLength;
                            }

                            parserLenSize--;
                            if (parserLenSize == 0)
                            {
                                parserLENexpected = false;
                                parserExpectedLength += PacketL2.CRCSize;  // add CRC16 bytes
                            }
                        }
                        else if (parserExpectedLength > 0)
                        {
                            parserStream.WriteByte(b);

                            parserExpectedLength--;
                            // At zero the buffer holds the whole frame.
                            if (parserExpectedLength == 0)
                            {
                                // Packet received
                                parserTelitRSSIExpected = (RFiType == Layer2RFiType.Telit && (TelitFlags & 0x80) == 0x80);
                                // Rewinds so that Parse reads from the sync byte.
                                parserStream.Position = 0;
                                PacketL2 packet = PacketL2.Parse(parserReader);

                                if (packet != null)
                                {
                                    if (parserTelitPacket != null)
                                    {
                                        parserTelitPacket.Packet = packet;
                                    }
                                    // Only frames with a matching CRC go through the address
                                    // filter and into ReceivedData; frames with a bad CRC are
                                    // reported through events only.
                                    if (packet.ComputedCRC16 == packet.ReceivedCRC16)
                                    {
                                        // check if this packet belongs to my node
                                        bool ignore = false;
                                        PacketSettings receivedSettings;
                                        // Frames without a header get null settings and are never
                                        // filtered out.
                                        if (packet.IsLayer2Header || packet.IsLayer3Header)
                                        {
                                            receivedSettings = new PacketSettings();
                                            receivedSettings.Received = true;
                                            {
                                                if (packet.IsLayer2Header)
                                                {
                                                    receivedSettings.DestinationPhysicalAddress = packet.DestinationPhysicalAddress;
                                                    receivedSettings.SourcePhysicalAddress = packet.SourcePhysicalAddress;
                                                    receivedSettings.Layer2Protocol = packet.Layer2Protocol;
                                                    // In Evrivik mode packets with a layer 2 or
                                                    // layer 3 header are accepted without an address
                                                    // check; otherwise the destination
                                                    // must equal this node's own source address.
                                                    ignore |= (RFiType != Layer2RFiType.Evrivik) && (receivedSettings.DestinationPhysicalAddress != SourcePhysicalAddress);
                                                }
                                                if (packet.IsLayer3Header)
                                                {
                                                    receivedSettings.DestinationLogicalAddress = packet.DestinationLogicalAddress;
                                                    receivedSettings.SourceLogicalAddress = packet.SourceLogicalAddress;
                                                    receivedSettings.Layer3Protocol = packet.Layer3Protocol;
                                                    ignore |= (RFiType != Layer2RFiType.Evrivik) && (receivedSettings.DestinationLogicalAddress != SourceLogicalAddress);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            receivedSettings = null;
                                        }
                                        if (!ignore)
                                        {
                                            // When an RSSI byte is expected, the events and
                                            // queueing happen in the RSSI branch instead.
                                            if (!parserTelitRSSIExpected)
                                            {
                                                if (parserTelitPacket != null)
                                                {
                                                    OnTelitPacketReceived(parserTelitPacket);
                                                }
                                                OnPacketReceived(packet);
                                                ReceivedData.Enqueue(new PacketL2Pair(packet, receivedSettings));
                                            }
                                        }
                                        else
                                        {
                                            OnPacketIntercepted(packet);
                                        }
                                    }
                                    else
                                    {
                                        // Frames with a bad CRC still reach TelitPacketReceived
                                        // and PacketReceived listeners, but never the parent
                                        // layer.
                                        if (!parserTelitRSSIExpected)
                                        {
                                            if (parserTelitPacket != null)
                                            {
                                                OnTelitPacketReceived(parserTelitPacket);
                                            }
                                            OnPacketReceived(packet);
                                        }
                                    }
                                }
                                // Clears the buffer for the next frame. When an RSSI byte is still
                                // pending, the Telit wrapper is kept and the address prefix is not
                                // expected yet.
                                parserStream.SetLength(0);
                                parserStream.Position = 0;
                                parserTelitAddress = 0;
                                parserTelitAddressLength = 0;

                                if (!parserTelitRSSIExpected)
                                {
                                    parserTelitPacket = null;
                                    parserTelitAddressExpected = RFiType == Layer2RFiType.Telit;
                                }
                            }
                        }
                        else if (parserTelitRSSIExpected)
                        {
                            // The RSSI byte is signed, so 0xB5 reads as -75. For a search response
                            // with at least 5 data bytes, data byte 4 is overwritten with the raw
                            // RSSI byte.
                            parserTelitPacket.RSSI = ((sbyte)b);
                            if (parserTelitPacket.Packet.IsLayer2Header && parserTelitPacket.Packet.Layer2Protocol == PacketL2.Protocol2_SEARCH_Response
                                && parserTelitPacket.Packet.DataLength >= 5)
                            {
                                parserTelitPacket.Packet.Data[4] = b;
                            }
                            OnTelitPacketReceived(parserTelitPacket);
                            OnPacketReceived(parserTelitPacket.Packet);
                            // Here the queued pair carries the settings passed to this call, and
                            // no address filter is applied.
                            if (parserTelitPacket.Packet.ComputedCRC16 == parserTelitPacket.Packet.ReceivedCRC16)
                            {
                                ReceivedData.Enqueue(new PacketL2Pair(parserTelitPacket.Packet, settings));
                            }
                            parserTelitPacket = null;
                            parserTelitAddressExpected = RFiType == Layer2RFiType.Telit;
                        }
                        else
                        {
                            // Bytes that fit no frame state are reported one by one.
                            OnInvalidByte(b);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A terminal node sends nothing. PacketL2 instances are queued as given; any other
        /// non-null packet is serialized and framed by SendBytes. A null packet reaches the else
        /// branch and returns.
        /// </summary>
        public void SendPacket(IPacket packet, PacketSettings settings)
        {
            if (IsTerminal)
            {
                return;
            }
            if (packet is PacketL2)
            {
                SendPackets.Enqueue(new PacketL2Pair(packet as PacketL2, settings));
            }
            else
            {
                if (packet == null)
                {
                    return;
                }
                SendBytes(packet.ToBytes(), settings);
            }
        }
        /// <summary>
        /// With null data but non-null settings, a header-only frame is built, as search requests
        /// are.
        /// </summary>
        public void SendBytes(byte[] data, PacketSettings settings)
        {
            if (IsTerminal)
            {
                return;
            }
            if (data == null && settings == null)
            {
                return;
            }
            SendBytes(data, 0, data != null ? data.Length : 0, settings);
        }
        /// <summary>
        /// Builds the header from settings.Layer2Protocol and accepts search request, RFi settings
        /// and SSP; any other protocol throws ArgumentException. With null settings, non-Evrivik
        /// radios use this layer's configured addresses and SSP, while Evrivik leaves the header
        /// unset here.
        /// </summary>
        public void SendBytes(byte[] data, int offset, int count, PacketSettings settings)
        {
            if (IsTerminal)
            {
                return;
            }
            PacketL2 packet = new PacketL2();
            packet.UsePreamble = UsePreamble;
            packet.PreambleLength = PreambleLength;
            packet.PreambleByte = PreambleByte;
            packet.LengthSize = MaxLengthSize;
            if (settings != null)
            {
                switch (settings.Layer2Protocol)
                {
                    case PacketL2.Protocol2_SEARCH_Request:
                        packet.Layer2HeaderType = PacketL2.CTR_L2_LongUNI;
                        packet.DestinationPhysicalAddress = settings.DestinationPhysicalAddress;
                        packet.SourcePhysicalAddress = settings.SourcePhysicalAddress;
                        packet.Layer2Protocol = settings.Layer2Protocol;
                        packet.Layer3HeaderType = PacketL2.CTR_L3_None;
                        break;
                    // The caller's data is replaced by the encoded radio settings, and both
                    // physical addresses are 0.
                    case PacketL2.Protocol2_RFi_Settings:
                        packet.Layer2HeaderType = PacketL2.CTR_L2_LongUNI;
                        packet.DestinationPhysicalAddress = 0;  // No PHY
                        packet.SourcePhysicalAddress = 0;
                        packet.Layer2Protocol = settings.Layer2Protocol;
                        packet.Layer3HeaderType = PacketL2.CTR_L3_None;
                        data = settings.GetRFiSettings();
                        offset = 0;
                        count = data.Length;
                        break;
                    case PacketL2.Protocol2_SSP:
                        packet.Layer2HeaderType = PacketL2.CTR_L2_LongUNI;
                        packet.DestinationPhysicalAddress = settings.DestinationPhysicalAddress;
                        packet.SourcePhysicalAddress = settings.SourcePhysicalAddress;
                        packet.Layer2Protocol = settings.Layer2Protocol;
                        packet.Layer3HeaderType = PacketL2.CTR_L3_LongSSP;
                        packet.DestinationLogicalAddress = settings.DestinationLogicalAddress;
                        packet.SourceLogicalAddress = settings.SourceLogicalAddress;
                        break;
                    default:
                        throw new ArgumentException("settings in Layer2.SendBytes");
                }
                // Received is set on settings built by AppendBytes, so swapping the addresses
                // sends a reply back to the frame's sender.
                if (settings.Received)
                {
                    packet.SwapAddresses();
                }
            }
            else if (RFiType != Layer2RFiType.Evrivik)
            {
                packet.Layer2HeaderType = PacketL2.CTR_L2_LongUNI;
                packet.DestinationPhysicalAddress = DestinationPhysicalAddress;
                packet.SourcePhysicalAddress = SourcePhysicalAddress;
                packet.Layer2Protocol = PacketL2.Protocol2_SSP;
                packet.Layer3HeaderType = PacketL2.CTR_L3_LongSSP;
                packet.DestinationLogicalAddress = DestinationLogicalAddress;
                packet.SourceLogicalAddress = SourceLogicalAddress;
            }
            if (data != null)
            {
                // A count of zero or less leaves the frame without data.
                count = Math.Min(data.Length - offset, count);
                if (count > 0)
                {
                    byte[] packetData = new byte[count];
                    Array.Copy(data, offset, packetData, 0, count);
                    packet.Data = packetData;
                }
                else
                {
                    packet.Data = null;
                }
            }
            else
            {
                packet.Data = null;
            }
            // Only queued here. LayerThread later sets the timestamp, applies Telit wrapping and
            // handles the ACK wait.
            SendPackets.Enqueue(new PacketL2Pair(packet, settings));
        }

        /// <summary>
        /// Skipped entirely if another call already holds reinitEvent. It discards the partial
        /// receive buffer and every queued received and outgoing pair, then resends the radio
        /// settings and passes the call down to the child layer.
        /// </summary>
        public void Reinitialize(bool value, PacketSettings settings)
        {
            if (Monitor.TryEnter(reinitEvent))
            {
                try
                {
                    lock (_syncAppend)
                    {
                        parserStream.SetLength(0);
                        parserStream.Position = 0;
                    }
                    ReceivedData.Clear();
                    SendPackets.Clear();

                    // Runs after the queues are cleared, so the settings frame it queues is not
                    // thrown away.
                    DoRFiSettings();

                    if (ChildLayer != null)
                    {
                        ChildLayer.Reinitialize(value, settings);
                    }
                }
                finally
                {
                    Monitor.Exit(reinitEvent);
                }
            }
        }
        #endregion

        #region IDisposable
        /// <summary>
        /// Same as Close.
        /// </summary>
        public void Dispose()
        {
            Close();
        }
        #endregion

        /// <summary>
        /// Holder for ReceivedData/SendPackets queues.
        /// </summary>
        protected class PacketL2Pair : Evrivik.Classes.Pair<PacketL2, PacketSettings>
        {
            /// <summary>
            /// First is the frame and Second the settings it was sent or received with.
            /// </summary>
            public PacketL2Pair(PacketL2 packet, PacketSettings settings)
                : base(packet, settings)
            {

            }
        }
    }
}
