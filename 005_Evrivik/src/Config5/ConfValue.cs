/*
 * Holds one configuration value for one parameter of a ConfObject, and keeps a double, an unsigned
 * 64-bit integer, a byte array, the encoded text and a "counted" value in step with each other.
 * Every public setter first rejects the shared Empty instance, rewrites the related
 * representations, then calls OnValueChanged, which recomputes the counted value before raising
 * ValueChanged. SetValue and CheckValue choose a setter from the input's runtime type and the
 * parameter type. Read and Write move the value to and from a BinaryBuffer using the parameter's
 * size and Converter. Validate runs the required, type-size, format-range and item-delegate checks
 * in that order.
 */
using System;
using System.Net;
using System.Globalization;
using System.Collections.Generic;
using Evrivik;
using Evrivik.Classes;
using Evrivik.Devices.SPLInterpreter;
using Evrivik.Encryption;

namespace Evrivik.Config5
{
    public class ConfValue
    {
        #region Fields
        /// <summary>
        /// Owning object, used to look up sibling values (the SPL type parameter) and the item's
        /// range-check delegate; null for Empty.
        /// </summary>
        private ConfObject @object;
        /// <summary>
        /// Describes type, size, format and encoding; a null parameter makes the value count as
        /// empty, so every setter throws.
        /// </summary>
        private ConfParameter parameter;
        /// <summary>
        /// Floating view of the value; zeroed whenever the value is binary data.
        /// </summary>
        private double value;
        /// <summary>
        /// Integer view; negative numbers are stored as their two's-complement bit pattern, so
        /// LongValue reads them back signed.
        /// </summary>
        private ulong uvalue;
        /// <summary>
        /// Raw bytes for Binary, VarBinary, IP and Mac parameters; set to null by the numeric
        /// setters.
        /// </summary>
        private byte[] data;
        /// <summary>
        /// Cached result of PrepareCountedValue, returned by GetValue for every type except IP and
        /// Mac with data.
        /// </summary>
        private object countedValue;
        /// <summary>
        /// Set to Reading or Writing only for the duration of Read or Write; the TextValue setter
        /// checks it to decide whether to encrypt.
        /// </summary>
        private ConfValueState state;
        private string textValue = string.Empty;
        #endregion

        #region Properties

        /// <summary>
        /// True for the shared Empty instance, for a value with no parameter, or for a parameter
        /// whose type is None.
        /// </summary>
        public bool IsEmpty { get { return this == Empty || parameter == null || parameter.Type == ConfParameterType.None; } }
        public ConfObject Object { get { return @object; } }
        public ConfParameter Parameter { get { return parameter; } }

        public long LongValue 
        {
            // Reinterprets the stored bits as signed, so a uvalue of 0xFFFFFFFFFFFFFFFD reads as
            // -3.
            get { return (long) ULongValue; }
            set { ULongValue = (ulong) value; }
        }
        /// <summary>
        /// Primary integer store; the Int, UInt and Long properties all read and write through it
        /// with plain casts.
        /// </summary>
        public UInt64 ULongValue
        {
            get { return uvalue; }
            set
            {
                CheckEmpty();
                uvalue = value;
                // Converting to double keeps every value below 2^53 exact; larger ones are rounded
                // in the floating view only.
                this.value = value;
                textValue = parameter.EncodeString(value);
                // Clears the binary view so that DataLength and Size no longer reflect bytes from
                // an earlier assignment.
                data = null;
                OnValueChanged();
            }
        }

        public int IntValue
        {
            get { return (int) ULongValue; }
            set { ULongValue = (ulong) value; }
        }

        public uint UIntValue
        {
            get { return (uint) ULongValue; }
            set { ULongValue = value; }
        }

        public double FloatValue
        {
            get { return value; }
            set
            {
                CheckEmpty();
                this.value = value;
                // Keeps uvalue consistent with the new double, using truncation and clamping.
                ConvertToULongValue();
                textValue = parameter.EncodeString(value);
                data = null;
                OnValueChanged();
            }
        }

