/*
 * Tracks one multi-step exchange on a Connection as an ordered list of Layer7Action children,
 * walked by a current index. ProcessPacket matches each incoming packet against the current
 * child's type. It fills a receive buffer or a data list, then advances through
 * MoveToNextSubAction. AckPacket separately walks an acknowledgment index over children that were
 * sent and are waiting for acknowledgment. When the last child finishes, the Action's own State
 * becomes completed, which raises StateChanged, then InnerCompleted and Completed. Most changes
 * hold the lock behind SyncRoot, while subscribers are added and removed with lock-free
 * compare-exchange loops.
 */
using System;
using System.Collections.Generic;
using Evrivik.Classes;
using System.Threading;

namespace Evrivik.Protocols
{
	public class Action
	{
        /// <summary>
        /// Values stored in ErrorCode; ProcessPacket sets Error_Activation when a packet's COT has
        /// the error bit and Error_InvalidFileSize when a received transfer ends at the wrong
        /// length.
        /// </summary>
        public const int Error_None = 0;
        public const int Error_Activation = 1;
        public const int Error_InvalidFileSize = 2;
        public const int Error_Timeout = 3;
        public const int Error_Unknown = 4;
        public const int Error_Internal = 5;

		/// <summary>
		/// Never null: the constructor rejects null, and nothing else assigns it.
		/// </summary>
		private Connection connection;
        /// <summary>
        /// Ordered sub-steps; AddAction keeps out null and duplicate entries.
        /// </summary>
        private List<Layer7Action> childs = new List<Layer7Action>();
        private volatile ActionType type;
        /// <summary>
        /// -1 means not started yet; a value equal to childs.Count means every child has been
        /// passed.
        /// </summary>
        private volatile int currentIndex = -1;
        /// <summary>
        /// Index of the last child confirmed by AckPacket, -1 before the first acknowledgment.
        /// </summary>
        private volatile int ackIndex = -1;
        private volatile ActionState state = ActionState.Waiting;
        private volatile int sentPacketsCount = 0;
        private volatile int receivedAckCount = 0;
        private volatile string remoteFileName = string.Empty;
        /// <summary>
        /// Receive buffer for ReceiveOne transfers; fragments are appended at its current size.
        /// </summary>
        private volatile BinaryBuffer buffer = new BinaryBuffer();
        private volatile string localFileName = string.Empty;
        /// <summary>
        /// Stays -1 until a LongBinaryHeader arrives, so fragments are only treated as file data
        /// after a header.
        /// </summary>
        private long expectedBufferLength = -1;
        /// <summary>
        /// Outgoing transfer progress: the total comes from the header on an acknowledged
        /// activation, and currentFileSize is summed by AckPacket.
        /// </summary>
        private long totalFileSize, currentFileSize;
        private object tag, mark;
        private object _syncRoot = new object();
        private List<PacketL7Data> receivedData = new List<PacketL7Data>();
        private string caption = string.Empty;
        /// <summary>
        /// Last activity time in Environment.TickCount milliseconds, refreshed by ProcessPacket,
        /// MoveToNextSubAction and AckPacket.
        /// </summary>
        private long ticks = Environment.TickCount;
        /// <summary>
        /// Default of 30000; this class only stores and exposes it.
        /// </summary>
        private long timeout = 30000;
        private volatile int errorCode = Error_None;
        private volatile string errorMessage = string.Empty;

