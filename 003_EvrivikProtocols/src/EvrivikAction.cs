/*
 * Tracks one protocol exchange on a single Connection as an ordered list of Layer7Action steps.
 * Incoming packets go to ProcessPacket. It reads each packet according to the current step's type,
 * fills the byte buffer or the received-data list, and advances with MoveToNextSubAction. Outgoing
 * steps are confirmed in list order by AckPacket. currentIndex marks the step in progress and
 * ackIndex the last acknowledged one, and both change only under _syncRoot, which the child steps
 * share. When no step is left, the action's own State changes, which raises StateChanged and then
 * InnerCompleted and Completed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using Evrivik.Protocols;
using Evrivik.Classes;

namespace Evrivik.Protocols
{
    public class EvrivikAction
    {
        /// <summary>
        /// Values stored in ErrorCode. Error_None is the starting value. ProcessPacket sets
        /// Error_Activation for error-bit replies and Error_InvalidFileSize when a received
        /// transfer ends at a size other than the one announced.
        /// </summary>
        public const int Error_None = 0;
        public const int Error_Activation = 1;
        public const int Error_InvalidFileSize = 2;
        public const int Error_Timeout = 3;
        public const int Error_Unknown = 4;
        public const int Error_Internal = 5;
        public const int Error_Missing = 6;

        /// <summary>
        /// Set once by the constructor and never null.
        /// </summary>
        private Connection connection;
        private volatile ActionType type = ActionType.None;
        /// <summary>
        /// Steps in execution order. AddAction appends and skips duplicates, and currentIndex and
        /// ackIndex both point into this list.
        /// </summary>
        private List<Layer7Action> childs = new List<Layer7Action>();
        private volatile ActionState state = ActionState.Waiting;

        /// <summary>
        /// -1 means no step has started. The Current getter moves it to 0 on first read, and it
        /// reaches childs.Count once every step has finished or an error has skipped the rest.
        /// </summary>
        private volatile int currentIndex = -1;
        /// <summary>
        /// Index of the last step confirmed by AckPacket, or -1 before the first acknowledgement.
        /// </summary>
        private volatile int ackIndex = -1;
        private volatile int sentPacketsCount = 0;
        private volatile int receivedAckCount = 0;

        private volatile string remoteFileName = string.Empty;

        /// <summary>
        /// Outbound transfer sizes. totalFileSize comes from the activation-ack step's own packet
        /// header, and currentFileSize sums the fragment lengths that AckPacket confirms.
        /// </summary>
        private long totalFileSize = 0;
        private long currentFileSize = 0;

        /// <summary>
        /// Inbound transfer data. ReceiveOne clears it on each long binary header and appends each
        /// fragment at its current end.
        /// </summary>
        private volatile BinaryBuffer buffer = new BinaryBuffer();

        private volatile string localFileName = string.Empty;

        /// <summary>
        /// Size announced by the last long binary header. It stays -1 until a header is seen, so
        /// fragment packets are not taken as file data before that.
        /// </summary>
        private long expectedBufferLength = -1;
        /// <summary>
        /// The single lock for this action and every Layer7Action child, whose SyncRoot returns
        /// this object.
        /// </summary>
        private object _syncRoot = new object();

        // Data
        private List<PacketL7Data> receivedData = new List<PacketL7Data>();

        // Props
        private string caption = string.Empty;
        private object tag, mark;
        /// <summary>
        /// Environment.TickCount stamp of the latest progress, refreshed by MoveToNextSubAction and
        /// AckPacket.
        /// </summary>
        private long ticks = Environment.TickCount;
        private long timeout = 30000;
        private volatile int errorCode = Error_None;
        private volatile string errorMessage = string.Empty;

        // Event
        public event ActionEventHandler StateChanged;
        public event ActionEventHandler Completed;
        /// <summary>
        /// Raised inside OnCompleted, just before Completed.
        /// </summary>
        protected internal event ActionEventHandler InnerCompleted;
        public event ActionEventHandler CaptionChanged;

        public event ActionFileTransferEventHandler FileTransferStart;
        public event ActionFileTransferEventHandler FileTransferFragment;
        public event ActionFileTransferEventHandler FileTransferEnd;

        public event ActionDataReceivedEventHandler DataReceived;

        public EvrivikAction(Connection connection)
        {
            if (connection == null)
                throw new ArgumentNullException("connection");

            this.connection = connection;
        }

        public Connection Connection
        {
            get { return this.connection; }
        }

        public ActionType Type
        {
            get { return this.type; }
            set { this.type = value; }
        }

        public ActionState State
        {
            get { return this.state; }
            set
            {

                // The comparison and assignment happen under the lock, but the event is raised
                // after the lock block. A caller already holding _syncRoot, as
                // MoveToNextSubAction, AckPacket and Reset do, still holds it while the handlers
                // run.
                bool changed = false;
                lock (_syncRoot)
                {
                    if (this.state != value)
                    {
                        this.state = value;
                        changed = true;
                    }
                }

                if (changed)
                    OnStateChanged();
            }
        }

        public List<PacketL7Data> ReceivedData
        {
            get { return this.receivedData; }
        }

        public string Caption
        {
            get { return this.caption; }
            set
            {
                // CaptionChanged is raised only when the text actually changes, and no lock is
                // taken here.
                if (this.caption != value)
                {
                    this.caption = value;
                    OnCaptionChanged();
                }
            }
        }

        public string RemoteFileName
        {
            get { return this.remoteFileName; }
            set { this.remoteFileName = value; }
        }

        public BinaryBuffer Buffer
        {
            get { return this.buffer; }
        }

        public string LocalFileName
        {
            get { return this.localFileName; }
            set { this.localFileName = value; }
        }

        public object Tag
        {
            get { return tag; }
            set { tag = value; }
        }

        public object Mark
        {
            get { return mark; }
            set { mark = value; }
        }

        public long Ticks
        {
            get { return ticks; }
            set
            {
                lock (_syncRoot)
                {
                    this.ticks = value;
                }
            }
        }

        public long Timeout
        {
            get { return timeout; }
            set { timeout = value; }
        }

        public int SentPacketsCount
        {
            get { return this.sentPacketsCount; }
            set { this.sentPacketsCount = value; }
        }

        public int ReceivedAckCount
        {
            get { return this.receivedAckCount; }
        }

        public object SyncRoot
        {
            get { return this._syncRoot; }
        }

        public int Count { get { return this.childs.Count; } }
        public Layer7Action this[int index] { get { return this.childs[index]; } }
        public byte[] Data
        {
            get { return this.buffer.ToArray(); }
            // Replaces the whole buffer under the lock: it is cleared first and the new bytes are
            // written from offset 0. Null leaves it empty.
            set
            {
                lock (_syncRoot)
                {
                    this.buffer.Clear();

                    if (value != null)
                        this.buffer.SetBlock(0, value);
                }
            }
        }

        public int ErrorCode
        {
            get { return this.errorCode; }
            set { this.errorCode = value; }
        }

        public string ErrorMessage
        {
            get { return this.errorMessage; }
            // Null is stored as an empty string, so readers never see null.
            set { this.errorMessage = value == null ? string.Empty : value; }
        }
        /// <summary>
        /// Narrows the buffer size to int.
        /// </summary>
        public int DataLength { get { return (int)buffer.Size; } }
        /// <summary>
        /// Reading Current can change state. At index -1 with at least one step, it starts the
        /// first step by setting currentIndex to 0 and stamping that step's Ticks. It returns null
        /// for an empty list or once currentIndex is at or past the end.
        /// </summary>
        public Layer7Action Current
        {
            get
            {
                if (this.currentIndex < 0)
                {
                    if (this.childs.Count > 0)
                    {
                        this.currentIndex = 0;

                        this.childs[this.currentIndex].Ticks = Environment.TickCount;
                        return this.childs[this.currentIndex];
                    }
                    else
                        return null;
                }

                if (this.currentIndex >= this.childs.Count)
                    return null;

                return this.childs[this.currentIndex];
            }
        }

        /// <summary>
        /// CompletedAckWait does not count as completed, so an action whose last step is waiting
        /// for an acknowledgement stays open.
        /// </summary>
        public bool IsCompleted
        {
            get { return this.State == ActionState.CompletedOK || this.State == ActionState.CompletedError; }
        }

        /// <summary>
        /// Null and an instance already in the list are ignored, so each step appears once.
        /// </summary>
        public void AddAction(Layer7Action action)
        {
            if (action != null)
            {
                lock (_syncRoot)
                {
                    if (this.childs.IndexOf(action) < 0)
                    {
                        this.childs.Add(action);
                    }
                }
            }
        }

        /// <summary>
        /// Puts the action and every step back to the start so it can run again. State goes to
        /// Waiting, raising StateChanged if it was different, and both indices and both counters
        /// return to their initial values. The buffer, received data, error fields and file sizes
        /// keep their values.
        /// </summary>
        public void Reset()
        {
            lock (_syncRoot)
            {
                this.State = ActionState.Waiting;

                foreach (Layer7Action act in childs)
                    act.Reset();

                this.currentIndex = -1;
                this.ackIndex = -1;

                this.receivedAckCount = 0;
                this.sentPacketsCount = 0;
            }
        }

        /// <summary>
        /// Feeds one incoming packet to the current step. Returns true when the packet was
        /// consumed, and false when there is no current step or the step did not accept it. The do
        /// loop serves only ReceiveLongBinaryOrActivationCancelled, which rewrites the step's type
        /// and runs the same packet through the switch again. Settings is not read here.
        /// </summary>
        public bool ProcessPacket(PacketL7 Packet, PacketSettings Settings)
        {
            lock (_syncRoot)
            {
                // current action

                if (this.Current == null)
                    return false;

                bool processAgain = false;

                do
                {
                    processAgain = false;
                    switch (this.Current.Type)
                    {
                        case Layer7ActionType.ReceiveActivationAck:
                            {
                                // Activation Confirmation
                                if (Packet.COT == PacketL7.COT_Activation_ACK)
                                {
                                    // The total size is taken from this step's own Packet, not the
                                    // incoming one, and only when that packet carries a long
                                    // binary header. It starts the outbound progress that
                                    // AckPacket reports.
                                    if (this.Current.Packet != null && this.Current.Packet.ValueType == PacketL7ValueType.LongBinaryHeader && this.Current.Packet.Data.Count > 0)
                                    {
                                        this.totalFileSize = this.Current.Packet.Data[0].LongBinaryHeaderValue;
                                        this.currentFileSize = 0;
                                        OnFileTransferStart(this.totalFileSize);
                                    }

                                    this.MoveToNextSubAction(ActionState.CompletedOK);
                                    return true;
                                }
                                // Activation Error
                                else if ((Packet.COT & PacketL7.COT_ErrorBit) == PacketL7.COT_ErrorBit)
                                {
                                    // Any COT with the error bit set ends the whole action,
                                    // because CompletedError marks this step and all later ones as
                                    // failed.
                                    this.ErrorCode = Error_Activation;
                                    this.ErrorMessage = string.Format(Strings.ErrorActivation, Packet.COT);
                                    this.MoveToNextSubAction(ActionState.CompletedError);
                                    return true;
                                }
                                // Any other packet leaves this step waiting, and ProcessPacket
                                // returns false.
                                break;
                            }
                        // ReceiveOne accepts either a single data packet or a long binary
                        // transfer: a header, then fragment packets, then a zero-length fragment.
                        // Every branch returns true, so control never falls into the next case.
                        case Layer7ActionType.ReceiveOne:
                            {
                                // Long Binary Header
                                if (Packet.ValueType == PacketL7ValueType.LongBinaryHeader && Packet.Data.Count > 0)
                                {
                                    this.Current.Ticks = Environment.TickCount;

                                    // Get remote file-name
                                    if (Packet.Data[0].LongBinaryHeaderFileName.Length > 0)
                                        this.remoteFileName = Packet.Data[0].LongBinaryHeaderFileName;

                                    // Reset expected length and clear buffer
                                    this.expectedBufferLength = Packet.Data[0].LongBinaryHeaderValue;
                                    // A new header restarts the transfer and discards any bytes
                                    // collected before it.
                                    this.buffer.Clear();

                                    // Event: Start transfer
                                    OnFileTransferStart(this.expectedBufferLength);

                                    return true;
                                }
                                // Long Binary Fragment
                                else if (Packet.ValueType == PacketL7ValueType.LongBinaryFragment && this.expectedBufferLength >= 0)
                                {
                                    // Get fragment(s)
                                    foreach (var itemData in Packet.Data)
                                    {
                                        this.Current.Ticks = Environment.TickCount;

                                        // Fragment of length 0: end block
                                        if (itemData.FragmentLength == 0)
                                        {
                                            // A zero-length fragment ends the transfer, and
                                            // FileTransferEnd is raised whether the sizes match or
                                            // not. For example, a header of 2048 followed by
                                            // fragments of 1024 and 1024 completes OK. A single
                                            // 1024 fragment fails with Error_InvalidFileSize,
                                            // reporting 2048 and 1024. Items after the end marker
                                            // in the same packet are not read.
                                            if (this.expectedBufferLength == this.buffer.Size)
                                            {
                                                OnFileTransferEnd(this.buffer.Size);

                                                // Finalize transfer
                                                this.MoveToNextSubAction(ActionState.CompletedOK);
                                                return true;
                                            }
                                            else
                                            {
                                                OnFileTransferEnd(this.buffer.Size);

                                                // Finalize transfer
                                                this.ErrorCode = Error_InvalidFileSize;
                                                this.ErrorMessage = string.Format(Strings.ErrorInvalidFileSize, this.expectedBufferLength, this.buffer.Size);

                                                this.MoveToNextSubAction(ActionState.CompletedError);
                                                return true;
                                            }
                                        }

                                        // Fragment data
                                        this.buffer.SetBlock(this.buffer.Size, itemData.Data);

                                        // Event: Fragment transfer
                                        OnFileTransferFragment(this.buffer.Size);
                                    }

                                    // Every fragment was appended and no end marker came, so the
                                    // step stays current for the next packet.
                                    return true;
                                }
                                else if ((Packet.COT & PacketL7.COT_ErrorBit) == PacketL7.COT_ErrorBit)
                                {
                                    // Reached for error-bit packets that are neither a header nor
                                    // an accepted fragment, including fragments that arrive before
                                    // any header. It uses the same code as a failed activation.
                                    this.ErrorCode = Error_Activation;
                                    this.ErrorMessage = string.Format(Strings.ErrorActivation, Packet.COT);
                                    this.MoveToNextSubAction(ActionState.CompletedError);
                                    return true;
                                }
                                // Data Packet
                                else
                                {
                                    // Any other packet is taken as the expected single reply: each
                                    // item's Clone(null) result goes into ReceivedData,
                                    // DataReceived is raised, and the step completes.
                                    foreach (PacketL7Data itemData in Packet.Data)
                                        this.receivedData.Add(itemData.Clone(null));

                                    OnDataReceived(Packet);
                                    this.MoveToNextSubAction(ActionState.CompletedOK);

                                    return true;
                                }
                            }

                        // Value replies are collected while waiting for the cancellation, and each
                        // one refreshes the step's Ticks. Only COT_Activation_Cancelled ends the
                        // step, and any other packet makes ProcessPacket return false.
                        case Layer7ActionType.ReceiveActivationCancelled:
                            if (Packet.COT == PacketL7.COT_Activation_Cancelled)
                            {
                                this.MoveToNextSubAction(ActionState.CompletedOK);
                                return true;
                            }
                            else if (Packet.COT == PacketL7.COT_Requested_Value)
                            {
                                this.Current.Ticks = Environment.TickCount;
                                foreach (PacketL7Data itemData in Packet.Data)
                                    this.receivedData.Add(itemData.Clone(null));

                                OnDataReceived(Packet);
                                return true;
                            }
                            // remain in same state
                            break;

                        // Decides once which path the step takes. The type is overwritten on the
                        // step itself, so later packets go straight to ReceiveOne or
                        // ReceiveActivationCancelled, and processAgain runs this same packet under
                        // the new type.
                        case Layer7ActionType.ReceiveLongBinaryOrActivationCancelled:
                            if (Packet.ValueType == PacketL7ValueType.LongBinaryHeader)
                                this.Current.Type = Layer7ActionType.ReceiveOne;
                            else
                                this.Current.Type = Layer7ActionType.ReceiveActivationCancelled;
                            processAgain = true;
                            break;
                    }
                }
                while (processAgain);
            }

            // Reached when a case broke out without consuming the packet, or when the current
            // step's type, such as Send, has no case here.
            return false;
        }

        /// <summary>
        /// Closes the current step with the given state and starts the next one. CompletedOK and
        /// CompletedAckWait advance by one. CompletedError marks the current and every later step
        /// as failed and jumps to the end. Any other state is only stored on the current step. When
        /// no step is left, the action takes the same state, raising its events while _syncRoot is
        /// still held.
        /// </summary>
        public void MoveToNextSubAction(ActionState currentState)
        {
            lock (_syncRoot)
            {
                this.Ticks = Environment.TickCount;

                // This read of Current also starts the first step when none has started yet.
                if (this.Current == null)
                    return;

                this.Current.State = currentState;

                if (currentState == ActionState.CompletedOK || currentState == ActionState.CompletedAckWait)
                {
                    // move to next
                    this.currentIndex++;
                }
                else if (currentState == ActionState.CompletedError)
                {
                    // fast finish others
                    for (int idx = this.currentIndex; idx < this.childs.Count; idx++)
                        this.childs[idx].State = currentState;

                    // Example: with three steps and currentIndex 1, an error marks steps 1 and 2
                    // as failed and sets currentIndex to 3, so Current returns null and the action
                    // becomes CompletedError.
                    this.currentIndex = this.childs.Count;
                }
                else
                    return;

                if (this.Current != null)
                {
                    this.Current.State = ActionState.Processing;
                    this.Current.Ticks = Environment.TickCount;
                }
                else
                {
                    if (this.currentIndex >= this.childs.Count)
                        this.State = currentState;
                }
            }
        }

        /// <summary>
        /// Matches one acknowledgement to the step after ackIndex, in list order. A step waiting in
        /// CompletedAckWait becomes CompletedOK, and its long binary fragments report outbound
        /// progress. A step that is already completed, or has a packet, is passed over without a
        /// state change. receivedAckCount counts every acknowledgement that found a next step, even
        /// when ackIndex did not move.
        /// </summary>
        public void AckPacket()
        {
            lock (_syncRoot)
            {
                this.Ticks = Environment.TickCount;

                if (this.ackIndex + 1 >= 0 && this.ackIndex + 1 < this.childs.Count)
                {
                    Layer7Action act = this.childs[this.ackIndex + 1];

                    if (act.State == ActionState.CompletedAckWait)
                    {
                        this.ackIndex++;
                        act.State = ActionState.CompletedOK;

                        // Example: confirmed fragments of 1000 and 500 bytes report 1000 and then
                        // 1500, and a later zero-length fragment reports the total taken from the
                        // activation ack.
                        if (act.Packet != null && act.Packet.Data.Count > 0 && act.Packet.ValueType == PacketL7ValueType.LongBinaryFragment)
                        {
                            foreach (PacketL7Data itemData in act.Packet.Data)
                            {
                                if (itemData.FragmentLength == 0)
                                {
                                    this.OnFileTransferEnd(this.totalFileSize);
                                }
                                else
                                {
                                    this.currentFileSize += itemData.FragmentLength;
                                    this.OnFileTransferFragment(this.currentFileSize);
                                }
                            }
                        }
                    }
                    else if (act.IsCompleted || act.Packet != null)
                        this.ackIndex++;

                    this.receivedAckCount++;
                }

                // Example: with three steps, the third matching acknowledgement brings ackIndex to
                // 2. The action then completes, but only if that last step is a Send.
                if (this.ackIndex == this.childs.Count - 1 && !this.IsCompleted)
                {
                    if (childs[this.ackIndex].Type == Layer7ActionType.Send)
                        this.State = ActionState.CompletedOK;
                }
            }
        }


        /// <summary>
        /// Completed follows StateChanged only on a change into CompletedOK or CompletedError.
        /// Assigning the same state again raises neither event.
        /// </summary>
        protected virtual void OnStateChanged()
        {
            if (this.StateChanged != null)
                StateChanged(this);

            if (this.IsCompleted)
                OnCompleted();
        }

        protected virtual void OnCaptionChanged()
        {
            if (this.CaptionChanged != null)
                this.CaptionChanged(this);
        }

        /// <summary>
        /// InnerCompleted handlers run before the public Completed handlers.
        /// </summary>
        protected virtual void OnCompleted()
        {
            if (this.InnerCompleted != null)
                this.InnerCompleted(this);

            if (this.Completed != null)
                this.Completed(this);
        }

        /// <summary>
        /// These helpers raise their event only when a handler is attached. size and pos are byte
        /// counts passed in by ProcessPacket and AckPacket.
        /// </summary>
        protected virtual void OnFileTransferStart(long size)
        {
            if (this.FileTransferStart != null)
                this.FileTransferStart(this, size);
        }

        protected virtual void OnFileTransferFragment(long pos)
        {
            if (this.FileTransferFragment != null)
                this.FileTransferFragment(this, pos);
        }

        protected virtual void OnFileTransferEnd(long size)
        {
            if (this.FileTransferEnd != null)
                this.FileTransferEnd(this, size);
        }

        protected virtual void OnDataReceived(PacketL7 Packet)
        {
            if (this.DataReceived != null)
                this.DataReceived(this, Packet);
        }
    }
}