        /// <summary>
        /// Derives uvalue from value by truncating toward zero and clamping to the signed 64-bit
        /// range. For example, -3.7 becomes -3 and is stored as 0xFFFFFFFFFFFFFFFD; 1e20 clamps to
        /// Int64.MaxValue; NaN and infinities give 0.
        /// </summary>
        private void ConvertToULongValue()
        {
            if (Double.IsNaN(value) || Double.IsInfinity(value)) uvalue = 0;
            else
            {
                double v = Math.Truncate(value);
                // The comparisons against Int64 limits are done in double, so anything at or
                // beyond them is clamped rather than passed to Convert.ToInt64, which would
                // overflow.
                if (v >= Int64.MaxValue) uvalue = (UInt64)Int64.MaxValue;
                else if (v <= Int64.MinValue) uvalue = unchecked((UInt64)Int64.MinValue);
                else uvalue = (UInt64)Convert.ToInt64(v);
            }
        }

        public string TextValue
        {
            // Never returns null, so callers can take Length and call Equals without checking.
            get { return textValue != null ? textValue : string.Empty; }
            set
            {
                CheckEmpty();
                // Plain text is encrypted only for password-formatted parameters, only outside
                // Read/Write (while reading, the buffer already holds the stored form), and only
                // when the text differs from what is already stored, so assigning the stored text
                // back does not encrypt it twice.
                if (parameter.Format.Contains(FormatTypes.KeyEvrivikPassword) && state == ConfValueState.None && !textValue.Equals(value))
                {
                    int n;
                    // The first argument of the password format key gives the length passed to
                    // UkiHash.Encrypt; if it is missing, not numeric, zero or negative, 16 is
                    // used.
                    try { n = Convert.ToInt32(parameter.Format[FormatTypes.KeyEvrivikPassword, 0]); if (n <= 0) n = 16; }
                    catch { n = 16; }
                    textValue = UkiHash.Encrypt(value, n);
                }
                else
                {
                    textValue = value;
                }
                // The stored text, possibly encrypted, is decoded through the parameter to refresh
                // the numeric or binary views.
                object v = parameter.DecodeString(textValue);
                if (Parameter.Type == ConfParameterType.Binary || Parameter.Type == ConfParameterType.VarBinary)
                {
                    this.value = 0;
                    uvalue = 0;
                    // Only a decoded byte array is kept; any other decoded object leaves Data
                    // null.
                    if (v is Array && v.GetType().GetElementType() == typeof(byte)) data = (byte[])v;
                    else data = null;
                }
                else
                {
                    data = null;
                    // Text that decodes to a number sets value and uvalue from it; text that
                    // decodes to anything else, or fails to convert, yields 0.
                    if (Utils.IsNumericType(v))
                    {
                        try { this.value = Convert.ToDouble(v); } catch { this.value = 0; }
                    }
                    else this.value = 0;
                    ConvertToULongValue();
                }
                OnValueChanged();
            }
        }

        /// <summary>
        /// Assigning bytes zeroes both numeric views and re-encodes the text from the bytes.
        /// </summary>
        public byte[] Data
        {
            get { return data; }
            set
            {
                CheckEmpty();
                data = value;
                this.value = 0;
                uvalue = 0;
                textValue = parameter.EncodeString(data);
                // When the parameter names a sibling SPL type parameter, the first four bytes are
                // also decoded into the numeric and text views, before ValueChanged is raised.
                if (Parameter.SPLDataTypeParameter != null) SPLValueUpdate();
                OnValueChanged();
            }
        }

        public int DataLength { get { return Data != null ? Data.Length : 0; } }

        /// <summary>
        /// Serialized length in bytes: variable types add a 4-byte length prefix (VarString "abc"
        /// gives 4 + 3 = 7), while fixed types use the parameter's aligned size. Empty values
        /// report 0.
        /// </summary>
        public int Size 
        {
            get
            {
                if (IsEmpty) return 0;
                switch (Parameter.Type)
                {
                    case ConfParameterType.VarString: return 4 + TextValue.Length;
                    case ConfParameterType.VarBinary: return 4 + DataLength;
                    default: return Parameter.AlignedSize;
                }
            }
        }
        #endregion

        #region Construction and destruction
        public ConfValue(ConfObject Object, ConfParameter Parameter)
        {
            @object = Object;
            parameter = Parameter;
        }
        
        /// <summary>
        /// Shared sentinel with no object and no parameter; every setter, Read and Write throw on
        /// it.
        /// </summary>
        public static ConfValue Empty = new ConfValue(null, null);
        #endregion

        #region Event definitions
        public delegate void ValueChangedDelegate(ConfValue Value);
        public event ValueChangedDelegate ValueChanged;
        #endregion

