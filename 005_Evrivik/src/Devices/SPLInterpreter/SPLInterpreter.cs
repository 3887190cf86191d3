/*
 * Decodes binary snapshots of a script interpreter and its registers from BinaryBuffer objects
 * into plain state objects. InterpreterState reads a 22-byte record into an event queue state and
 * one action state, whose T field holds the condition bits as an SPLActionTState. SPLRegister is
 * the base of the register records: SetBinary sends a null buffer to Clear and any other buffer to
 * the SetBinaryInternal override, which reads the record at an offset and sets IsValid, or clears
 * itself when the buffer is too short. CreateRegister maps a RegisterType to one of the four
 * concrete register classes.
 */
using System;
using Evrivik.Classes;

namespace Evrivik.Devices.SPLInterpreter
{
    /// <summary>
    /// Represents single Action state.
    /// </summary>
    public class SPLActionState
    {
        private int id;
        public int Id
        {
            get { return id; }
            set { id = value; }
        }

        private bool running;
        public bool Running
        {
            get { return running; }
            set { running = value; }
        }

        /// <summary>
        /// Decoded from a single byte, so a decoded PC lies in 0 to 255.
        /// </summary>
        private int pc;
        public int PC
        {
            get { return pc; }
            set { pc = value; }
        }

        private uint runTick;
        public uint RunTick
        {
            get { return runTick; }
            set { runTick = value; }
        }

        /// <summary>
        /// A full decode stores a new SPLActionTState here rather than updating the old one.
        /// </summary>
        private SPLActionTState t;
        public SPLActionTState T
        {
            get { return t; }
            set { t = value; }
        }

        private int debug;
        public int Debug
        {
            get { return debug; }
            set { debug = value; }
        }

        private int @break;
        public int Break
        {
            get { return @break; }
            set { @break = value; }
        }
    }

    /// <summary>
    /// Represents single EventQueue state.
    /// </summary>
    public class EventQueueState
    {
        /// <summary>
        /// Count comes from one byte, and Overflow is true for any nonzero overflow byte.
        /// </summary>
        private int count;
        public int Count
        {
            get { return count; }
            set { count = value; }
        }

        private bool overflow;
        public bool Overflow
        {
            get { return overflow; }
            set { overflow = value; }
        }
    }

    /// <summary>
    /// Represents Script Interpreter state.
    /// </summary>
    public class InterpreterState
    {
        /// <summary>
        /// Byte layout: event count 0, overflow 1, action id 2-3, running 4, PC 5, run tick 6-9, T
        /// 10-17, condition level 18, or level 19, debug 20, break 21; the 2 event bytes plus the
        /// 20 action bytes make the 22-byte record.
        /// </summary>
        public const int StateRecordSize = 22;
        public const int EventRecordSize = 2;
        public const int ActionRecordSize = 20;

        private const int SizeEventCount = 1;
        private const int SizeEventOverflow = 1;
        private const int SizeActionId = 2;
        private const int SizeActionRunning = 1;
        private const int SizeActionPC = 1;
        private const int SizeActionRunTick = 4;
        private const int SizeActionT = 8;
        private const int SizeActionCondLevel = 1;
        private const int SizeActionOrLevel = 1;
        private const int SizeActionDebug = 1;
        private const int SizeActionBreak = 1;

        /// <summary>
        /// Each offset is the previous offset plus the previous size, so changing one size shifts
        /// every later field; the last field must still end within StateRecordSize, which is the
        /// only length SetBinary checks before reading the action fields.
        /// </summary>
        private const int OffsetEventCount = 0;
        private const int OffsetEventOverflow = OffsetEventCount + SizeEventCount;
        private const int OffsetActionId = OffsetEventOverflow + SizeEventOverflow;
        private const int OffsetActionRunning = OffsetActionId + SizeActionId;
        private const int OffsetActionPC = OffsetActionRunning + SizeActionRunning;
        private const int OffsetActionRunTick = OffsetActionPC + SizeActionPC;
        private const int OffsetActionT = OffsetActionRunTick + SizeActionRunTick;
        private const int OffsetActionCondLevel = OffsetActionT + SizeActionT;
        private const int OffsetActionOrLevel = OffsetActionCondLevel + SizeActionCondLevel;
        private const int OffsetActionDebug = OffsetActionOrLevel + SizeActionOrLevel;
        private const int OffsetActionBreak = OffsetActionDebug + SizeActionDebug;

