/*
 * Implements a numbered, acknowledged transport between a lower layer (ChildLayer) and an upper
 * layer (ParentLayer). Outgoing bytes are split into segments with ids that wrap at 256 and are
 * sent under a window of unconfirmed packets; incoming segments are checked for order and passed
 * up, then confirmed with ACK or NACK packets. AppendBytes only parses and queues incoming
 * packets. One background thread, started in the constructor, does all protocol handling and
 * sending. Sequence errors, unknown ack ids and peer reinit requests reset queues and counters
 * through Reinitialize. A pending authentication request holds back data sending and timed acks
 * until the peer answers it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using Evrivik.Classes;

namespace Evrivik.Protocols
{
	public class Layer4 : ILayer, IDisposable
	{
		/// <summary>
		/// The window sizes are counted in packets. The timeouts are milliseconds, because they are
		/// compared with Environment.TickCount values.
		/// </summary>
		public const uint DefaultMaxSentPacketsCount = 1;
		public const uint DefaultMaxReceivedPacketsCount = 1;
		public const uint DefaultMaxErrorCount = 5;
		public const long DefaultTimeout = 500;
		public const long DefaultRetryTimeout = 5000;
		public const uint DefaultRetryCount = 5;
		public const bool DefaultWaitInitACK = false;

		/// <summary>
		/// These authentication control codes are handled in the same switch as PacketL4's own
		/// control constants.
		/// </summary>
		const uint ControlCommandAuthenticateRequest = 16;
		const uint ControlCommandAuthenticateResponse = 17;

		Thread thread = null;
		ManualResetEvent stopThread;

		ILayer parentLayer;
		ILayer childLayer;

		/// <summary>
		/// ReceivedPackets is filled by AppendBytes on any thread and is drained only by the layer
		/// thread. DataPackets holds packets still to send, AckPackets holds packets sent ahead of
		/// data, and SentPackets holds unconfirmed packets in send order. Single operations are
		/// thread-safe; multi-step moves lock SyncRoot.
		/// </summary>
		Queue ReceivedPackets = Queue.Synchronized(new Queue());
		Queue DataPackets = Queue.Synchronized(new Queue());
		Queue AckPackets = Queue.Synchronized(new Queue());
		Queue SentPackets = Queue.Synchronized(new Queue());

		protected class PacketL4Pair : Pair<PacketL4, PacketSettings>
		{
			public PacketL4Pair(PacketL4 packet, PacketSettings settings) : base(packet, settings) { }
		}

		/// <summary>
		/// The pending authentication request. While it is set, the thread resends it every 10 s
		/// and sends no data; it is cleared by an auth response or an authorization error.
		/// </summary>
		PacketL4Pair AuthPacket = null;
		object AuthPacketLock = new object();

		bool AuthPacketSent = false;

		int AuthPacketTimestamp;

		/// <summary>
		/// Used only with Monitor.TryEnter, so a Reinitialize call from another thread while one is
		/// running is skipped, not queued.
		/// </summary>
		object reinitEvent = new object();

		/// <summary>
		/// Configured values. They are copied into the Current* fields only by Reinitialize, so
		/// changes take effect at the next reinitialization.
		/// </summary>
		uint maxSentPacketsCount = DefaultMaxSentPacketsCount;
		uint maxReceivedPacketsCount = DefaultMaxReceivedPacketsCount;
		uint maxErrorCount = DefaultMaxErrorCount;
		long maxTimeout = DefaultTimeout;
		long maxRetryTimeout = DefaultRetryTimeout;
		uint maxRetryCount = DefaultRetryCount;
		bool waitInitACK = DefaultWaitInitACK;

		/// <summary>
		/// These values are sent to the peer in a setup packet, to become its receive window and
		/// timeout.
		/// </summary>
		uint destMaxReceivedPacketsCount = DefaultMaxReceivedPacketsCount;
		long destMaxTimeout = DefaultTimeout;
		bool CurrentWaitInitACK = DefaultWaitInitACK;

		/// <summary>
		/// Active values. CurrentMaxReceivedPacketsCount and CurrentMaxTimeout can be overwritten
		/// by a setup packet from the peer.
		/// </summary>
		uint CurrentMaxSentPacketsCount = DefaultMaxSentPacketsCount;
		uint CurrentMaxReceivedPacketsCount = DefaultMaxReceivedPacketsCount;
		uint CurrentMaxErrorCount = DefaultMaxErrorCount;
		long CurrentMaxTimeout = DefaultTimeout;
		long CurrentRetryTimeout = DefaultRetryTimeout;
		uint CurrentRetryCount = DefaultRetryCount;
		/// <summary>
		/// sentCount is the number of packets in SentPackets still counted against the send window.
		/// </summary>
		uint sentCount = 0;
		uint receivedCount = 0;
		uint errorCount = 0;
		/// <summary>
		/// Ids start at MaxId, so the first GetNextId yields 0.
		/// </summary>
		uint lastSentId = MaxId;
		uint lastReceivedId = MaxId;
		int lastReceivedPacketTicks = 0;
		uint lastAckId = MaxId;
		uint currentId = MaxId;
		object _syncId = new object();
		/// <summary>
		/// Stays true after a reinit until the first in-order data packet arrives. While it is
		/// true, any out-of-order packet forces a full reinit instead of a NACK, and no timed ack
		/// is sent.
		/// </summary>
		bool wasInit = true;

		string username = null;
		string password = null;
		bool isAuthenticated = false;
		bool isAuthenticationError = false;
		bool skipAuthentication = false;
		AccessRight accessright = AccessRight.Read | AccessRight.Write | AccessRight.Control;

		/// <summary>
		/// Becomes true after a successful authentication. It decides whether a later authorization
		/// error must prompt for new credentials.
		/// </summary>
		bool canUseLastCredentials = false;
		bool wereCredentialsSentOnFirstAuthError = false;

		/// <summary>
		/// Ids wrap modulo MaxId + 1 = 256.
		/// </summary>
		const uint MaxId = 255;

		public event PacketEventHandler PacketReceived;
		public event PacketEventHandler PacketSent;
		public event ReinitializedEventHandler Reinitialized;
		public event IdAckEventHandler IdAck;
		public event CredentialsEventHandler CredentialsNeeded;
		public event CredentialsEventHandler UserAuthenticated;
		public event EventHandler AccessRightChanged;

		/// <summary>
		/// The thread starts immediately, so the layer is already processing before any property is
		/// set. The caller's cultures are copied so that event handlers run on the thread see them.
		/// </summary>
		public Layer4(ILayer childLayer, ILayer parentLayer)
		{
			this.childLayer = childLayer;
			this.parentLayer = parentLayer;

			stopThread = new ManualResetEvent(false);

			thread = new Thread(new ThreadStart(LayerThread));
			thread.IsBackground = true;
			thread.CurrentCulture = Thread.CurrentThread.CurrentCulture;
			thread.CurrentUICulture = Thread.CurrentThread.CurrentUICulture;
			thread.Start();
		}

		public uint MaxSentPacketsCount
		{
			get { return this.maxSentPacketsCount; }
			set { this.maxSentPacketsCount = value; }
		}

		public uint MaxReceivedPacketsCount
		{
			get { return this.maxReceivedPacketsCount; }
			set { this.maxReceivedPacketsCount = value; }
		}

		public uint MaxErrorCount
		{
			get { return this.maxErrorCount; }
			set { this.maxErrorCount = value; }
		}

		public long MaxTimeout
		{
			get { return this.maxTimeout; }
			set { this.maxTimeout = value; }
		}

		public long MaxRetryTimeout
		{
			get { return this.maxRetryTimeout; }
			set { this.maxRetryTimeout = value; }
		}

		public uint MaxRetryCount
		{
			get { return this.maxRetryCount; }
			set { this.maxRetryCount = value; }
		}

		public uint DestMaxReceivedPacketsCount
		{
			get { return this.destMaxReceivedPacketsCount; }
			set { this.destMaxReceivedPacketsCount = value; }
		}

		public long DestMaxTimeout
		{
			get { return this.destMaxTimeout; }
			set { this.destMaxTimeout = value; }
		}

		public bool WaitInitACK
		{
			get { return this.waitInitACK; }
			set { this.waitInitACK = value; }
		}

		public AccessRight AccessRight
		{
			get { return this.accessright; }
		}

		public string UserName
		{
			get { return this.username; }
			set { this.username = value; }
		}

		public string Password
		{
			get { return this.password; }
			set { this.password = value; }
		}

		public bool IsAuthenticated
		{
			get { return this.isAuthenticated; }
		}

		public bool IsAuthenticationError
		{
			get { return this.isAuthenticationError; }
		}

		/// <summary>
		/// Turning this on marks the layer as authenticated. Turning it off leaves isAuthenticated
		/// unchanged.
		/// </summary>
		public bool SkipAuthentication
		{
			get { return this.skipAuthentication; }
			set
			{
				if (this.skipAuthentication != value)
				{
					this.skipAuthentication = value;

					if (this.skipAuthentication)
					{
						this.isAuthenticated = true;
					}
				}
			}
		}

		protected virtual void OnPacketReceived(PacketL4 Packet)
		{
			if (PacketReceived != null)
			{
				PacketReceived(this, Packet);
			}
		}

		protected virtual void OnPacketSent(PacketL4 Packet)
		{
			if (PacketSent != null)
			{
				PacketSent(this, Packet);
			}
		}

		protected virtual void OnReinitialized()
		{
			if (Reinitialized != null)
			{
				Reinitialized(this);
			}
		}

		protected virtual void OnIdAck(uint Id)
		{
			if (IdAck != null)
			{
				IdAck(this, Id);
			}
		}

		/// <summary>
		/// Handlers supply credentials by filling in the event args. A null user name is stored as
		/// an empty string, and the password is stored as given. Without handlers, nothing is
		/// stored.
		/// </summary>
		protected virtual void OnCredentialsNeeded(ConnectionCredentialsEventArgs e)
		{
			if (CredentialsNeeded != null)
			{
				CredentialsNeeded(this, e);
				this.username = e.UserName != null ? e.UserName : string.Empty;
				this.password = e.Password;
			}
		}

		protected virtual void OnUserAuthenticated(ConnectionCredentialsEventArgs e)
		{
			if (UserAuthenticated != null)
			{
				UserAuthenticated(this, e);
			}
		}

		protected virtual void OnAccessRightChanged(EventArgs e)
		{
			if (AccessRightChanged != null)
			{
				AccessRightChanged(this, e);
			}
		}

		/// <summary>
		/// Each pass handles at most one received packet, one auth send, one queued ack, and one
		/// data send or retry, then sleeps 1 ms. The loop ends when stopThread is set.
		/// </summary>
		protected void LayerThread()
		{
			PacketL4 packet;
			PacketL4Pair pair;
			while (!stopThread.WaitOne(TimeSpan.Zero))
			{
				// Checking Count and then calling Dequeue without a lock works because only this
				// thread dequeues ReceivedPackets.
				if (ReceivedPackets.Count > 0)
				{
					pair = ReceivedPackets.Dequeue() as PacketL4Pair;
					packet = pair.First;
				}
				else
				{
					pair = null;
					packet = null;
				}

				if (packet != null)
				{
					// PacketReceived is raised for every parsed packet, control and ack packets
					// included, before the packet is handled.
					OnPacketReceived(packet);

					switch (packet.Control)
					{
						case ControlCommandAuthenticateRequest:
							break;
						case PacketL4.CTR_Reinit:
							Reinitialize(false, pair.Second);
							break;
						case PacketL4.CTR_Ack:
							// A positive ack confirms every sent packet up to the acked id. An id
							// outside the unconfirmed range means both sides disagree, so both are
							// reinitialized.
							if (packet.Type == PacketL4.ACK_Ok)
							{
								if (!RemoveSentPacketsOnACK(packet.Id))
									Reinitialize(true, pair.Second);
							}
							else if (packet.Type == PacketL4.ACK_Error)
							{
								// For a NACK, the packets after the acknowledged id are moved
								// ahead of unsent data so they go out again in order. For example,
								// with SentPackets 5,6,7, DataPackets 8,9 and a NACK for 5, packet
								// 5 is dropped and DataPackets becomes 6,7,8,9 with sentCount 0.
								Queue sendList = new Queue();

								if (!RemoveSentPacketsOnNACK(packet.Id))
									Reinitialize(true, pair.Second);

								lock (DataPackets.SyncRoot)
								{
									while (DataPackets.Count > 0)
									{
										sendList.Enqueue(DataPackets.Dequeue());
									}

									lock (SentPackets.SyncRoot)
									{
										while (SentPackets.Count > 0)
										{
											DataPackets.Enqueue(SentPackets.Dequeue());
										}
										sentCount = 0;
									}

									while (sendList.Count > 0)
									{
										DataPackets.Enqueue(sendList.Dequeue());
									}
								}
							}
							break;
						case PacketL4.CTR_Data:
						case PacketL4.CTR_Setup:
							// The expected id is the last received id plus one, modulo 256; after
							// 255 it is 0.
							if (GetNextId(lastReceivedId) != packet.Id)
							{
								errorCount++;

								// Only consecutive errors are counted, because errorCount is reset
								// on each in-order data packet. The NACK carries the last good id,
								// so the peer resends from the one after it.
								if (wasInit || errorCount >= CurrentMaxErrorCount)
								{
									Reinitialize(true, pair.Second);
								}
								else
								{
									packet = new PacketL4();
									packet.Control = PacketL4.CTR_Ack;
									packet.Id = lastReceivedId;
									packet.Type = PacketL4.ACK_Error;
									AckPackets.Enqueue(new PacketL4Pair(packet, pair.Second));
								}
							}
							else // in the right order
							{
								if (packet.Control == PacketL4.CTR_Setup)
								{
									// A setup packet carries a 1-byte receive window followed by a
									// 4-byte timeout. It is applied only when it is exactly 5
									// bytes long, and its id is recorded as received and confirmed
									// at once.
									if (packet.DataLength == 5)
									{
										BinaryBuffer buffer = new BinaryBuffer(packet.Data);

										CurrentMaxReceivedPacketsCount = buffer.GetByte(0);
										CurrentMaxTimeout = buffer.GetUInt32(1);
									}
									lastReceivedId = packet.Id;
									lastReceivedPacketTicks = Environment.TickCount;

									packet = new PacketL4();
									packet.Control = PacketL4.CTR_Ack;
									packet.Id = lastReceivedId;
									packet.Type = PacketL4.ACK_Ok;
									AckPackets.Enqueue(new PacketL4Pair(packet, pair.Second));
								}
								else
								{
									// The payload is passed up with its settings. An empty data
									// packet still advances the id.
									if (packet.DataLength > 0 && parentLayer != null)
									{
										ParentLayer.AppendBytes(packet.Data, pair.Second);
									}
									wasInit = false;
									lastReceivedId = packet.Id;
									lastReceivedPacketTicks = Environment.TickCount;
									receivedCount++;

									// An ack is sent after every CurrentMaxReceivedPacketsCount
									// packets; with the default of 1, each packet is acked at
									// once. Packets not yet acked are covered by the timed ack
									// below.
									if (receivedCount >= CurrentMaxReceivedPacketsCount)
									{
										packet = new PacketL4();

										packet.Control = PacketL4.CTR_Ack;
										packet.Id = lastReceivedId;
										packet.Type = PacketL4.ACK_Ok;
										AckPackets.Enqueue(new PacketL4Pair(packet, pair.Second));

										receivedCount = 0;
									}

									errorCount = 0;
								}
							}
							break;
						case ControlCommandAuthenticateResponse:
							lock (AuthPacketLock)
								AuthPacket = null;

							// AccessRight.None means the peer rejected the credentials. In that
							// case the user is prompted again, with credentialsNeeded set to true.
							this.isAuthenticated = packet.AccessRight != AccessRight.None;
							this.isAuthenticationError = !this.isAuthenticated;
							this.accessright = packet.AccessRight;

							if (!this.isAuthenticated)
							{
								this.SkipAuthentication = false;

								this.canUseLastCredentials = false;
								Authenticate(true, packet, pair.Second);
							}
							else
							{
								// On success the layer is reset locally without notifying the
								// peer, and the credentials are kept for later authorization
								// errors.
								Reinitialize(false, pair.Second);

								this.canUseLastCredentials = true;
								OnUserAuthenticated(new ConnectionCredentialsEventArgs(null, this.UserName, this.Password));
								OnAccessRightChanged(EventArgs.Empty);
							}

							break;

						case PacketL4.CTR_AuthorizationError:
							lock (AuthPacketLock)
								AuthPacket = null;

							this.isAuthenticated = false;
							this.isAuthenticationError = true;
							this.SkipAuthentication = false;

							// On the first authorization error, the stored credentials are resent,
							// and the user is prompted only if one of them is empty. On later
							// errors the user is prompted unless an authentication has succeeded
							// since the previous error.
							if (!this.wereCredentialsSentOnFirstAuthError)
							{
								this.wereCredentialsSentOnFirstAuthError = true;
								Authenticate(false, packet, pair.Second);
							}
							else
							{
								Authenticate(!this.canUseLastCredentials, packet, pair.Second);
							}
							canUseLastCredentials = false;
							break;
					}
				}

				lock (AuthPacketLock)
				{
					if (AuthPacket != null && AuthPacket.First != null)
					{
						// The request is sent when it is new, and then every 10000 ms until an
						// answer clears it. AuthPacketSent is set even when there is no child
						// layer.
						if (!AuthPacketSent || (AuthPacketSent && (AuthPacketTimestamp + 10000 < Environment.TickCount)))
						{
							if (ChildLayer != null)
							{
								ChildLayer.SendBytes(AuthPacket.First.ToBytes(), AuthPacket.Second);
								OnPacketSent(AuthPacket.First);
							}

							AuthPacketSent = true;
							AuthPacketTimestamp = Environment.TickCount;
						}
					}
				}

				// Queued acks and no-wait reinit packets are sent outside the window and are not
				// kept for retry. lastAckId records the id so the timed ack does not repeat it.
				if (AckPackets.Count > 0)
				{
					pair = AckPackets.Dequeue() as PacketL4Pair;
					if (pair != null && pair.First != null && ChildLayer != null)
					{
						pair.First.TimeStamp = DateTime.Now;

						ChildLayer.SendBytes(pair.First.ToBytes(), pair.Second);

						lastAckId = pair.First.Id;
						OnPacketSent(pair.First);
					}
				}

				// acknowledge the last received packet once the timeout has passed
				if (AuthPacket == null)
				{
					// Example: the last packet arrives at tick 1000 with CurrentMaxTimeout 500. If
					// it has not been acked yet, an ack is sent at tick 1500 or later.
					if (!wasInit && lastReceivedId != lastAckId && lastReceivedPacketTicks + CurrentMaxTimeout <= Environment.TickCount)
					{
						if (ChildLayer != null)
						{
							packet = new PacketL4();
							packet.Control = PacketL4.CTR_Ack;
							packet.Id = lastReceivedId;
							packet.Type = PacketL4.ACK_Ok;
							lastAckId = packet.Id;

							ChildLayer.SendBytes(packet.ToBytes(), null);
							OnPacketSent(packet);

							packet = null;
						}
					}

					// A new data packet is sent only while fewer than CurrentMaxSentPacketsCount
					// packets are unconfirmed. Otherwise the oldest unconfirmed packet becomes a
					// candidate for resending.
					if (sentCount < CurrentMaxSentPacketsCount)
					{
						lock (DataPackets.SyncRoot)
						{
							if (DataPackets.Count > 0)
							{
								pair = DataPackets.Dequeue() as PacketL4Pair;
								packet = pair.First;
							}
							else
							{
								pair = null;
								packet = null;
							}
						}

						if (packet != null && ChildLayer != null)
						{
							packet.TimeStamp = DateTime.Now;
							// Ticks records the send time that the retry check compares against.
							packet.Ticks = Environment.TickCount;
							ChildLayer.SendBytes(packet.ToBytes(), pair.Second);
							lastSentId = packet.Id;

							sentCount++;
							SentPackets.Enqueue(new PacketL4Pair(packet, pair.Second));

							OnPacketSent(packet);
						}
					}
					else
					{
						lock (SentPackets.SyncRoot)
							pair = SentPackets.Count > 0 ? SentPackets.Peek() as PacketL4Pair : null;

						// Only the head of SentPackets is resent, once it is older than
						// CurrentRetryTimeout. Refreshing Ticks spaces out the next resend by the
						// same interval.
						if (pair != null && pair.First != null && pair.First.Ticks + CurrentRetryTimeout < Environment.TickCount)
						{
							if (ChildLayer != null)
							{
								pair.First.TimeStamp = DateTime.Now;
								pair.First.Ticks = Environment.TickCount;
								ChildLayer.SendBytes(pair.First.ToBytes(), pair.Second);
								OnPacketSent(pair.First);
							}
						}
					}
				}

				Thread.Sleep(1);
			}
		}

		/// <summary>
		/// Example: CountId(250, 10) = 260 % 256 = 4.
		/// </summary>
		protected uint CountId(uint id, uint increment)
		{
			return (id + increment) % (MaxId + 1);
		}

		protected uint GetNextId(uint id)
		{
			return CountId(id, 1);
		}

		/// <summary>
		/// Locked because SendBytes on caller threads and Reinitialize both change currentId. The
		/// first call after a reset returns 0.
		/// </summary>
		protected uint IncCurrentId()
		{
			lock (this._syncId)
			{
				this.currentId = GetNextId(this.currentId);
				return this.currentId;
			}
		}

		/// <summary>
		/// Sets the stop signal and waits for the thread to finish its current pass, then detaches
		/// the packet, reinit and ack event handlers.
		/// </summary>
		public void Close()
		{
			if (thread != null)
			{
				stopThread.Set();
				thread.Join();
				thread = null;
			}

			PacketReceived = null;
			PacketSent = null;
			Reinitialized = null;
			IdAck = null;
		}

		/// <summary>
		/// The acked id must lie between the head id and head + Count - 1, with wrapping. Example:
		/// a head of 254 with 3 packets gives upper 0, so 254, 255 and 0 are accepted; an ack for
		/// 255 removes 254 and 255 and raises IdAck for the data packets among them. An empty queue
		/// counts as success.
		/// </summary>
		protected bool RemoveSentPacketsOnACK(uint id)
		{
			if (SentPackets.Count > 0)
			{
				uint low = ((PacketL4Pair)SentPackets.Peek()).First.Id;
				uint upper = CountId(low, (uint)(SentPackets.Count - 1));

				if (low <= upper)
				{
					if (!(id >= low && id <= upper))
						return false;
				}
				else
				{
					if (!(id >= low || id <= upper))
						return false;
				}
			}
			else
			{
				return true;
			}

			do
			{
				PacketL4 item = ((PacketL4Pair)SentPackets.Dequeue()).First;
				if (item.Control == PacketL4.CTR_Data)
					OnIdAck(item.Id);

				sentCount--;
				if (!(item.Id != id))
					break;
			}
			while (SentPackets.Count > 0 && sentCount > 0);

			return true;
		}

		/// <summary>
		/// A NACK names the last good id, so id + 1 is the first packet to keep. Every packet
		/// before it is removed as confirmed; the same range check as for ACK applies.
		/// </summary>
		protected bool RemoveSentPacketsOnNACK(uint id)
		{
			id = GetNextId(id);

			if (SentPackets.Count > 0)
			{
				uint low = ((PacketL4Pair)SentPackets.Peek()).First.Id;
				uint upper = CountId(low, (uint)(SentPackets.Count - 1));

				if (low <= upper)
				{
					if (!(id >= low && id <= upper))
						return false;
				}
				else
				{
					if (!(id >= low || id <= upper))
						return false;
				}
			}
			else
			{
				return true;
			}

			do
			{
				PacketL4 item = ((PacketL4Pair)SentPackets.Peek()).First;
				if (item.Id == id)
					break;

				SentPackets.Dequeue();
				if (item.Control == PacketL4.CTR_Data)
					OnIdAck(item.Id);

				sentCount--;
			}
			while (SentPackets.Count > 0 && sentCount > 0);

			return true;
		}

		public ILayer ParentLayer
		{
			get { return parentLayer; }
			set { parentLayer = value; }
		}

		public ILayer ChildLayer
		{
			get { return childLayer; }
			set { childLayer = value; }
		}

		/// <summary>
		/// Two bytes per segment are reserved for id and type. Without a child layer the limit is
		/// 253 bytes.
		/// </summary>
		public int MaxDataSegmentLength
		{
			get
			{
				if (ChildLayer != null)
				{
					return ChildLayer.MaxDataSegmentLength - 2; // ID + TYPE
				}
				return 0xff - 2; // ID + TYPE
			}
		}

		public void AppendPacket(IPacket packet, PacketSettings settings)
		{
			if (packet != null)
				AppendBytes(packet.ToBytes(), settings);
		}

		public void AppendBytes(byte[] data, PacketSettings settings)
		{
			if (data != null)
				AppendBytes(data, 0, data.Length, settings);
		}

		/// <summary>
		/// When Parse yields null, the data is dropped and nothing is queued.
		/// </summary>
		public void AppendBytes(byte[] data, int offset, int count, PacketSettings settings)
		{
			PacketL4 packet = PacketL4.Parse(data, offset, count);
			if (packet != null)
			{
				ReceivedPackets.Enqueue(new PacketL4Pair(packet, settings));
			}
		}

		public void SendPacket(IPacket packet, PacketSettings settings)
		{
			if (packet != null)
				SendBytes(packet.ToBytes(), settings);
		}

		public void SendBytes(byte[] data, PacketSettings settings)
		{
			if (data != null)
				SendBytes(data, 0, data.Length, settings);
		}

		/// <summary>
		/// count is clipped to the bytes available after offset; a negative result sends nothing.
		/// Example: 600 bytes with a 253-byte limit become segments of 253, 253 and 94 bytes with
		/// consecutive ids, queued for the layer thread.
		/// </summary>
		public void SendBytes(byte[] data, int offset, int count, PacketSettings settings)
		{
			if (data == null)
				return;

			count = Math.Min(data.Length - offset, count);
			if (count < 0)
				return;

			int done = offset;
			int end = offset + count;

			while (done < end)
			{
				int segmentSize = Math.Min(end - done, this.MaxDataSegmentLength);

				PacketL4 packet = new PacketL4();
				byte[] buffer = new byte[segmentSize];

				Array.Copy(data, done, buffer, 0, segmentSize);

				packet.Control = PacketL4.CTR_Data;
				packet.Id = IncCurrentId();
				packet.Data = buffer;

				DataPackets.Enqueue(new PacketL4Pair(packet, settings));

				done += segmentSize;
			}
		}

		/// <summary>
		/// Reinitialize layer
		/// </summary>
		/// <param name="value">Reinitialize data also on oponent layer</param>
		public void Reinitialize(bool value, PacketSettings settings)
		{
			// Clears every queue except ReceivedPackets, resets ids and counters, and reloads the
			// configured limits. With value true, it also queues a reinit for the peer (or starts
			// authentication if not authenticated), then reinitializes the child layer and raises
			// Reinitialized.
			if (Monitor.TryEnter(this.reinitEvent))
			{
				try
				{
					DataPackets.Clear();
					SentPackets.Clear();
					AckPackets.Clear();

					sentCount = 0;
					receivedCount = 0;
					errorCount = 0;
					lastSentId = MaxId;
					lastReceivedId = MaxId;
					lastReceivedPacketTicks = 0;
					lastAckId = MaxId;
					lock (this._syncId)
					{
						this.currentId = MaxId;
					}

					CurrentMaxSentPacketsCount = maxSentPacketsCount;
					CurrentMaxReceivedPacketsCount = maxReceivedPacketsCount;
					CurrentMaxErrorCount = maxErrorCount;
					CurrentMaxTimeout = maxTimeout;
					CurrentRetryTimeout = maxRetryTimeout;
					CurrentRetryCount = maxRetryCount;
					CurrentWaitInitACK = waitInitACK;

					if (value)
					{
						if (this.IsAuthenticated || this.SkipAuthentication)
						{
							PacketL4 packet = new PacketL4();
							packet.Control = PacketL4.CTR_Reinit;

							// With CurrentWaitInitACK, the reinit packet gets an id and goes
							// through the data window, so it is retried until acked. Otherwise it
							// is sent once through the ack queue.
							if (CurrentWaitInitACK)
							{
								packet.Id = IncCurrentId();
								DataPackets.Enqueue(new PacketL4Pair(packet, settings));
							}
							else
							{
								AckPackets.Enqueue(new PacketL4Pair(packet, settings));
							}

							// A setup packet is sent only when a window is larger than 1. It holds
							// the byte-truncated receive window and the timeout as a uint32, 5
							// bytes in all, matching what the receive side parses; a window of 300
							// would be sent as 44.
							if (CurrentMaxSentPacketsCount > 1 || CurrentMaxReceivedPacketsCount > 1)
							{
								packet = new PacketL4();
								packet.Control = PacketL4.CTR_Setup;
								packet.Id = IncCurrentId();
								BinaryBuffer buffer = new BinaryBuffer();

								buffer.SetByte(buffer.Size, (byte)(DestMaxReceivedPacketsCount));
								buffer.SetUInt32(buffer.Size, (uint)DestMaxTimeout);
								packet.Data = buffer.ToArray();
								DataPackets.Enqueue(new PacketL4Pair(packet, settings));
							}
						}
						else
						{
							Authenticate(false, null, settings);
						}
					}

					// wasInit is set on every reinit, including local-only ones.
					wasInit = true;

					if (ChildLayer != null)
						ChildLayer.Reinitialize(value, settings);

					OnReinitialized();
				}
				finally
				{
					Monitor.Exit(this.reinitEvent);
				}
			}
		}

		/// <summary>
		/// Credentials are requested when forced or when either stored value is empty. A cancelled
		/// request leaves any earlier pending auth packet in place and marks the layer
		/// unauthenticated. Otherwise a new auth packet replaces the pending one.
		/// </summary>
		protected void Authenticate(bool credentialsNeeded, PacketL4 packet, PacketSettings settings)
		{
			ConnectionCredentialsEventArgs authEventArgs = new ConnectionCredentialsEventArgs(null, this.UserName, this.Password);
			authEventArgs.Packet = packet;

			if (credentialsNeeded || String.IsNullOrEmpty(authEventArgs.UserName) || String.IsNullOrEmpty(authEventArgs.Password))
				OnCredentialsNeeded(authEventArgs);

			if (!authEventArgs.Cancel) // authentication was not canceled and UserName and Password is available
			{
				CreateAuthPacket(authEventArgs.UserName, authEventArgs.Password, settings);
			}
			else // authentication was canceled
			{
				this.isAuthenticated = false;
			}
		}

		/// <summary>
		/// Replaces any pending request and marks it unsent, so the thread sends it on its next
		/// pass.
		/// </summary>
		protected void CreateAuthPacket(string username, string password, PacketSettings settings)
		{
			lock (AuthPacketLock)
			{
				AuthPacket = new PacketL4Pair(new PacketL4(), settings);
				AuthPacket.First.Control = ControlCommandAuthenticateRequest;
				AuthPacket.First.UserName = username;
				AuthPacket.First.Password = password;
				AuthPacketSent = false; // needs to be send
			}
		}

		/// <summary>
		/// Resets locally first, then queues an auth request with null credentials. Data sending is
		/// held back until the peer answers it.
		/// </summary>
		public void Logout()
		{
			Reinitialize(false, null);
			CreateAuthPacket(null, null, null); // send AUTH with empty UserName and Password
		}

		/// <summary>
		/// Remove DataPackets and SentPackets and reset SentCount
		/// </summary>
		public void RemovePackets()
		{
			// Locks DataPackets before SentPackets, the same order as the NACK handler; keep this
			// order so the two cannot deadlock.
			lock (DataPackets.SyncRoot)
			{
				DataPackets.Clear();

				lock (SentPackets.SyncRoot)
				{
					SentPackets.Clear();
					sentCount = 0;
				}
			}
		}


		public void Dispose()
		{
			Close();
		}

		public delegate void PacketEventHandler(object sender, PacketL4 packet);
		public delegate void ReinitializedEventHandler(object sender);
		public delegate void IdAckEventHandler(object sender, uint Id);
		public delegate void CredentialsEventHandler(object sender, ConnectionCredentialsEventArgs e);
	}
}