        #region Value change functions
        /// <summary>
        /// The counted value is rebuilt before handlers run, so a handler calling GetValue sees the
        /// new value.
        /// </summary>
        protected void OnValueChanged()
        {
            countedValue = PrepareCountedValue();
            if (ValueChanged != null) ValueChanged(this);
        }
        protected void CheckEmpty() { if (IsEmpty) throw new InvalidOperationException("Operation is not permitted on Empty configuration value"); }
        #endregion

        /// <summary>
        /// Reads the SPL data type from the sibling value named by SPLDataTypeParameter. It falls
        /// back to Implicit when there is no such parameter or owner object, when fewer than four
        /// data bytes exist, when the sibling is empty, or when reading it throws.
        /// </summary>
        public SPLValueType GetSPLValueType()
        {
            if (IsEmpty || Parameter.SPLDataTypeParameter == null || Object == null || DataLength < sizeof(Int32)) return SPLValueType.Implicit;
            ConfValue dval = Object.Values[Parameter.SPLDataTypeParameter.Id];
            if (dval.IsEmpty) return SPLValueType.Implicit;
            try { return (SPLValueType)dval.IntValue; }
            catch { return SPLValueType.Implicit; }
        }

        /// <summary>
        /// Reinterprets the first four bytes of Data according to the SPL type and refreshes
        /// uvalue, value, text and counted value. It raises no event of its own, because its
        /// caller, the Data setter, raises ValueChanged afterwards. Implicit leaves the views as
        /// the Data setter set them.
        /// </summary>
        internal void SPLValueUpdate()
        {
            SPLValueType type = GetSPLValueType();
            if (type == SPLValueType.Implicit) return;
            switch (type)
            {
                case SPLValueType.UInt32:
                    {
                        uvalue = parameter.Converter.ToUInt32(Data, 0);
                        value = uvalue;
                        textValue = parameter.EncodeString(uvalue);
                        countedValue = PrepareCountedValue();
                        break;
                    }
                case SPLValueType.Int32:
                    {
                        // The signed read is sign-extended into uvalue, so bytes holding -1 give
                        // 0xFFFFFFFFFFFFFFFF, and LongValue reads -1.
                        uvalue = (UInt64)parameter.Converter.ToInt32(Data, 0);
                        value = parameter.Converter.ToInt32(Data, 0);
                        textValue = parameter.EncodeString((Int32)uvalue);
                        countedValue = PrepareCountedValue();
                        break;
                    }
                case SPLValueType.Float32:
                    {
                        value = (double)parameter.Converter.ToSingle(Data, 0);
                        // A Float32 payload keeps its exact value in value and a truncated,
                        // clamped copy in uvalue.
                        ConvertToULongValue();
                        textValue = parameter.EncodeString(value);
                        countedValue = PrepareCountedValue();
                        break;
                    }
            }
        }

