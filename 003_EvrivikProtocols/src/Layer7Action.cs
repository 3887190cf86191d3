/*
 * Holds one step of an EvrivikAction: its kind, its progress state, its packet and settings, a
 * sent flag and a tick stamp. Each setter takes the parent's lock, so writes are serialized with
 * the parent's packet processing and acknowledgement handling.
 */
namespace Evrivik.Protocols {

    using System;


    /// <summary>
    /// One send or receive step of a EvrivikAction; it registers itself with its parent on
    /// construction and locks on the parent's sync root so both share one lock.
    /// </summary>
    public class Layer7Action {
        
        /// <summary>
        /// Defaults are state Waiting and type Send. The parent's MoveToNextSubAction and AckPacket
        /// move the state forward, and ProcessPacket may rewrite the type.
        /// </summary>
        private ActionState state = ActionState.Waiting;
        private EvrivikAction parent;
        private PacketL7 packet;
        private PacketSettings packetSettings;
        /// <summary>
        /// Zero until the parent starts the step and stamps it with Environment.TickCount.
        /// </summary>
        private long ticks = 0;
        /// <summary>
        /// Defaults to 15000, against the parent's 30000. No code in this class reads it.
        /// </summary>
        private long timeout = 15000;
        private bool packetSent;
        private Layer7ActionType type = Layer7ActionType.Send;

        public Layer7Action(EvrivikAction parent) {
            if (parent == null)
                throw new ArgumentNullException("parent");

            this.parent = parent;
            // Creating the object is enough to add it to the parent's step list, and the parent
            // ignores a second registration of the same instance.
            this.parent.AddAction(this);
        }

        public Layer7ActionType Type {
            get { return type; }
            set {
                lock (this.SyncRoot) {
                    this.type = value;
                }
            }
        }

        public ActionState State {
            get { return this.state; }
            set {
                lock (this.SyncRoot) {
                    this.state = value;
                }
            }
        }

        public long Timeout {
            get { return this.timeout; }
            set {
                lock (this.SyncRoot) {
                    this.timeout = value;
                }
            }
        }

        public long Ticks {
            get { return this.ticks; }
            set {
                lock (this.SyncRoot) {
                    this.ticks = value;
                }
            }
        }

        public PacketL7 Packet {
            get { return this.packet; }
            set {
                lock (this.SyncRoot) {
                    this.packet = value;
                }
            }
        }

        public PacketSettings PacketSettings {
            get { return this.packetSettings; }
            set {
                lock (this.SyncRoot) {
                    this.packetSettings = value;
                }
            }
        }

        public bool PacketSent {
            get { return this.packetSent; }
            set {
                lock (this.SyncRoot) {
                    this.packetSent = value;
                }
            }
        }

        public EvrivikAction Parent { get { return this.parent; } }
        /// <summary>
        /// Because this is the parent's lock, a setter called while the parent holds it, as in
        /// ProcessPacket, enters the same monitor again instead of blocking.
        /// </summary>
        public object SyncRoot { get { return this.parent.SyncRoot; } }

        /// <summary>
        /// CompletedAckWait is not counted, matching the parent's IsCompleted rule.
        /// </summary>
        public bool IsCompleted { 
            get { 
                lock (this.SyncRoot) {
                    return this.State == ActionState.CompletedOK || this.State == ActionState.CompletedError;
                }
            }
        }

        /// <summary>
        /// Only the state and the sent flag are reset. The type, packet, settings, ticks and
        /// timeout keep their values.
        /// </summary>
        public void Reset() {
            lock (this.SyncRoot) {
                this.state = ActionState.Waiting;
                this.packetSent = false;
            }
        }
    }
}
