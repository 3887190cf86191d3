/*
 * Holds one binary configuration record: a header of length, type, version and operation byte,
 * then a payload, then a CRC16. FromBinary reads a record, and when the definition has an item
 * whose address and size fit, it splits the payload into one ConfValue per parameter; otherwise
 * the payload stays as raw bytes in data and the object is marked unknown. ToBinary writes the
 * header, the payload and a freshly computed CRC. ResetBuffer reruns ToBinary into a private
 * buffer after header, item or value changes, which also refreshes StructLen and CRC16. Setting
 * Item builds default values and auto numbers, and Validate with CheckKey tests values against
 * their parameters and against the other objects of the same section.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Evrivik.Classes;

namespace Evrivik.Config5
{
    public class ConfObject : IComparable
    {
        /// <summary>
        /// Bit 0 of StructOperation, with inverted sense: the object is active while the bit is
        /// clear.
        /// </summary>
        private const Int32 Bit_IsActive = 0x00000001;

        private UInt16 structLen = 0;
        private Byte structType = 0;
        private Byte structVersion = 0;
        private Byte structOperation = 0;
        private Byte[] data = null;
        private UInt16 crc16 = 0;
        /// <summary>
        /// Starts Invalid. FromBinary sets a Parsed state and the Item setter a UserSet state, each
        /// either OK (values held per parameter) or Unknown (no item, or raw data only).
        /// </summary>
        private ConfObjectState state = ConfObjectState.Invalid;

        private Configuration configuration;
        private ConfItem item;

        public IdsList<ConfValue> values = new IdsList<ConfValue>(ConfValue.Empty);

        /// <summary>
        /// Private serialized copy of the record, refilled by ResetBuffer and FromBinary.
        /// </summary>
        private BinaryBuffer buffer = new BinaryBuffer();

        public ConfObject(Configuration Configuration)
        {
            this.configuration = Configuration;
        }

        public Boolean IsValid
        {
            get { return this.state != ConfObjectState.Invalid; }
        }

        public Boolean IsHeaderEditable
        {
            // Header fields can only be changed by hand on unknown objects; for known ones
            // SetEnvelope derives them from the item.
            get { return this.IsUnknown; }
        }

        public Boolean IsParsed
        {
            get { return this.state == ConfObjectState.ParsedOK || this.state == ConfObjectState.ParsedUnknown; }
        }

        public Boolean IsUserSet
        {
            get { return this.state == ConfObjectState.UserSetOK || this.state == ConfObjectState.UserSetUknown; }
        }

        public Boolean IsOK
        {
            get { return this.state == ConfObjectState.ParsedOK || this.state == ConfObjectState.UserSetOK; }
        }

        public Boolean IsUnknown
        {
            get { return this.state == ConfObjectState.ParsedUnknown || this.state == ConfObjectState.UserSetUknown; }
        }

        public Boolean IsSystemObject
        {
            get
            {
                return this.StructType == ConfDefinition.StructTypeConfiguration ||
                    this.StructType == ConfDefinition.StructTypeTemplate ||
                    this.StructType == ConfDefinition.StructTypeCustomData;
            }
        }

        public IdsList<ConfValue> Values
        {
            get { return this.values; }
        }

        public Int32 Index
        {
            // Linear search in the owning configuration's object list; -1 when there is no
            // configuration.
            get { return configuration != null ? configuration.Objects.IndexOf(this) : -1; }
        }

        public UInt16 StructLen
        {
            get { return structLen; }
            set 
            {
                // The assignment is silently ignored when the header is not editable.
                if(this.IsHeaderEditable == true)
                {
                    structLen = value;
                    ResetBuffer();
                } 
            }
        }

        public Byte StructType
        {
            get { return structType; }
            set 
            {
                if (this.IsHeaderEditable == true)
                {
                    structType = value;
                    ResetBuffer();
                }
            }
        }

        public Byte StructVersion
        {
            get { return structVersion; }
            set
            {
                if (this.IsHeaderEditable == true)
                {
                    structVersion = value;
                    ResetBuffer();
                }
            }
        }

        public Byte StructOperation
        {
            get { return structOperation; }
            // Unlike the other header fields this byte can always be set, which is what lets
            // IsActive work on known objects.
            set
            {
                structOperation = value;
            }
        }

        public UInt32 Id
        {
            get
            {
                // Throws when the item has no Id parameter, so check HasId first; the value is
                // read as unsigned.
                if(this.HasId == true)
                {
                    return this.Values[this.Item.IdParameter.Id].UIntValue;
                }
                else
                {
                    throw new InvalidOperationException("No Id parameter !");
                }
            }
        }

        public Boolean HasId
        {
            get
            {
                return this.Item != null && this.Item.HasIdParameter == true;
            }
        }

        public Byte[] Data
        {
            get { return data; }
        }

        public UInt16 CRC16
        {
            get { return crc16; }
        }

        public Configuration Configuration
        {
            get { return configuration; }
            set 
            {
                // Moves the object between configurations and keeps their object lists in step:
                // the old configuration drops it and the new one adds it. Moving is only allowed
                // between configurations with the same Definition, and assigning the same instance
                // returns early so the object is not added twice.
                if (configuration == value)
                {
                    return;
                }

                if (configuration != null && value != null && configuration.Definition != value.Definition)
                {
                    throw new ArgumentException("Configuration of ConfObject can not be changed");
                }

                if (configuration != null)
                {
                    configuration.RemoveObject(this);
                }

                configuration = value;

                if (configuration != null)
                {
                    configuration.AddObject(this);
                }
            }
        }

        public ConfItem Item
        {
            get { return this.item; }
            set 
            {
                // Only a real change rebuilds anything; reassigning the same item keeps the
                // current values.
                if (this.item != value)
                {
                    this.item = value;                    
                    // Values are rebuilt from scratch in parameter order, each starting at the
                    // item's default or the type default.
                    this.values.Clear();

                    if(this.item != null)
                    {
                        foreach(ConfParameter Parameter in this.item.OrderedParameters)
                        {
                            this.values.Add(Parameter.Id, this.CreateNewValue(Parameter));

                            // An auto-number integer takes the first number, counting up from the
                            // one in its format (0 if that is not a valid UInt32), that no object
                            // of the section already holds. The scan restarts after each hit:
                            // starting at 1 with objects holding 2 and 1, 1 hits, then 2 hits,
                            // then 3 is free. A non-null Configuration is required here.
                            if (Parameter.Type == ConfParameterType.Integer && Parameter.Format.Contains(FormatTypes.KeyAutoNumber) == true)
                            {
                                UInt32 nextAutoNumber;
                                if (UInt32.TryParse(Parameter.Format[FormatTypes.KeyAutoNumber, 0], out nextAutoNumber) == false)
                                {
                                    nextAutoNumber = 0;
                                }

                                UInt32 testAutoNumber = nextAutoNumber;

                                Boolean autoNumberSearching = false;
                                while (autoNumberSearching == false)
                                {
                                    autoNumberSearching = true;

                                    List<ConfObject> objects = this.Configuration.ObjectsBySection(Parameter.Section.Id);
                                    if (objects != null)
                                    {
                                        foreach (ConfObject Object in objects)
                                        {
                                            if (testAutoNumber == Object.Values[Parameter.Id].UIntValue)
                                            {
                                                autoNumberSearching = false;
                                                testAutoNumber++;
                                                break;
                                            }
                                        }
                                    }
                                }

                                this.values[Parameter.Id].UIntValue = testAutoNumber;
                            }
                        }
                        this.state = ConfObjectState.UserSetOK;
                    }
                    else
                    {
                        // A null item leaves the object unknown, so SetEnvelope then resets the
                        // header to an empty envelope.
                        this.state = ConfObjectState.UserSetUknown;
                    }

                    this.SetEnvelope();
                    this.ResetBuffer();
                }
            }
        }

        public Boolean HasCaption
        {
            get
            {
                return this.Item != null && this.Item.CaptionParameters.Count > 0;
            }
        }

        public String Caption
        {
            get 
            {
                if (this.Item != null)
                {
                    if (this.Item.CaptionParameters.Count > 0)
                    {
                        // The caption is the text of every caption parameter joined by single
                        // spaces. Without caption parameters it is the item's caption, and without
                        // an item it shows the struct type and version.
                        StringBuilder CaptionBuilder = new StringBuilder(this.Values[this.Item.CaptionParameters[0].Id].TextValue);
                        for (Int32 i = 1; i < this.Item.CaptionParameters.Count; i++)
                        {
                            CaptionBuilder.Append(" " + this.Values[this.Item.CaptionParameters[i].Id].TextValue);
                        }
                        return CaptionBuilder.ToString();
                    }
                    return this.Item.Caption;
                }
                else
                {
                    return String.Format("Type: {0} Version: {1}", this.StructType, this.StructVersion);
                }
            }
            set 
            {
                // Editable only when there is exactly one caption parameter; otherwise the
                // assignment is ignored.
                if (this.CaptionEdit == true)
                {
                    this.Values[this.Item.CaptionParameters[0].Id].TextValue = value;
                }
            }
        }

        public Boolean CaptionEdit
        {
            get
            {
                return this.Item != null && this.Item.CaptionParameters.Count == 1;
            }
        }

        public Boolean IsActive
        {
            get { return (this.StructOperation & Bit_IsActive) == 0; }
            set 
            {
                if (value == true)
                {
                    this.StructOperation = (Byte)(this.StructOperation & ~Bit_IsActive);
                }
                else
                {
                    this.StructOperation = (Byte)(this.StructOperation | Bit_IsActive);
                }
            }
        }

        protected void ValueChanged(ConfValue Value)
        {
            // Attached to every value this object creates, so any value change re-serializes the
            // record.
            this.ResetBuffer();
        }

        protected ConfValue CreateNewValue(ConfParameter Parameter)
        {
            // Initializes the value to the item's default text if CheckValue accepts it, otherwise
            // to the parameter type's default. Errors during this step are swallowed and leave the
            // value as ConfValue constructed it; with no item, no initialization happens.
            ConfValue value = new ConfValue(this, Parameter);
            try
            {
                // Initialize value to the Item's proposed default value if defined and valid
                if (this.Item != null && value.CheckValue(this.Item.DefaultValues[Parameter.Id]) == true)
                {
                    value.SetValue(this.Item.DefaultValues[Parameter.Id]);
                }
                // Otherwise initialize it to an appropriate default value for the parameter type
                else if (this.Item != null)
                {
                    value.SetValue(Parameter.GetTypeDefaultTextValue());
                }
            }
            catch
            {
                
            }
            value.ValueChanged += new ConfValue.ValueChangedDelegate(this.ValueChanged);
            return value;
        }

        public Boolean Validate(ConfigurationValidationInfo ValidationInfo)
        {
            // Walks the parameters in order and stops at the first failure, filling ValidationInfo
            // when one is given. A Group parameter decides whether the grouped parameters after it
            // are checked. With a hidden group G followed by grouped P and ungrouped Q, P is
            // skipped, while Q resets the flag and is checked. Objects without an item report only
            // IsValid.
            if (this.Item == null)
            {
                return this.IsValid;
            }

            Boolean GroupValidForDependantParameters = true;
            foreach (ConfParameter parameter in this.Item.OrderedParameters)
            {
                // VisibilityTest returns true for a hidden parameter, hence the negation.
                Boolean parameterVisible = !VisibilityTest(parameter);

                // check if group is a subgroup of a visible group
                if (parameter.Type == ConfParameterType.Group)
                {
                    GroupValidForDependantParameters = parameterVisible;
                }
                else
                {
                    // check if ungrouped parameter
                    if (!parameter.IsGrouped)
                    {
                        GroupValidForDependantParameters = true;
                    }

                    if (parameterVisible)
                    {
                        // check if grouped parameter within visible group else skip parameter / not visible
                        if (!parameter.IsGrouped || GroupValidForDependantParameters)
                        {
                            // Check validity of Value against Parameter inner constraints
                            if (this.Values[parameter.Id].Validate(ValidationInfo) == false)
                            {
                                if (ValidationInfo != null)
                                {
                                    ValidationInfo.Object = this;
                                }

                                return false;
                            }

                            // Check uniqueness constraints (keys)
                            if (this.CheckKey(parameter) == false)
                            {
                                if (ValidationInfo != null)
                                {
                                    ValidationInfo.Set(this, parameter, ConfigurationValidationInfo.StateKeyViolation);

                                    // The names of the key parameters are attached as arguments of
                                    // the violation.
                                    List<String> keys = parameter.Format[FormatTypes.KeyKey];
                                    if (keys != null)
                                    {
                                        ValidationInfo.Arguments = keys.ToArray();
                                    }
                                }

                                return false;
                            }
                        }
                    }
                }
            }

            return true;
        }

        protected String[] GetValues(List<Int32> ParamIds)
        {
            // Empty values map to String.Empty, so two empty values compare equal in
            // CompareValues.
            String[]  items = new String[ParamIds.Count];

            for(Int32 i = 0; i < ParamIds.Count; i++)
            {
                if(this.Values[ParamIds[i]].IsEmpty == true)
                {
                    items[i] = String.Empty;
                }
                else
                {
                    items[i] = this.Values[ParamIds[i]].TextValue;
                }
            }
            return items;
        }

        protected Boolean CompareValues(String[] array1, String[] array2)
        {
            // Element-wise ordinal comparison: the same array or two null references are equal,
            // while a single null or a length mismatch is not.
            if (array1 == array2)
            {
                return true;
            }

            if (array1 == null || array2 == null)
            {
                return false;
            }

            if (array1.Length != array2.Length)
            {
                return false;
            }

            for (Int32 i = 0; i < array1.Length; i++)
            {
                if (String.Equals(array1[i], array2[i]) == false)
                {
                    return false;
                }
            }

            return true;
        }

        protected Boolean CheckKey(ConfParameter Parameter)
        {
            // A key is the parameter itself plus every other parameter named in its KeyKey format
            // entry; names are matched case-insensitively and unknown names are ignored. The check
            // fails if any other object of the section has the same text for all of them, so with
            // keys Name and Zone a clash needs both texts to match. Parameters without KeyKey
            // always pass; a Configuration is required.
            List<String> keys = Parameter.Format[FormatTypes.KeyKey];
            if (keys == null)
            {
                return true;
            }

            List<Int32> paramIds = new List<Int32>();
            paramIds.Add(Parameter.Id);
            foreach (String key in keys)
            {
                if (String.Compare(key, Parameter.Name, true) != 0)
                {
                    ConfParameter param = this.Item.GetParameter(key);
                    if (param != null)
                    {
                        paramIds.Add(param.Id);
                    }
                }
            }

            String[] values1 = GetValues(paramIds);
            List<ConfObject> objects = this.Configuration.ObjectsBySection(Parameter.Section.Id);

            if (objects != null)
            {
                foreach (ConfObject Object in objects)
                {
                    if (Object != this)
                    {
                        String[] values2 = Object.GetValues(paramIds);
                        if (CompareValues(values1, values2) == true)
                        {
                            return false;
                        }
                    }
                }
            }

            return true;
        }

        protected void SetEnvelope()
        {
            // Unknown objects get an empty envelope: length 7 and every other header field 0.
            // Known ones get length = sum of value sizes + 7 (values of 4 and 2 bytes give 13),
            // with the type taken from the section address and the version from the item address,
            // both cut to a byte.
            if (this.IsUnknown == true)
            {
                this.structLen = ConfItem.EnvelopeSize;
                this.structType = 0;
                this.structVersion = 0;
                this.structOperation = 0;
                this.crc16 = 0;
                return;
            }

            Int64 size = 0;

            foreach (ConfParameter param in this.item.OrderedParameters)
            {
                size += this.values[param.Id].Size;
            }

            // Checked before the envelope is added so the 16-bit length cannot wrap.
            if (size > ConfItem.MaxDataSize)
            {
                throw new System.InvalidOperationException("Item size greater than UInt16.MaxValue");
            }

            size += ConfItem.EnvelopeSize;

            this.structLen = (UInt16)size;
            this.structType = (Byte)this.item.Section.Address;
            this.structVersion = (Byte)this.item.Address;
            this.structOperation = 0;
            this.crc16 = 0;
        }

        protected void ResetBuffer()
        {
            // Rebuilds the private buffer through ToBinary, which also updates StructLen and
            // CRC16. Any error is swallowed and can leave the buffer partly written.
            try
            {
                this.buffer.Clear();
                this.ToBinary(this.buffer);
            }
            catch
            {

            }
        }

        public Evrivik.Classes.Enum GetChildEnum(ConfParameter parameter)
        {
            if (parameter == null || parameter.Type != ConfParameterType.Integer || parameter.Enum == null)
            {
                return null;
            }

            ConfValue value = this.Values[parameter.Id];
            if (value == null || value.IsEmpty == true)
            {
                return null;
            }

            // The low 32 bits of the stored value index the enum's values, and the chosen entry's
            // child enum is returned.
            return parameter.Enum.Values[(Int32)(value.LongValue & 0x00000000ffffffffL)].ChildEnum;
        }

        public String GetTextValue(Int32 ParameterId)
        {
            if (this.Item == null)
            {
                return String.Empty;
            }

            ConfParameter parameter = this.Item.Parameters[ParameterId];
            if (parameter == null)
            {
                return String.Empty;
            }

            // Three cases: an integer child of another parameter shows the caption from the
            // parent's child enum; a list-formatted integer in a valid configuration shows its
            // enum caption or combo key; anything else shows its plain text.
            if (parameter.ParentParameter != null && parameter.Type == ConfParameterType.Integer)
            {
                Evrivik.Classes.Enum parentEnum = this.GetChildEnum(parameter.ParentParameter);
                if (parentEnum != null)
                {
                    return parentEnum.Values[this.Values[parameter.Id].IntValue].Caption;
                }

                return this.Values[parameter.Id].TextValue;
            }
            else if (this.Configuration != null && this.Configuration.IsValid == true && parameter.Format.Contains(FormatTypes.KeyList) && parameter.Type == ConfParameterType.Integer)
            {
                if (parameter.Enum != null && parameter.Enum.Values.Exists(this.Values[parameter.Id].IntValue) == true)
                {
                    return parameter.Enum.Values[this.Values[parameter.Id].IntValue].Caption;
                }

                UInt32 value = this.Values[parameter.Id].UIntValue;
                foreach (Object obj in this.Configuration.GetComboItemList(parameter.Format[FormatTypes.KeyList]))
                {
                    if (obj is System.Collections.DictionaryEntry)
                    {
                        System.Collections.DictionaryEntry entry = (System.Collections.DictionaryEntry)obj;
                        // The boxed Equals only matches entry values that are UInt32 with the same
                        // number; with no match, the number itself is returned.
                        if (entry.Value.Equals(value))
                        {
                            return entry.Key.ToString();
                        }
                    }
                }

                return value.ToString();
            }
            else
            {
                return this.Values[parameter.Id].TextValue;
            }
        }

        public Int64 FromBinary(BinaryBuffer buffer, Int64 offset)
        {
            // Replaces the object's content with the record at offset and returns the offset just
            // after its CRC. A parameter-by-parameter parse happens only when an item is found and
            // either its Size equals StructLen - 7 or it has variable parameters (Size 10 with
            // StructLen 17 qualifies). Otherwise StructLen - 7 raw bytes go to data and the object
            // becomes ParsedUnknown.
            this.values.Clear();
            this.buffer.Clear();
            this.item = null;

            Int64 startOffset = offset;

            this.structLen = buffer.GetUInt16(offset);
            // Below 7 the payload length would be negative.
            if (this.structLen < ConfItem.EnvelopeSize)
            {
                throw new InvalidConfigurationException("StructLen cannot be less than EnvelopeSize");
            }
            offset += ConfItem.StructLenSize;
            this.structType = buffer.GetByte(offset);
            offset += ConfItem.StructTypeSize;
            this.structVersion = buffer.GetByte(offset);
            offset += ConfItem.StructVersionSize;
            this.structOperation = buffer.GetByte(offset);
            offset += ConfItem.StructOperationSize;


            if (this.StructType == ConfDefinition.StructTypeConfiguration)
            {
                this.item = null;
            }
            else
            {
			    // Looks the item up by the type and version bytes, which requires Configuration
			    // and its Definition.
			    this.item = this.Configuration.Definition.FindItemByAddress(this.structType, this.structVersion);
            }

			if (this.item != null)
			{
                if (this.item.Size == this.structLen - ConfItem.EnvelopeSize || this.item.HasVarParameters)
                {
                    List<ConfParameter> parametersSPL = new List<ConfParameter>();
                    foreach (ConfParameter parameter in this.Item.OrderedParameters)
                    {
                        ConfValue value = new ConfValue(this, parameter);
                        offset = value.Read(buffer, offset);
                        value.ValueChanged += new ConfValue.ValueChangedDelegate(this.ValueChanged);
                        this.values.Add(parameter.Id, value);

                        if (parameter.SPLDataTypeParameter != null)
                        {
                            parametersSPL.Add(parameter);
                        }
                    }

                    // The SPL updates run only after the loop, so every value of the record exists
                    // when they are applied.
                    foreach (ConfParameter parameterSPL in parametersSPL)
                    {
                        if (this.Values[parameterSPL.Id].IsEmpty == false)
                        {
                            this.Values[parameterSPL.Id].SPLValueUpdate();
                        }
                    }

                    this.state = ConfObjectState.ParsedOK;
                }
                else
                {
                    this.data = buffer.GetBlock(offset, this.structLen - ConfItem.EnvelopeSize);
                    offset += this.data.Length;
                    this.state = ConfObjectState.ParsedUnknown;
                }
			}
			else
			{
                this.data = buffer.GetBlock(offset, this.structLen - ConfItem.EnvelopeSize);
                offset += this.data.Length;
                this.state = ConfObjectState.ParsedUnknown;
			}

            this.crc16 = buffer.GetUInt16(offset);
            offset += ConfItem.CrcSize;

            // Copies the record's bytes, as read, into the private buffer.
            buffer.WriteTo(this.buffer, startOffset, (Int32)(offset - startOffset), 0);

            if(this.crc16 == 0)
            {
                // A stored CRC of 0 is replaced by one computed over the record without its CRC
                // field, that is StructLen - 2 bytes.
                this.crc16 = Evrivik.CRC.CRC16.Get(buffer, startOffset, this.structLen - ConfItem.CrcSize);
            }
            return offset;
        }

        public void ToBinary(BinaryBuffer buffer)
        {
            // Appends the record at the end of buffer. The length field is written first as a
            // placeholder and patched once the payload size is known, and the CRC is computed
            // after that patch, over header and payload, then appended. Raw data is written as is;
            // otherwise an item is required, and empty values are replaced by fresh defaults that
            // are stored back into the object.
            Int64 startOffset = buffer.Size;

            buffer.SetUInt16(buffer.Size, this.StructLen);
            buffer.SetByte(buffer.Size, this.StructType);
            buffer.SetByte(buffer.Size, this.StructVersion);
            buffer.SetByte(buffer.Size, this.StructOperation);

			if (this.data != null)
            {
				buffer.SetBlock(buffer.Size, this.data);
            }
			else
            {
                foreach (ConfParameter parameter in this.item.OrderedParameters)
                {
					ConfValue value = this.values[parameter.Id];
					if (value.IsEmpty == true)
					{
						value = this.CreateNewValue(parameter);
						this.values[parameter.Id] = value;
					}
					value.Write(buffer, buffer.Size);
                }
			}
			UInt32 sizeWithoutCrc = (UInt32)(buffer.Size - startOffset);
			// 0xFFFD keeps header, payload and the 2-byte CRC within 65535; for example, 11 bytes
			// written give StructLen 13.
			if (sizeWithoutCrc > 0xFFFD) // 0xFFFF - 2 (crc16)
            {
                throw new System.InvalidOperationException("Item size greater than UInt16.MaxValue");
			}
			else
			{
			     this.structLen = (UInt16)(sizeWithoutCrc + ConfItem.CrcSize); // +crc16
					buffer.SetUInt16(startOffset, this.structLen);
            }

            this.crc16 = Evrivik.CRC.CRC16.Get(buffer, startOffset, buffer.Size - startOffset);
            buffer.SetUInt16(buffer.Size, this.CRC16);
        }

		public ConfObject Clone()
		{
			return this.Clone(this.Configuration);
		}

        public ConfObject Clone(Configuration Config)
        {
            // Clones honor auto numbers by default.
            return this.Clone(Config, true);
        }

        public ConfObject Clone(Configuration Config, Boolean honorAutoNumber)
        {
            // Copies the object into Config and adds it there, so Config must not be null. Setting
            // Item first gives the clone default values and fresh auto numbers in Config; the
            // header, raw data (deep-copied), CRC and state are then copied over. Each non-empty
            // source value is added as a copy, except that with honorAutoNumber an auto-number
            // integer keeps the number just allocated for the clone.
            ConfObject clone = new ConfObject(Config);
            clone.Item = this.item;
            clone.structLen = this.structLen;
            clone.structType = this.structType;
            clone.structVersion = this.structVersion;
            clone.structOperation = this.structOperation;
            if (this.data != null)
            {
                clone.data = new Byte[this.data.LongLength];
                this.data.CopyTo(clone.data, 0);
            }
            clone.crc16 = this.crc16;
            clone.state = this.state;

            foreach (ConfValue value in this.values)
            {
                if (value.IsEmpty == false)
                {
                    if (value.Parameter.Type == ConfParameterType.Integer && value.Parameter.Format.Contains(FormatTypes.KeyAutoNumber) == true && honorAutoNumber)
                    {
                        ConfValue autoNumberValue = value.Clone(clone, this.ValueChanged);
                        autoNumberValue.UIntValue = clone.Values[value.Parameter.Id].UIntValue;
                        clone.values.Add(value.Parameter.Id, autoNumberValue);
                    }
                    else
                    {
                        clone.values.Add(value.Parameter.Id, value.Clone(clone, this.ValueChanged));
                    }
                }
            }

            clone.ResetBuffer();
            Config.AddObject(clone);

            return clone;
        }

        public Boolean ConvertTo(ConfItem Item)
        {
            // A known object keeps its values and just takes the new item. An unknown one with raw
            // data is reparsed with the new item's parameters and becomes ParsedOK. Returns false
            // when there is no raw data or reading fails, in which case the values may already be
            // cleared. On success the version byte follows the new item's address, the type byte
            // is kept, and raw data is dropped.
            if (this.IsOK == true)
            {
                this.item = Item;
            }
            else if (this.data != null)
            {
                try
                {
                    // Reuses the private buffer's converter so values are read the same way as the
                    // rest of the record.
                    BinaryBuffer buffer = new BinaryBuffer(this.data, this.buffer.Converter);
                    Int64 offset = 0;

                    this.values.Clear();
                    foreach (ConfParameter parameter in Item.OrderedParameters)
                    {
                        ConfValue value = new ConfValue(this, parameter);
                        offset = value.Read(buffer, offset);
                        value.ValueChanged += new ConfValue.ValueChangedDelegate(this.ValueChanged);
                        this.values.Add(parameter.Id, value);
                    }

                    this.state = ConfObjectState.ParsedOK;
                    this.item = Item;
                }
                catch
                {
                    return false;
                }
            }
            else
            {
                return false;
            }

            this.structVersion = (Byte)Item.Address;
            this.data = null;

            this.ResetBuffer();
            return true;
        }

        public Boolean VisibilityTest(ConfParameter Parameter)
        {
            // Returns true when the parameter is hidden; with no item, no delegate or a throwing
            // delegate, the parameter counts as visible.
            if (this.Item == null || this.Item.VisibilityTestDelegate == null)
            {
                return false;
            }

            try
            {
                return this.Item.VisibilityTestDelegate(this, Parameter);
            }
            catch
            {
                return false;
            }
        }

        public Boolean RangeCheckTest(ConfParameter Parameter)
        {
            // Passes, returning true, when there is no item, no delegate or the delegate throws.
            if (this.Item == null || this.Item.RangeCheckTestDelegate == null)
            {
                return true;
            }

            try
            {
                return this.Item.RangeCheckTestDelegate(this, Parameter);
            }
            catch
            {
                return true;
            }
        }

        #region IComparable Members

        public Int32 CompareTo(object obj)
        {
            // Orders by Caption with a culture-sensitive compare, then by Id when both objects
            // have one. Anything that is not a ConfObject, null included, throws.
            if (obj is ConfObject)
            {
                ConfObject Object2 = (ConfObject)obj;

                Int32 compare = this.Caption.CompareTo(Object2.Caption);
                if (compare == 0 && this.HasId == true && Object2.HasId == true)
                {
                    compare = this.Id.CompareTo(Object2.Id);
                }
                return compare;
            }

            throw new ArgumentException("Object is not the same type as this instance.");
        }

        #endregion
    }
}