        private EventQueueState eventQueue = new EventQueueState();
        public EventQueueState EventQueue
        {
            get { return eventQueue; }
        }

        private SPLActionState action = new SPLActionState();
        public SPLActionState Action
        {
            get { return action; }
        }

        /// <summary>
        /// Passing null leaves both parts as fresh default objects.
        /// </summary>
        public InterpreterState()
            : this(null)
        {
        }

        public InterpreterState(BinaryBuffer buffer)
        {
            this.SetBinary(buffer);
        }

        public void SetBinary(BinaryBuffer buffer)
        {
            if (buffer != null)
            {
                // A buffer of 2 to 21 bytes updates only the event queue and leaves the action
                // state as it was; one shorter than 2 bytes changes nothing.
                if (buffer.Size >= InterpreterState.EventRecordSize)
                {
                    eventQueue.Count = buffer[InterpreterState.OffsetEventCount];
                    eventQueue.Overflow = (buffer[InterpreterState.OffsetEventOverflow] > 0);
                }

                if (buffer.Size >= InterpreterState.StateRecordSize)
                {
                    action.Id = buffer.GetInt16(InterpreterState.OffsetActionId);
                    action.Running = (buffer[InterpreterState.OffsetActionRunning] > 0);
                    action.PC = buffer[InterpreterState.OffsetActionPC];
                    action.RunTick = buffer.GetUInt32(InterpreterState.OffsetActionRunTick);
                    // Bytes 10-17 become the T array, paired with the condition level from byte 18
                    // and the or level from byte 19.
                    action.T = new SPLActionTState(buffer.GetBlock(InterpreterState.OffsetActionT, InterpreterState.SizeActionT), buffer[InterpreterState.OffsetActionCondLevel], buffer[InterpreterState.OffsetActionOrLevel]);
                    action.Debug = buffer[InterpreterState.OffsetActionDebug];
                    action.Break = buffer[InterpreterState.OffsetActionBreak];
                }
            }
            else
            {
                // Reset state
                eventQueue = new EventQueueState();
                // Null swaps in new objects instead of resetting the existing ones, so references
                // taken earlier from EventQueue or Action keep their old values, whereas a
                // non-null buffer updates those same objects in place.
                action = new SPLActionState();
            }
        }
    }

    /// <summary>
    /// ALR register class.
    /// </summary>
    public class RegisterALR : SPLRegister
    {
        /// <summary>
        /// Layout: index byte at 0, active flag at 1, alarm time as a uint32 at 2-5.
        /// </summary>
        public const int RecordSize = 6;

        private const int SizeActive = 1; // boolean
        private const int SizeDateTime = 4; // uint32

        private const int OffsetActive = SizeIndex;
        private const int OffsetDateTime = OffsetActive + SizeActive;

        /// <summary>
        /// Goes through the SPLRegister null-buffer path, where Clear(true) runs this class's
        /// override, so a new register starts invalid with Index -1, inactive and at the maximum
        /// Evrivik time.
        /// </summary>
        public RegisterALR()
        {
        }

        public RegisterALR(BinaryBuffer buffer)
            : base(buffer)
        {
        }

        private bool active;
        public bool Active
        {
            get { return active; }
            set { active = value; }
        }

        private DateTime datetime;
        public DateTime DateTime
        {
            get { return datetime; }
            set { datetime = value; }
        }

        public override int BinarySize
        {
            get { return RegisterALR.RecordSize; }
        }