        #region Value types convertion functions
        /// <summary>
        /// Null or an empty string is replaced by the parameter's default text. Strings are decoded
        /// with the current SPL type, then routed to the setter that matches the parameter type, so
        /// the setter's side effects (encryption, ValueChanged) apply. Parameter types not listed
        /// in the switch ignore string input.
        /// </summary>
        public void SetValue(object value)
        {
            if (value == null || (value is string && (value as string).Length == 0)) value = Parameter.GetTypeDefaultTextValue();
            if (value is string)
            {
                object code = Parameter.DecodeString((string)value, GetSPLValueType());
                switch (Parameter.Type)
                {
                    // Convert.ToUInt64 throws OverflowException on a negative decoded number; the
                    // exception is not caught here.
                    case ConfParameterType.Integer: ULongValue = Convert.ToUInt64(code); break;
                    case ConfParameterType.Float: FloatValue = Convert.ToDouble(code); break;
                    case ConfParameterType.String:
                    case ConfParameterType.VarString:
                    case ConfParameterType.Custom: TextValue = Convert.ToString(code); break;
                    case ConfParameterType.Binary:
                    case ConfParameterType.VarBinary: Data = (byte[])(code); break;
                    case ConfParameterType.IP:
                        {
                            IPAddress ipAdr = System.Net.IPAddress.Parse(Convert.ToString(code));
                            Data = ipAdr.GetAddressBytes();
                            break;
                        }
                    case ConfParameterType.Mac:
                        {
                            // MAC text is accepted with or without dashes. For example,
                            // "00-1A-2B-3C-4D-5E" becomes "001A2B3C4D5E", whose 12 hex digits are
                            // parsed pairwise into 6 bytes.
                            string macString = Convert.ToString(code).Replace("-", "");
                            int macLength = macString.Length;
                            byte[] bytesArr = new byte[macLength /2];
                            for (int i = 0; i < macLength; i += 2)
                            {
                                bytesArr[i / 2] = Convert.ToByte(macString.Substring(i, 2),16);
                            }
                            Data = bytesArr;
                            break;
                        }
                }
            }
            else
            {
                // Integer types go through ULongValue, other numeric types through FloatValue, and
                // byte arrays through Data; anything else throws InvalidCastException.
                if (Utils.IsIntegerType(value)) ULongValue = Convert.ToUInt64(value);
                else if (Utils.IsNumericType(value)) FloatValue = Convert.ToDouble(value);
                else if (value is Array && value.GetType().GetElementType() == typeof(Byte)) Data = (Byte[])value;
                else throw new InvalidCastException("Invalid value Type = " + value.GetType().ToString());
            }
        }
        /// <summary>
        /// Runs the same decoding and conversions as SetValue, without storing anything, and
        /// reports whether they succeed. Any exception during decoding or conversion yields false
        /// instead of propagating.
        /// </summary>
        public bool CheckValue(object value)
        {
            if (value == null) value = Parameter.GetTypeDefaultTextValue();
            try
            {
                if (value is string)
                {
                    object code = Parameter.DecodeString((string)value, GetSPLValueType());
                    object dummy;
                    switch (Parameter.Type)
                    {
                        case ConfParameterType.Integer:
                            dummy = Convert.ToUInt64(code);
                            break;
                        case ConfParameterType.Float:
                            dummy = Convert.ToDouble(code);
                            break;
                        case ConfParameterType.String:
                        case ConfParameterType.VarString:
                            string text = Convert.ToString(code);
                            // For password-formatted strings, a null decode result means the text
                            // could not be decoded, so the value is rejected.
                            if (Parameter.Format[FormatTypes.KeyEvrivikPassword] != null && text == null) return false; // encryption error
                            break;
                        case ConfParameterType.Binary:
                        case ConfParameterType.VarBinary:
                            dummy = (byte[])(code);
                            break;
                    }
                    return true; 
                }
                else
                {
                    // The conversions are run only to see whether they throw; a non-numeric,
                    // non-byte-array object is rejected.
                    if (Utils.IsIntegerType(value)) Convert.ToUInt64(value);
                    else if (Utils.IsNumericType(value)) Convert.ToDouble(value);
                    else if (value is Array && value.GetType().GetElementType() == typeof(Byte)) return true;
                    else return false;
                    return true;
                }
            } catch { return false; }
        }

        /// <summary>
        /// Builds the value GetValue returns. Because &amp;&amp; binds tighter than ||, list-style
        /// integers are those with an Enum while not flagged as bits, or those whose format has a
        /// List or Enum key. They return a number typed by aligned size (1, 2 or 4 bytes give uint,
        /// 8 gives ulong, any other size gives long). All other values return their text.
        /// </summary>
        protected object PrepareCountedValue()
        {
            if (IsEmpty) return null;
            switch (Parameter.Type)
            {
                case ConfParameterType.Integer:
                    {
                        // if enum != 0, parameter may be integer or enum
                        if (Parameter.Enum != null && !Parameter.IsBits || (Parameter.Format.Contains(FormatTypes.KeyList) || Parameter.Format.Contains(FormatTypes.KeyEnum)))
                        {
                            switch (Parameter.AlignedSize)
                            {
                                case sizeof(byte):
                                case sizeof(ushort):
                                case sizeof(uint): return (uint)ULongValue;
                                case sizeof(UInt64): return ULongValue;
                                default: return LongValue;
                            }
                        }
                        else return TextValue;
                    }
                case ConfParameterType.String:
                case ConfParameterType.VarString:
                case ConfParameterType.Binary:
                case ConfParameterType.VarBinary:
                case ConfParameterType.Float:
                default:
                    return TextValue;
            }
        }