        /// <summary>
        /// Backing delegates for the events below; the On* methods invoke them, and each is null
        /// while it has no subscribers.
        /// </summary>
        private ActionEventHandler StateChangedEvent;
        private ActionEventHandler CompletedEvent;
        private ActionEventHandler InnerCompletedEvent;
        private ActionEventHandler CaptionChangedEvent;
        private ActionFileTransferEventHandler FileTransferStartEvent;
        private ActionFileTransferEventHandler FileTransferFragmentEvent;
        private ActionFileTransferEventHandler FileTransferEndEvent;
        private ActionDataReceivedEventHandler DataReceivedEvent;
        public event ActionEventHandler StateChanged
        {
            add
            {
                // Compare-exchange loop: combine onto the value read, then store only if the field
                // still holds that value; otherwise retry with the newer value returned, so
                // concurrent subscriptions are not lost.
                ActionEventHandler handler = StateChangedEvent;
                ActionEventHandler assumed;
                do
                {
                    assumed = handler;
                    ActionEventHandler combined = (ActionEventHandler)Delegate.Combine(assumed, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref StateChangedEvent, combined, assumed);
                } while (!(System.Object.ReferenceEquals(handler, assumed)));
            }
            remove
            {
                // Same loop for removal; removing a handler that was never added leaves the list
                // unchanged.
                ActionEventHandler handler = StateChangedEvent;
                ActionEventHandler assumed;
                do
                {
                    assumed = handler;
                    ActionEventHandler removed = (ActionEventHandler)Delegate.Remove(assumed, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref StateChangedEvent, removed, assumed);
                } while (!(System.Object.ReferenceEquals(handler, assumed)));
            }
        }
        public event ActionEventHandler Completed
        {
            add
            {
                ActionEventHandler handler = CompletedEvent;
                ActionEventHandler assumed;
                do
                {
                    assumed = handler;
                    ActionEventHandler combined = (ActionEventHandler)Delegate.Combine(assumed, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref CompletedEvent, combined, assumed);
                } while (!(System.Object.ReferenceEquals(handler, assumed)));
            }
            remove
            {
                ActionEventHandler handler = CompletedEvent;
                ActionEventHandler assumed;
                do
                {
                    assumed = handler;
                    ActionEventHandler removed = (ActionEventHandler)Delegate.Remove(assumed, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref CompletedEvent, removed, assumed);
                } while (!(System.Object.ReferenceEquals(handler, assumed)));
            }
        }
        /// <summary>
        /// Visible only to derived types and the same assembly; OnCompleted raises it before the
        /// public Completed event.
        /// </summary>
        protected internal event ActionEventHandler InnerCompleted
        {
            add
            {
                ActionEventHandler handler = InnerCompletedEvent;
                ActionEventHandler assumed;
                do
                {
                    assumed = handler;
                    ActionEventHandler combined = (ActionEventHandler)Delegate.Combine(assumed, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref InnerCompletedEvent, combined, assumed);
                } while (!(System.Object.ReferenceEquals(handler, assumed)));
            }
            remove
            {
                ActionEventHandler handler = InnerCompletedEvent;
                ActionEventHandler assumed;
                do
                {
                    assumed = handler;
                    ActionEventHandler removed = (ActionEventHandler)Delegate.Remove(assumed, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref InnerCompletedEvent, removed, assumed);
                } while (!(System.Object.ReferenceEquals(handler, assumed)));
            }
        }
        public event ActionEventHandler CaptionChanged
        {
            add
            {
                ActionEventHandler handler = CaptionChangedEvent;
                ActionEventHandler assumed;
                do
                {
                    assumed = handler;
                    ActionEventHandler combined = (ActionEventHandler)Delegate.Combine(assumed, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref CaptionChangedEvent, combined, assumed);
                } while (!(System.Object.ReferenceEquals(handler, assumed)));
            }
            remove
            {
                ActionEventHandler handler = CaptionChangedEvent;
                ActionEventHandler assumed;
                do
                {
                    assumed = handler;
                    ActionEventHandler removed = (ActionEventHandler)Delegate.Remove(assumed, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref CaptionChangedEvent, removed, assumed);
                } while (!(System.Object.ReferenceEquals(handler, assumed)));
            }
        }
        public event ActionFileTransferEventHandler FileTransferStart
        {
            add
            {
                ActionFileTransferEventHandler handler = FileTransferStartEvent;
                ActionFileTransferEventHandler assumed;
                do
                {
                    assumed = handler;
                    ActionFileTransferEventHandler combined = (ActionFileTransferEventHandler)Delegate.Combine(assumed, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref FileTransferStartEvent, combined, assumed);
                } while (!(System.Object.ReferenceEquals(handler, assumed)));
            }
            remove
            {
                ActionFileTransferEventHandler handler = FileTransferStartEvent;
                ActionFileTransferEventHandler assumed;
                do
                {
                    assumed = handler;
                    ActionFileTransferEventHandler removed = (ActionFileTransferEventHandler)Delegate.Remove(assumed, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref FileTransferStartEvent, removed, assumed);
                } while (!(System.Object.ReferenceEquals(handler, assumed)));
            }
        }
        public event ActionFileTransferEventHandler FileTransferFragment
        {
            add
            {
                ActionFileTransferEventHandler handler = FileTransferFragmentEvent;
                ActionFileTransferEventHandler assumed;
                do
                {
                    assumed = handler;
                    ActionFileTransferEventHandler combined = (ActionFileTransferEventHandler)Delegate.Combine(assumed, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref FileTransferFragmentEvent, combined, assumed);
                } while (!(System.Object.ReferenceEquals(handler, assumed)));
            }
            remove
            {
                ActionFileTransferEventHandler handler = FileTransferFragmentEvent;
                ActionFileTransferEventHandler assumed;
                do
                {
                    assumed = handler;
                    ActionFileTransferEventHandler removed = (ActionFileTransferEventHandler)Delegate.Remove(assumed, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref FileTransferFragmentEvent, removed, assumed);
                } while (!(System.Object.ReferenceEquals(handler, assumed)));
            }
        }
        public event ActionFileTransferEventHandler FileTransferEnd
        {
            add
            {
                ActionFileTransferEventHandler handler = FileTransferEndEvent;
                ActionFileTransferEventHandler assumed;
                do
                {
                    assumed = handler;
                    ActionFileTransferEventHandler combined = (ActionFileTransferEventHandler)Delegate.Combine(assumed, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref FileTransferEndEvent, combined, assumed);
                } while (!(System.Object.ReferenceEquals(handler, assumed)));
            }
            remove
            {
                ActionFileTransferEventHandler handler = FileTransferEndEvent;
                ActionFileTransferEventHandler assumed;
                do
                {
                    assumed = handler;
                    ActionFileTransferEventHandler removed = (ActionFileTransferEventHandler)Delegate.Remove(assumed, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref FileTransferEndEvent, removed, assumed);
                } while (!(System.Object.ReferenceEquals(handler, assumed)));
            }
        }
        public event ActionDataReceivedEventHandler DataReceived
        {
            add
            {
                ActionDataReceivedEventHandler handler = DataReceivedEvent;
                ActionDataReceivedEventHandler assumed;
                do
                {
                    assumed = handler;
                    ActionDataReceivedEventHandler combined = (ActionDataReceivedEventHandler)Delegate.Combine(assumed, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref DataReceivedEvent, combined, assumed);
                } while (!(System.Object.ReferenceEquals(handler, assumed)));
            }
            remove
            {
                ActionDataReceivedEventHandler handler = DataReceivedEvent;
                ActionDataReceivedEventHandler assumed;
                do
                {
                    assumed = handler;
                    ActionDataReceivedEventHandler removed = (ActionDataReceivedEventHandler)Delegate.Remove(assumed, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref DataReceivedEvent, removed, assumed);
                } while (!(System.Object.ReferenceEquals(handler, assumed)));
            }
        }