        protected override void SetBinaryInternal(BinaryBuffer buffer, int offset)
        {
            base.SetBinaryInternal(buffer, offset);

            if (buffer.Size >= offset + RegisterALR.RecordSize)
            {
                // The index comes from the first byte of the record at offset.
                this.Index = (int)buffer[offset];
                this.active = (buffer[offset + RegisterALR.OffsetActive] > 0);
                // The uint32 is turned into a DateTime by Evrivik.Utils.EvrivikTimeToDateTime,
                // which defines its encoding.
                this.datetime = Evrivik.Utils.EvrivikTimeToDateTime(buffer.GetUInt32(offset + RegisterALR.OffsetDateTime));
                this.IsValid = true;
            }
            else
            {
                // A record that does not fit in the buffer clears everything, index included, so
                // Index becomes -1.
                this.Clear(true);
            }
        }

        protected override void Clear(bool clearIndex)
        {
            base.Clear(clearIndex);

            this.active = false;
            // A cleared alarm time is the maximum Evrivik time rather than a DateTime default.
            this.datetime = Evrivik.Utils.MaxEvrivikDateTime;
        }

        public override string ToString()
        {
            // An invalid register prints as an empty string rather than as the cleared maximum
            // time.
            if (this.IsValid)
            {
                return this.DateTime.ToString();
            }
            else
            {
                return string.Empty;
            }
        }
    }

    /// <summary>
    /// CNT register class.
    /// </summary>
    public class RegisterCNT : RegisterValue
    {
        /// <summary>
        /// Adds nothing to RegisterValue; CreateRegister returns it for RegisterType.CNT.
        /// </summary>
        public RegisterCNT()
        {
        }

        public RegisterCNT(BinaryBuffer buffer)
            : base(buffer)
        {
        }
    }

    /// <summary>
    /// CTC register class.
    /// </summary>
    public class RegisterCTC : SPLRegister
    {
        /// <summary>
        /// Layout: index byte at 0, timeout as a uint32 at 1-4.
        /// </summary>
        public const int RecordSize = 5;

        private const int SizeTimeout = 4; // uint32

        private const int OffsetTimeout = SizeIndex;

        public RegisterCTC()
        {
        }

        public RegisterCTC(BinaryBuffer buffer)
            : base(buffer)
        {
        }

        private uint timeout;
        public uint Timeout
        {
            get { return timeout; }
            set { timeout = value; }
        }

        public override int BinarySize
        {
            get { return RegisterCTC.RecordSize; }
        }

        protected override void SetBinaryInternal(BinaryBuffer buffer, int offset)
        {
            base.SetBinaryInternal(buffer, offset);

            if (buffer.Size >= offset + RegisterCTC.RecordSize)
            {
                this.Index = (int)buffer[offset];
                this.timeout = buffer.GetUInt32(offset + RegisterCTC.OffsetTimeout);
                this.IsValid = true;
            }
            else
            {
                this.Clear(true);
            }
        }

        protected override void Clear(bool clearIndex)
        {
            base.Clear(clearIndex);
            // A cleared timeout is 0.
            this.timeout = uint.MinValue;
        }

        public override string ToString()
        {
            // Formats as seconds whether or not the register is valid, so a cleared register shows
            // the formatted value 0.
            return Evrivik.Utils.TimeoutToString(Evrivik.Utils.TimeoutType.Seconds, this.Timeout);
        }
    }

    /// <summary>
    /// Simple value register class.
    /// </summary>
    public class RegisterValue : SPLRegister
    {
        /// <summary>
        /// Layout: index byte at 0, a 4-byte value at 1-4, and at 5 the SPLValueType byte that
        /// tells how those 4 bytes are read.
        /// </summary>
        public const int RecordSize = 6;

        private const int SizeValue = 4; // uint32, int32, float32
        private const int SizeType = 1; // SPLValueType

        private const int OffsetValue = SizeIndex;
        private const int OffsetType = OffsetValue + SizeValue;

        public RegisterValue()
        {
        }
        public RegisterValue(BinaryBuffer buffer)
            : base(buffer)
        {
        }