        /// <summary>
        /// IP and Mac values with data are formatted from the bytes on each call: IPAddress text
        /// for IP, and dash-separated uppercase hex pairs such as "00-1A-2B" for Mac. Everything
        /// else returns the cached counted value.
        /// </summary>
        public object GetValue()
        {
            if (this.Parameter != null)
            {
                if (this.Parameter.Type == ConfParameterType.IP && this.Data!= null)
                {
                    IPAddress ipAdd = new IPAddress(this.Data);
                    return ipAdd.ToString();
                }
                if (this.Parameter.Type == ConfParameterType.Mac  && this.Data != null)
                {
                    return BitConverter.ToString(this.Data);
                }
            }
            return countedValue;
        }

        #endregion

        /// <summary>
        /// Copies the value onto another owner object and shares the same parameter. The byte array
        /// is duplicated, so changes to one copy's bytes do not affect the other. The counted value
        /// is recomputed and no event is raised. The copy does not get the source's ValueChanged
        /// subscribers, only the handler given here.
        /// </summary>
        public ConfValue Clone(ConfObject destObject, ValueChangedDelegate valueChanged)
        {
            ConfValue v = new ConfValue(destObject, parameter);
            v.value = value;
            v.uvalue = uvalue;
            v.textValue = textValue;
            if (data != null)
            {
                v.data = new byte[data.Length];
                data.CopyTo(v.data, 0);
            }
            v.countedValue = v.PrepareCountedValue();
            if (valueChanged != null) v.ValueChanged += valueChanged;
            return v;
        }

        #region Validation
        /// <summary>
        /// Checks that the value fits the storage the parameter declares: integers against their
        /// aligned size, 4-byte floats against the float range (NaN is accepted), and strings or
        /// binaries against Parameter.Size. Any other type passes.
        /// </summary>
        protected bool CheckTypeRange(ConfigurationValidationInfo ValidationInfo)
        {
            if (IsEmpty) return true;
            bool result;
            switch (Parameter.Type)
            {
                case ConfParameterType.None: 
                    {
                        // StateInvalidParameter reports that the parameter has no type.
                        if (ValidationInfo != null) ValidationInfo.Set(Parameter, ConfigurationValidationInfo.StateInvalidParameter); // Parameter type is not Set
                        return false;
                    }
                case ConfParameterType.Integer:
                    {
                        switch (Parameter.AlignedSize)
                        {
                            case 1: 
                                {
                                    result = ULongValue >= 0 && ULongValue <= byte.MaxValue;
                                    if (!result && ValidationInfo != null) ValidationInfo.Set(Parameter, ConfigurationValidationInfo.StateRangeViolation, byte.MinValue, byte.MaxValue);
                                    break; 
                                }
                            case 2: 
                                {
                                    result = ULongValue >= 0 && ULongValue <= UInt16.MaxValue;
                                    if (!result && ValidationInfo != null) ValidationInfo.Set(Parameter, ConfigurationValidationInfo.StateRangeViolation, UInt16.MinValue, UInt16.MaxValue);
                                    break; 
                                }
                            case 4: 
                                {
                                    result = ULongValue >= 0 && ULongValue <= UInt32.MaxValue;
                                    if (!result && ValidationInfo != null) ValidationInfo.Set(Parameter, ConfigurationValidationInfo.StateRangeViolation, uint.MinValue, uint.MaxValue);
                                    break; 
                                }
                            case 8: 
                                {
                                    // An 8-byte slot holds any ulong, so no range test is needed.
                                    result = true; 
                                    break; 
                                }
                            default: 
                                {
                                    result = false;
                                    if (ValidationInfo != null) ValidationInfo.Set(Parameter, ConfigurationValidationInfo.StateUnknownError); // Unsupported conf value size
                                    break; 
                                }
                        }
                        return result;
                    }
                case ConfParameterType.Float:
                    {
                        switch (Parameter.AlignedSize)
                        {
                            case 4: 
                                {
                                    result = Double.IsNaN(FloatValue) || (FloatValue >= float.MinValue && FloatValue <= float.MaxValue);
                                    if (!result && ValidationInfo != null) ValidationInfo.Set(Parameter, ConfigurationValidationInfo.StateRangeViolation, float.MinValue, float.MaxValue);
                                    break; 
                                }
                            case 8: 
                                {
                                    result = true; 
                                    break; 
                                }
                            default: 
                                {
                                    result = false;
                                    if (ValidationInfo != null) ValidationInfo.Set(Parameter, ConfigurationValidationInfo.StateUnknownError); // Unsupported configuration value size
                                    break; 
                                }
                        }
                        return result;
                    }
                case ConfParameterType.String:
                    {
                        result = TextValue.Length <= this.Parameter.Size;
                        if (!result && ValidationInfo != null) ValidationInfo.Set(Parameter, ConfigurationValidationInfo.StateRangeViolation, 0, Parameter.Size);
                        return result;
                    }
                case ConfParameterType.Binary:
                    {
                        result = DataLength <= Parameter.Size;
                        if (!result && ValidationInfo != null) ValidationInfo.Set(Parameter, ConfigurationValidationInfo.StateRangeViolation, 0, Parameter.Size);
                        return result;
                    }
            }
            return true;
        }
        /// <summary>
        /// Parses one min/max pair from the format. Float parameters compare as double; the other
        /// types compare as decimal, which represents every ulong exactly. If either bound does not
        /// parse, the check passes and both bounds are reported as zero. Strings and binaries
        /// compare their lengths, not their contents.
        /// </summary>
        protected bool CheckRange(string strmin, string strmax, out object min, out object max)
        {
            if (IsEmpty) { min = decimal.Zero; max = decimal.Zero; return true; }
            try 
            { 
                if (this.Parameter.Type == ConfParameterType.Float)
                {
                    min = Convert.ToDouble(strmin, CultureInfo.InvariantCulture);
                    max = Convert.ToDouble(strmax, CultureInfo.InvariantCulture);
                }
                else // Can be specially encoded strings
                {
                    min = Convert.ToDecimal(strmin, CultureInfo.InvariantCulture);
                    max = Convert.ToDecimal(strmax, CultureInfo.InvariantCulture);
                }
            }catch { min = decimal.Zero; max = decimal.Zero; return true; }
            switch (Parameter.Type)
            {
                // uvalue is compared as unsigned, so a negative integer stored as its bit pattern
                // compares as a very large number.
                case ConfParameterType.Integer: return (decimal)ULongValue >= (decimal)min && (decimal)ULongValue <= (decimal)max;
                case ConfParameterType.Float: return FloatValue >= (double)min && FloatValue <= (double)max;
                case ConfParameterType.String:
                case ConfParameterType.VarString: return (decimal)TextValue.Length >= (decimal)min && (decimal)TextValue.Length <= (decimal)max;
                case ConfParameterType.Binary:
                case ConfParameterType.VarBinary: return (decimal)DataLength >= (decimal)min && (decimal)DataLength <= (decimal)max;
            }
            return true;
        }