		/// <summary>
		/// Throws ArgumentNullException for a null connection.
		/// </summary>
		public Action(Connection connection)
		{
            if (connection == null)
            {
                throw (new ArgumentNullException("connection"));
            }
			this.connection = connection;
		}

		#region 公共属性
		public Connection Connection
		{
			get { return connection; }
		}

        /// <summary>
        /// 动作类型
        /// </summary>
        public ActionType Type
        {
            get { return type; }
            set { type = value; }
        }

        /// <summary>
        /// The setter compares and assigns under the lock but raises OnStateChanged after releasing
        /// it, and only when the value really changed. When the setter is called from
        /// MoveToNextSubAction or AckPacket, the outer lock is still held while handlers run.
        /// </summary>
        public ActionState State
        {
            get { return state; }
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
                if (changed) OnStateChanged();
            }
        }

        /// <summary>
        /// 返回值
        /// </summary>
        public List<PacketL7Data> ReceivedData
        {
            get { return receivedData; }
        }

        /// <summary>
        /// Unlocked; CaptionChanged fires only when the new value differs.
        /// </summary>
        public string Caption
        {
			get { return caption; }
            set
            {
				if (caption != value)
                {
					caption = value;
                    OnCaptionChanged();
                }
			}
		}

		public string RemoteFileName
		{
			get { return remoteFileName; }
			set { remoteFileName = value; }
		}