        /// <summary>
        /// Holds a boxed uint, int or double depending on which setter stored it, or null after
        /// Clear; a Float32 read is widened to double on the way in.
        /// </summary>
        private object value;
        public object Value
        {
            get { return this.value; }
        }
        public uint UIntValue
        {
            // Each getter converts whatever is stored with Convert, so reading across types
            // follows its rules: a stored 3.7 read through IntValue gives 4, a stored -1 read
            // through UIntValue throws OverflowException, and null reads as 0.
            get { return Convert.ToUInt32(this.Value); }
            set { this.value = value; }
        }
        public int IntValue
        {
            get { return Convert.ToInt32(this.Value); }
            set { this.value = value; }
        }
        public double FloatValue
        {
            get { return Convert.ToDouble(this.Value); }
            set { this.value = value; }
        }

        /// <summary>
        /// Static and shared by all instances; with it, 1.5 prints as 1.5000.
        /// </summary>
        public static string FloatFormat = "0.0000";

        private SPLValueType type;
        public SPLValueType Type
        {
            get { return type; }
            set { type = value; }
        }

        public override int BinarySize
        {
            get { return RegisterValue.RecordSize; }
        }

        protected override void SetBinaryInternal(BinaryBuffer buffer, int offset)
        {
            base.SetBinaryInternal(buffer, offset);

            if (buffer.Size >= offset + RegisterValue.RecordSize)
            {
                this.Index = (int)buffer[offset];

                try
                {
                    // The type byte is read first because it decides which of the three readers
                    // interprets the 4 value bytes.
                    this.type = (SPLValueType)buffer[offset + RegisterValue.OffsetType];

                    switch (this.Type)
                    {
                        case SPLValueType.UInt32:
                            this.UIntValue = buffer.GetUInt32(offset + RegisterValue.OffsetValue);
                            this.IsValid = true;
                            break;

                        case SPLValueType.Int32:
                            this.IntValue = buffer.GetInt32(offset + RegisterValue.OffsetValue);
                            this.IsValid = true;
                            break;

                        case SPLValueType.Float32:
                            this.FloatValue = buffer.GetSingle(offset + RegisterValue.OffsetValue);
                            this.IsValid = true;
                            break;

                        default:
                            // An unknown type byte keeps the index but marks the register invalid
                            // with no value.
                            this.Clear(false);
                            break;
                    }
                }
                catch
                {
                    // A failure while reading is handled like an unknown type: index kept,
                    // register invalid.
                    this.Clear(false);
                }
            }
            else
            {
                this.Clear(true);
            }
        }

        protected override void Clear(bool clearIndex)
        {
            base.Clear(clearIndex);

            this.value = null;
            this.type = SPLValueType.Implicit;
        }

        public override string ToString()
        {
            // A cleared register has type Implicit and prints as an empty string.
            switch (this.Type)
            {
                case SPLValueType.UInt32:
                    return this.UIntValue.ToString();

                case SPLValueType.Int32:
                    return this.IntValue.ToString();

                case SPLValueType.Float32:
                    return this.FloatValue.ToString(RegisterValue.FloatFormat);

                default:
                    return string.Empty;
            }
        }
    }

    /// <summary>
    /// W register class.
    /// </summary>
    public class RegisterW : RegisterValue
    {
        public RegisterW()
        {
        }

        /// <summary>
        /// Adds nothing to RegisterValue; CreateRegister returns it for RegisterType.W.
        /// </summary>
        public RegisterW(BinaryBuffer buffer)
            : base(buffer)
        {
        }
    }

    /// <summary>
    /// Script action software T state object.
    /// Used for condition/or state evaluation.
    /// </summary>
    public class SPLActionTState
    {
        public const int MaxOrLevel = 8;
        public const int MaxCondLevel = 8;