        /// <summary>
        /// The range format is a flat list of bounds read in pairs, and the value must satisfy
        /// every pair. For example, ["0","10","20","30"] needs 0..10 and 20..30. A trailing
        /// unpaired entry is ignored, because the loop stops at Count - 1. The first failing pair
        /// is reported and stops the loop.
        /// </summary>
        protected bool CheckRange(ConfigurationValidationInfo ValidationInfo)
        {
            if (IsEmpty) return true;
            List<string> range = Parameter.Format[FormatTypes.KeyRange];
            if (range == null) return true;
            for (int i = 0; i < range.Count - 1; i += 2)
            {
                string strmin = range[i]; string strmax = range[i + 1];
                object min, max;
                if (!CheckRange(strmin, strmax, out min, out max))
                {
                    if(ValidationInfo != null) ValidationInfo.Set(Parameter, ConfigurationValidationInfo.StateRangeViolation, min, max); // Value does not pass the test: Range required: min..max 
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Defers to the owning item's RangeCheckTestDelegate. The check is skipped (passes) when
        /// there is no owner, item or delegate, or when the object's VisibilityTest returns true
        /// for this parameter. An exception thrown by the delegate also counts as a pass.
        /// </summary>
        protected bool CheckExtendedRange(ConfigurationValidationInfo ValidationInfo)
        {
            if (IsEmpty || Object == null || Object.Item == null || Object.Item.RangeCheckTestDelegate == null) return true;
            if (Object.VisibilityTest(Parameter)) return true;
            try
            {
                bool result = Object.Item.RangeCheckTestDelegate(Object, Parameter);
                if (!result && ValidationInfo != null) ValidationInfo.Set(Parameter, ConfigurationValidationInfo.StateRangeViolation); // Value does not pass the test
                return result;
            } catch { return true; }
        }

        /// <summary>
        /// Only string and binary parameters can fail the required check, and only when their
        /// length is zero; required numeric values always pass.
        /// </summary>
        protected bool CheckRequired(ConfigurationValidationInfo ValidationInfo)
        {
            if (IsEmpty) return true;
            if (Parameter.IsRequired)
            {
                switch (Parameter.Type)
                {
                    case ConfParameterType.String:
                    case ConfParameterType.VarString: 
                        {
                            if (TextValue.Length <= 0 && ValidationInfo != null) ValidationInfo.Set(Parameter, ConfigurationValidationInfo.StateRequired); // Required parameter is not set
                            return TextValue.Length > 0; 
                        }
                    case ConfParameterType.Binary:
                    case ConfParameterType.VarBinary: 
                        {
                            if (DataLength <= 0 && ValidationInfo != null) ValidationInfo.Set(Parameter, ConfigurationValidationInfo.StateRequired); // Required parameter is not set
                            return DataLength > 0; 
                        }
                }
                return true;
            }
            else return true;
        }

        /// <summary>
        /// Short-circuits, so only the first failing check writes into ValidationInfo, and the
        /// later checks do not run.
        /// </summary>
        public bool Validate(ConfigurationValidationInfo ValidationInfo)
        {
            return CheckRequired(ValidationInfo) && CheckTypeRange(ValidationInfo) && CheckRange(ValidationInfo) && CheckExtendedRange(ValidationInfo);
        }
        #endregion

        #region Reading / writing
        /// <summary>
        /// Serializes at a fixed offset. IP and Mac values use the fixed-size binary layout. The
        /// Writing state is cleared in finally, even if the buffer throws.
        /// </summary>
        public void Write(BinaryBuffer Buffer, long offset)
        {
            if (Buffer == null) throw new ArgumentNullException("Buffer");
            CheckEmpty();
            try
            {
                state = ConfValueState.Writing;
                switch (Parameter.Type)
                {
                    case ConfParameterType.Integer:
                        WriteInteger(Buffer, offset);
                        break;
                    case ConfParameterType.Float:
                        WriteFloat(Buffer, offset);
                        break;
                    case ConfParameterType.String:
                        WriteString(Buffer, offset);
                        break;
                    case ConfParameterType.VarString:
                        WriteVarString(Buffer, offset);
                        break;
                    case ConfParameterType.Binary:
                        WriteBinary(Buffer, offset);
                        break;
                    case ConfParameterType.VarBinary:
                        WriteVarBinary(Buffer, offset);
                        break;
                    case ConfParameterType.IP:
                        WriteBinary(Buffer, offset);
                        break;
                    case ConfParameterType.Mac:
                        WriteBinary(Buffer, offset);
                        break;
                }
            }
            finally { state = ConfValueState.None; }
        }
        protected void WriteInteger(BinaryBuffer Buffer, long offset)
        {
            // The storage width comes from Parameter.Size: above 4 writes 8 bytes, above 2 writes
            // 4, above 1 writes 2, otherwise 1. Narrow widths keep only the low-order bits of the
            // value.
            if (this.Parameter.Size > 4) Buffer.SetUInt64(offset, this.ULongValue, Parameter.Converter);
            else if (this.Parameter.Size > 2) Buffer.SetUInt32(offset, (UInt32)this.LongValue, Parameter.Converter);
            else if (this.Parameter.Size > 1) Buffer.SetUInt16(offset, (UInt16)this.LongValue, Parameter.Converter);
            else Buffer.SetByte(offset, (byte)this.LongValue);
        }
        protected void WriteFloat(BinaryBuffer Buffer, long offset)
        {
            // NaN is written explicitly in both widths; other doubles are narrowed to float for
            // slots of 4 bytes or less.
            if (this.Parameter.Size > 4) Buffer.SetDouble(offset, Double.IsNaN(FloatValue) ? Double.NaN : FloatValue, Parameter.Converter);
            else Buffer.SetSingle(offset, Double.IsNaN(FloatValue) ? float.NaN : (float)FloatValue, Parameter.Converter);
        }
        protected void WriteString(BinaryBuffer Buffer, long offset)
        {
            Buffer.SetString(offset, this.TextValue, Parameter.Size);
        }
        protected void WriteVarString(BinaryBuffer Buffer, long offset)
        {
            Buffer.SetVarString(offset, this.TextValue, Parameter.Converter);
        }
        protected void WriteBinary(BinaryBuffer Buffer, long offset)
        {
            // Writes at most Parameter.Size bytes and pads the rest with zeros. For example, 3
            // data bytes into a 6-byte slot write 3 bytes and fill 3; 10 bytes into a 6-byte slot
            // write only the first 6.
            int len = Math.Max(0, Math.Min(this.DataLength, Parameter.Size));
            Buffer.SetBlock(offset, this.Data, 0, len);
            Buffer.FillBlock(offset + len, Parameter.Size - len, 0);
        }
        protected void WriteVarBinary(BinaryBuffer Buffer, long offset)
        {
            Buffer.SetVarBlock(offset, Data, 0, DataLength, Parameter.Converter);
        }

        /// <summary>
        /// Returns the offset just past the field, so callers can read consecutive values. Reading
        /// runs through the normal setters, so ValueChanged fires. The Reading state stops the
        /// TextValue setter from encrypting text that is already in stored form.
        /// </summary>
        public long Read(BinaryBuffer Buffer, long offset)
        {
            if (Buffer == null) throw new ArgumentNullException("Buffer");
            CheckEmpty();
            try
            {
                state = ConfValueState.Reading;
                switch (Parameter.Type)
                {
                    case ConfParameterType.Integer:
                        return ReadInteger(Buffer, offset);
                    case ConfParameterType.Float:
                        return ReadFloat(Buffer, offset);
                    case ConfParameterType.String:
                        return ReadString(Buffer, offset);
                    case ConfParameterType.VarString:
                        return ReadVarString(Buffer, offset);
                    case ConfParameterType.Binary:
                        return ReadBinary(Buffer, offset);
                    case ConfParameterType.VarBinary:
                        return ReadVarBinary(Buffer, offset);
                    case ConfParameterType.IP:
                        return ReadBinary(Buffer, offset);
                    case ConfParameterType.Mac:
                        return ReadBinary(Buffer, offset);
                    default: return offset;
                }
            }
            finally { state = ConfValueState.None; }
        }
        /// <summary>
        /// Uses the same Size thresholds as WriteInteger and advances by the bytes actually read.
        /// For example, a Size of 3 reads 4 bytes and returns offset + 4.
        /// </summary>
        protected long ReadInteger(BinaryBuffer Buffer, long offset)
        {
            if (this.Parameter.Size > 4)
            {
                this.ULongValue = Buffer.GetUInt64(offset, Parameter.Converter);
                return offset + 8;
            }
            else if (this.Parameter.Size > 2)
            {
                this.ULongValue = Buffer.GetUInt32(offset, Parameter.Converter);
                return offset + 4;
            }
            else if (this.Parameter.Size > 1)
            {
                this.ULongValue = Buffer.GetUInt16(offset, Parameter.Converter);
                return offset + 2;
            }
            else
            {
                this.ULongValue = Buffer.GetByte(offset);
                return offset + 1;
            }
        }
        protected long ReadFloat(BinaryBuffer Buffer, long offset)
        {
            if (this.Parameter.Size > 4)
            {
                FloatValue = Buffer.GetDouble(offset, Parameter.Converter);
                return offset + 8;
            }
            FloatValue = Buffer.GetSingle(offset, Parameter.Converter);
            return offset + 4;
        }
        protected long ReadString(BinaryBuffer Buffer, long offset)
        {
            this.TextValue = Buffer.GetString(offset, Parameter.Size);
            return offset + Parameter.Size;
        }
        protected long ReadVarString(BinaryBuffer Buffer, long offset)
        {
            string temp = Buffer.GetVarString(offset, Parameter.Converter);
            this.TextValue = temp;
            // Advances by the 4-byte length prefix plus the string length, which matches Size when
            // the string has one byte per character.
            return offset + 4 + temp.Length;
        }
        protected long ReadBinary(BinaryBuffer Buffer, long offset)
        {
            // Fixed blocks always consume Parameter.Size bytes. Going through the Data setter also
            // triggers the SPL update when the parameter has one.
            this.Data = Buffer.GetBlock(offset, this.Parameter.Size);
            return offset + Parameter.Size;
        }
        protected long ReadVarBinary(BinaryBuffer Buffer, long offset)
        {
            this.Data = Buffer.GetVarBlock(offset, Parameter.Converter);
            return offset + 4 + Data.Length;
        }
        #endregion

        /// <summary>
        /// Returns the stored text, so password values show in their encrypted form.
        /// </summary>
        public override string ToString()
        {
            return TextValue;
        }
    }
}