        public BinaryBuffer Buffer
        {
            get { return buffer; }
        }

		public string LocalFileName
		{
			get { return localFileName; }
			set { localFileName = value; }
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

        /// <summary>
        /// Written under the lock but read without it.
        /// </summary>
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

        #region 重要参数
			/// <summary>
			/// Reset zeroes this counter; nothing else in this class changes it.
			/// </summary>
			public int SentPacketsCount
			{
				get { return sentPacketsCount; }
				set { sentPacketsCount = value; }
			}
			/// <summary>
			/// Read-only from outside; AckPacket increments it and Reset zeroes it.
			/// </summary>
			public int ReceivedAckCount
			{
				get { return receivedAckCount; }

			} 
        #endregion

		#endregion

        #region 私有参数
        /// <summary>
        /// Exposes the same lock object used internally, so outside code can group several calls
        /// atomically.
        /// </summary>
        public object SyncRoot
        {
            get { return _syncRoot; }

		}
        #endregion

        #region IList接口
        /// <summary>
        /// Count and the indexer read childs without taking the lock.
        /// </summary>
        public int Count
		{
			get { return childs.Count; }
		}

		public Layer7Action this[int index]
		{
			get { return childs[index]; }
		}
        #endregion

        /// <summary>
        /// The getter copies the buffer to an array; the setter clears the buffer and writes the
        /// new bytes at offset 0, so null leaves it empty.
        /// </summary>
        public byte[] Data
        {
            get { return buffer.ToArray(); }
            set
            {
                lock (_syncRoot)
                {
                    buffer.Clear();
                    if (value != null)
                    {
                        buffer.SetBlock(0, value);
                    }
                }
            }
        }

        public int ErrorCode
        {
            get { return errorCode; }
            set { errorCode = value; }
        }

        public string ErrorMessage
        {
            get { return errorMessage; }
            // Null is stored as an empty string, so readers never see null.
            set { errorMessage = (value == null ? string.Empty : value); }
        }

        public int DataLength
        {
            // Buffer.Size is cast to int, so the length is reported as a 32-bit value.
            get { return (int)buffer.Size; }
        }

        #region 自动过渡
        /// <summary>
        /// 当前流程子报文
        /// </summary>
        public Layer7Action Current
        {
            // Reading has a side effect: the first read after construction or Reset selects child
            // 0 and stamps its Ticks. It returns null when there are no children or when the index
            // is past the end, e.g. index 3 with three children.
            get
            {
                if (currentIndex < 0)
                {
                    if (childs.Count > 0)
                    {
                        currentIndex = 0;
                        childs[currentIndex].Ticks = Environment.TickCount;
                        return childs[currentIndex];
                    }
                    return null;
                }
                else
                {
                    if (currentIndex >= childs.Count)
                    {
                        return null;
                    }
                    return childs[currentIndex];
                }
            }
        }

        /// <summary>
        /// 是否已经完成
        /// </summary>
        public bool IsCompleted
        {
            // True only for the two terminal states; CompletedAckWait does not count as completed.
            get { return (State == ActionState.CompletedOK || State == ActionState.CompletedError); }
        }

        /// <summary>
        /// 添加子动作
        /// </summary>
        public void AddAction(Layer7Action action)
        {
            // Null is ignored, and a child already present is not added twice; the check and the
            // add happen under one lock.
            if (action != null)
			{
				lock (_syncRoot)
                {
					if (childs.IndexOf(action) < 0)
					{
						childs.Add(action);
					}
				}
			}
        }

        /// <summary>
        /// 重置
        /// </summary>
        public void Reset()
        {
            // Sets State to Waiting, which raises StateChanged if it was different, resets every
            // child, and rewinds both indices and both counters. The buffer, received data, error
            // fields and transfer sizes are kept.
            lock (_syncRoot)
            {
                this.State = ActionState.Waiting;
                foreach (Layer7Action childAction in childs)
                {
                    childAction.Reset();
                }
                currentIndex = -1;
                ackIndex = -1;
                receivedAckCount = 0;
                sentPacketsCount = 0;
            }
        }

        /// <summary>
        /// 处理报文
        /// </summary>
        /// <returns>true: 表明已处理, false: 未处理</returns>
        public bool ProcessPacket(PacketL7 Packet, PacketSettings Settings)
        {
            // Dispatches on the current child's type and returns true when the packet was
            // consumed. A child only advances when its expected end condition arrives.
            lock (_syncRoot)
            {
                // This read of Current may itself start the sequence at child 0.
                if (Current == null)
                {
                    return false;
                }
                if (Current.Type == Layer7ActionType.ReceiveActivationAck)
                {
                    // Only the exact activation-acknowledgment COT completes this step.
                    if (Packet.COT == PacketL7.COT_Activation_ACK)
                    {
                        // If the waiting child carries a LongBinaryHeader, its value becomes the
                        // total for the outgoing transfer, and progress restarts at 0.
                        if (Current.Packet != null && Current.Packet.ValueType == PacketL7ValueType.LongBinaryHeader && Current.Packet.Data.Count > 0)
                        {
                            totalFileSize = Current.Packet.Data[0].LongBinaryHeaderValue;
                            currentFileSize = 0;
                            OnFileTransferStart(totalFileSize);
                        }
                        MoveToNextSubAction(ActionState.CompletedOK);
                        return true;
                    }
                    else if ((Packet.COT & PacketL7.COT_ErrorBit) == PacketL7.COT_ErrorBit)
                    {
                        // Any COT with the error bit set fails this child and every later one,
                        // completing the whole Action with an error.
                        ErrorCode = Error_Activation;
                        ErrorMessage = string.Format(Strings.ErrorActivation, Packet.COT);
                        MoveToNextSubAction(ActionState.CompletedError);
                        return true;
                    }
                }
                else if (Current.Type == Layer7ActionType.ReceiveOne)
                {
					// A header starts a new incoming file: it records the remote name only when
					// one is given, sets the expected length and empties the buffer.
					if (Packet.ValueType == PacketL7ValueType.LongBinaryHeader && Packet.Data.Count > 0)
					{
						Current.Ticks = Environment.TickCount;
						if (Packet.Data[0].LongBinaryHeaderFileName.Length > 0)
						{
							remoteFileName = Packet.Data[0].LongBinaryHeaderFileName;
						}

						expectedBufferLength = Packet.Data[0].LongBinaryHeaderValue;
						buffer.Clear();
                        OnFileTransferStart(expectedBufferLength);
                        return true;
                    }
                    else if (Packet.ValueType == PacketL7ValueType.LongBinaryFragment && expectedBufferLength >= 0)
                    {
						// Fragments are appended until a zero-length fragment ends the transfer.
						// Example: expected 1000, fragments of 600 and 400, then 0 gives size 1000
						// and success; a 0 after only 600 fails with 1000 and 600 in the message.
						foreach (PacketL7Data data in Packet.Data)
                        {
							Current.Ticks = Environment.TickCount;
							// Refreshing the child's Ticks per fragment marks the step as still
							// active during a long transfer.
							if (data.FragmentLength == 0 && expectedBufferLength == buffer.Size)
                            {
                                OnFileTransferEnd(buffer.Size);
                                MoveToNextSubAction(ActionState.CompletedOK);
                                return true;
                            }
                            else if (data.FragmentLength == 0)
                            {
                                OnFileTransferEnd(buffer.Size);
                                ErrorCode = Error_InvalidFileSize;
                                ErrorMessage = string.Format(Strings.ErrorInvalidFileSize, expectedBufferLength, buffer.Size);
                                MoveToNextSubAction(ActionState.CompletedError);
								return true;
                            }
							// Writing at offset buffer.Size appends the fragment's bytes.
							buffer.SetBlock(buffer.Size, data.Data);
							OnFileTransferFragment(buffer.Size);
						}
						// A packet without a terminating fragment keeps this child current for the
						// next packet.
						return true;
                    }
                    else if ((Packet.COT & PacketL7.COT_ErrorBit) == PacketL7.COT_ErrorBit)
                    {
                        // Same error handling as the activation step.
                        ErrorCode = Error_Activation;
                        ErrorMessage = string.Format(Strings.ErrorActivation, Packet.COT);
                        MoveToNextSubAction(ActionState.CompletedError);
                        return true;
                    }
					else
					{
						// Any other packet, including a fragment that arrives while
						// expectedBufferLength is still -1, is copied into ReceivedData as a
						// single reply, and the step completes.
						foreach (PacketL7Data data in Packet.Data)
						{
							receivedData.Add(data.Clone(null));
						}
						OnDataReceived(Packet);
						MoveToNextSubAction(ActionState.CompletedOK);
						return true;
					}
                }
                else if (Current.Type == Layer7ActionType.ReceiveActivationCancelled)
                {
                    // The cancellation COT ends this step; requested-value packets before it are
                    // collected without advancing.
                    if (Packet.COT == PacketL7.COT_Activation_Cancelled)
                    {
                        MoveToNextSubAction(ActionState.CompletedOK);
                        return true;
                    }
                    else if (Packet.COT == PacketL7.COT_Requested_Value)
					{
						// Refreshing Ticks keeps the step active while values keep arriving.
						Current.Ticks = Environment.TickCount;
						foreach (PacketL7Data data in Packet.Data)
						{
							receivedData.Add(data.Clone(null));
						}
						OnDataReceived(Packet);
						return true;
					}
                }
                // A packet that matches nothing for the current child is left for other handlers.
                return false;
            }
        }

        /// <summary>
        /// Marks the current child with the given state. CompletedOK and CompletedAckWait advance
        /// by one. CompletedError marks the current and all remaining children and jumps to the
        /// end. Any other state just marks the current child and returns. Example: three children,
        /// finishing index 2 with CompletedOK moves to 3, Current becomes null, and the Action's
        /// State becomes CompletedOK.
        /// </summary>
        public void MoveToNextSubAction(ActionState currentState)
        {
            lock (_syncRoot)
			{
				Ticks = Environment.TickCount;
                // Ticks is still refreshed even when there is nothing left to advance.
                if (Current == null) return;
                Current.State = currentState;
                switch (currentState)
                {
                    case ActionState.CompletedOK:
                        currentIndex++;
                        break;
                    case ActionState.CompletedAckWait:
                        currentIndex++;
                        break;
                    case ActionState.CompletedError:
                        for (int i = currentIndex; i < childs.Count; i++)
                        {
                            childs[i].State = currentState;
                        }
                        currentIndex = childs.Count;
                        break;
                    default:
                        return;
                }
                if (Current != null)
                {
                    // The next child starts timing from now.
                    Current.State = ActionState.Processing;
                    Current.Ticks = Environment.TickCount;
                }
                else if (currentIndex >= childs.Count)
                {
                    // The Action takes the last child's state. CompletedAckWait therefore leaves
                    // it not completed until AckPacket finishes it.
                    State = currentState;
                }
            }
        }

        /// <summary>
        /// Each call only considers child ackIndex+1. A child in CompletedAckWait becomes
        /// CompletedOK; for fragment packets, non-zero lengths add to currentFileSize and report
        /// progress, and a zero length reports the end with totalFileSize. A child that is already
        /// completed, or has a packet, just moves ackIndex forward.
        /// </summary>
        public void AckPacket()
        {
            lock (_syncRoot)
            {
                Ticks = Environment.TickCount;
                // If that child has neither completed nor got a packet, ackIndex stays put and a
                // later call retries the same child.
                int i = ackIndex + 1;
                if (i >= 0 && i < childs.Count)
                {
                    Layer7Action action = childs[i];
                    if (action.State == ActionState.CompletedAckWait)
                    {
                        ackIndex = i;
                        action.State = ActionState.CompletedOK;
                        if (action.Packet != null && action.Packet.Data.Count > 0 && action.Packet.ValueType == PacketL7ValueType.LongBinaryFragment)
                        {
                            foreach (PacketL7Data data in action.Packet.Data)
                            {
                                if (data.FragmentLength == 0)
                                {
                                    OnFileTransferEnd(totalFileSize);
                                }
                                else
                                {
                                    currentFileSize += data.FragmentLength;
                                    OnFileTransferFragment(currentFileSize);
                                }
                            }
                        }
                    }
                    else if (action.IsCompleted || action.Packet != null)
                    {
                        ackIndex = i;
                    }
                    // Counted for every in-range call, even when ackIndex did not move.
                    receivedAckCount++;
                }
                // Example: two Send children both in CompletedAckWait; the first ack sets ackIndex
                // 0, the second sets 1, which is Count-1, so the Action completes OK. A last child
                // of another type must finish through MoveToNextSubAction.
                if (ackIndex == childs.Count - 1 && !IsCompleted)
                {
                    Layer7Action lastChildAction = childs[ackIndex];
                    if (lastChildAction.Type == Layer7ActionType.Send)
                    {
                        State = ActionState.CompletedOK;
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// StateChanged fires first; Completed then follows on every change into either terminal
        /// state.
        /// </summary>
        protected virtual void OnStateChanged()
        {
			if (StateChangedEvent != null)
            {
				StateChangedEvent(this);
			}
            if (IsCompleted)
            {
                OnCompleted();
            }
		}

        protected virtual void OnCaptionChanged()
        {
			if (CaptionChangedEvent != null)
            {
				CaptionChangedEvent(this);
			}
		}

		/// <summary>
		/// InnerCompleted runs before the public Completed.
		/// </summary>
		protected virtual void OnCompleted()
		{
            if (InnerCompletedEvent != null)
            {
                InnerCompletedEvent(this);
            }
			if (CompletedEvent != null)
            {
				CompletedEvent(this);
			}
		}

        /// <summary>
        /// Receives the expected total size, from a received header or from an acknowledged
        /// activation.
        /// </summary>
        protected virtual void OnFileTransferStart(long size)
        {
            if (FileTransferStartEvent != null)
            {
                FileTransferStartEvent(this, size);
            }
        }

        /// <summary>
        /// Receives the running byte count: buffer size when receiving, or the summed acknowledged
        /// fragment lengths when sending.
        /// </summary>
        protected virtual void OnFileTransferFragment(long pos)
        {
            if (FileTransferFragmentEvent != null)
            {
                FileTransferFragmentEvent(this, pos);
            }
        }

        /// <summary>
        /// Receives the buffer size when receiving, or totalFileSize when sending.
        /// </summary>
        protected virtual void OnFileTransferEnd(long size)
        {
            if (FileTransferEndEvent != null)
            {
                FileTransferEndEvent(this, size);
            }
        }

        /// <summary>
        /// Raised with the whole packet after its data items have been cloned into ReceivedData.
        /// </summary>
        protected virtual void OnDataReceived(PacketL7 Packet)
		{
            if (DataReceivedEvent != null)
            {
                DataReceivedEvent(this, Packet);
            }
		}
	}
}