        /// <summary>
        /// One byte per condition level, 8 in all; within a byte, bit n holds the state of or-level
        /// n, which gives the 8 or-levels.
        /// </summary>
        private byte[] t = new byte[SPLActionTState.MaxCondLevel];
        public byte[] T
        {
            get { return this.t; }
            set
            {
                // Setting always allocates a new 8-byte array, copying at most 8 bytes and leaving
                // the rest zero, and null gives all zeros; the getter returns that array itself,
                // not a copy.
                this.t = new byte[SPLActionTState.MaxCondLevel];
                if (value != null)
                {
                    Array.Copy(value, this.t, Math.Min(this.t.Length, value.Length));
                }
            }
        }
        public byte this[int index]
        {
            get { return this.t[index]; }
        }
        public bool this[int condIndex, int orIndex]
        {
            // Tests bit orIndex of the condition byte: with byte 2 equal to 0x05, [2,0] and [2,2]
            // are true and [2,1] is false; or-levels of 8 or more read false, and a condIndex
            // outside 0-7 throws IndexOutOfRangeException.
            get { return ((this[condIndex] & (1 << orIndex)) == (1 << orIndex)); }
        }

        private int condLevel;
        public int CondLevel
        {
            get { return this.condLevel; }
            set { this.condLevel = value; }
        }
        private int orLevel;
        public int OrLevel
        {
            get { return this.orLevel; }
            set { this.orLevel = value; }
        }

        public bool Actual
        {
            // Reads the bit at the stored condition and or levels, so a condition level outside
            // 0-7 makes it throw.
            get { return this[CondLevel, OrLevel]; }
        }

        public SPLActionTState(byte[] T, int condLevel, int orLevel)
        {
            this.T = T;
            this.condLevel = condLevel;
            this.orLevel = orLevel;
        }
    }

    /// <summary>
    /// Base script register class
    /// </summary>
    public class SPLRegister
    {
        /// <summary>
        /// Every register record starts with a one-byte index, so subclass field offsets begin at
        /// SizeIndex.
        /// </summary>
        protected const int SizeIndex = sizeof(byte); // 1 byte(s)
        protected const int OffsetIndex = 0;

        public SPLRegister()
            : this(null)
        {
        }

        public SPLRegister(BinaryBuffer buffer)
        {
            this.SetBinary(buffer, 0);
        }

        /// <summary>
        /// Only ALR, CNT, CTC and W are mapped; any other register type throws
        /// NotImplementedException.
        /// </summary>
        public static SPLRegister CreateRegister(RegisterType type)
        {
            switch (type)
            {
                case RegisterType.ALR:
                    return new RegisterALR();

                case RegisterType.CNT:
                    return new RegisterCNT();

                case RegisterType.CTC:
                    return new RegisterCTC();

                case RegisterType.W:
                    return new RegisterW();

                default:
                    throw new NotImplementedException(string.Format("Method cannot create class for register {0}.", type));
            }
        }

        /// <summary>
        /// Decoding entry point; subclasses change behaviour through SetBinaryInternal and Clear,
        /// not through this method.
        /// </summary>
        public void SetBinary(BinaryBuffer buffer, int offset)
        {
            if (buffer != null)
            {
                this.SetBinaryInternal(buffer, offset);
            }
            else
            {
                this.Clear(true);
            }
        }

        /// <summary>
        /// The base reads nothing, so a plain SPLRegister given a buffer leaves IsValid and Index
        /// unchanged.
        /// </summary>
        protected virtual void SetBinaryInternal(BinaryBuffer buffer, int offset)
        {
        }

        private bool isValid = false;
        public bool IsValid
        {
            get { return this.isValid; }
            protected set { this.isValid = value; }
        }

        private int index;
        public int Index
        {
            get { return this.index; }
            set { this.index = value; }
        }

        public virtual int BinarySize
        {
            get { return SPLRegister.SizeIndex; }
        }

        protected virtual void Clear(bool clearIndex)
        {
            this.isValid = false;

            if (clearIndex)
            {
                // -1 marks a register that has no index.
                this.index = -1;
            }
        }
    }
}
