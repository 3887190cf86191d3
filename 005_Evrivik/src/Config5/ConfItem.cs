/*
 * Describes one item type of a configuration definition: its identity, flags and the parameters
 * that make up its binary record, plus the envelope constants that ConfObject uses to read and
 * write records. AddParameter keeps four views of the parameters in step: declaration order, the
 * caption subset, lookup by Id and normalized default text. It also grows Size and sets
 * HasVarParameters as it goes. The visibility and range-check delegates are assigned internally
 * and called by ConfObject when it validates or tests parameters.
 */
using System;
using System.Collections.Generic;

using Evrivik.Classes;
using System.Globalization;

namespace Evrivik.Config5
{
    public class ConfItem : IObject
    {
        /// <summary>
        /// Byte widths of the envelope fields: a record is a 2-byte length, a 1-byte type, a 1-byte
        /// version and a 1-byte operation, then the payload, then a 2-byte CRC.
        /// </summary>
        public const int StructLenSize = 2;
        public const int StructTypeSize = 1;
        public const int StructVersionSize = 1;
        public const int StructOperationSize = 1;
        public const int CrcSize = 2;

        public const int StructLenOffset = 0;
        /// <summary>
        /// Offsets follow from the widths: length at 0, type at 2, version at 3, operation at 4.
        /// </summary>
        public const int StructTypeOffset = ConfItem.StructLenSize;
        public const int StructVersionOffset = ConfItem.StructLenSize + ConfItem.StructTypeSize;
        public const int StructOperationOffset = ConfItem.StructLenSize + ConfItem.StructTypeSize + ConfItem.StructVersionSize;

        /// <summary>
        /// The header is 5 bytes; the envelope adds the CRC, giving 7 bytes of overhead per record.
        /// </summary>
        public const UInt16 HeaderSize = ConfItem.StructLenSize + ConfItem.StructTypeSize + ConfItem.StructVersionSize + ConfItem.StructOperationSize;
        public const UInt16 EnvelopeSize = ConfItem.StructLenSize + ConfItem.StructTypeSize + ConfItem.StructVersionSize + ConfItem.StructOperationSize + ConfItem.CrcSize;

        /// <summary>
        /// The length field is 16 bits and counts the whole record, so the payload may hold at most
        /// 65535 - 7 = 65528 bytes.
        /// </summary>
        public const UInt32 MaxDataSize = UInt16.MaxValue - EnvelopeSize;

        private ConfSection section;

        private Int32 id;
        private String caption;
        private String name;

        private Int32 address;
        private Int32 iconId;
        private ConfItemSettings settings;
        private String description;

        /// <summary>
        /// Sum of AlignedSize over the parameters added so far. ConfObject.FromBinary compares it
        /// with StructLen minus the envelope to decide whether a record can be parsed with this
        /// item.
        /// </summary>
        private Int32 size;
        private List<ConfParameter> orderedParameters;
        private IdsList<string> visibilityConditions;
        private ConfObjectParameterTestDelegate visibilityTestDelegate;
        private IdsList<string> rangeCheckConditions;
        private ConfObjectParameterTestDelegate rangeCheckTestDelegate;
        private List<ConfParameter> captionParameters;
        /// <summary>
        /// Built with null as its default, which AddParameter relies on when it tests an Id for
        /// presence.
        /// </summary>
        private IdsList<ConfParameter> parameters;
        /// <summary>
        /// Normalized default text per parameter Id, built with String.Empty as its default.
        /// </summary>
        private IdsList<String> defaultValues;

        /// <summary>
        /// Set once any added parameter is variable-sized, which lets FromBinary parse records
        /// whose length differs from Size.
        /// </summary>
        private bool hasVarParameters = false;

        public ConfItem(ConfSection Section, Int32 Id, String Caption, String Name, Int32 Address, Int32 IconId, Int32 Settings, String Description)
            : this(Section)
        {
            this.id = Id;
            this.caption = Caption;
            this.name = Name;
            this.address = Address;
            this.iconId = IconId;
            // The raw integer is cast to the flags enum without checking, so unknown bits are
            // kept.
            this.settings = (ConfItemSettings)Settings;
            this.description = Description;
        }

        /// <summary>
        /// Starts with no parameters, Size 0 and empty collections; used on its own when the fields
        /// are filled through the setters.
        /// </summary>
        public ConfItem(ConfSection Section)
        {
            this.section = Section;
            this.hasVarParameters = false;
            this.orderedParameters = new List<ConfParameter>();
            this.captionParameters = new List<ConfParameter>();
            this.parameters = new IdsList<ConfParameter>(null);
            this.defaultValues = new IdsList<String>(String.Empty);
            this.visibilityConditions = new IdsList<String>(String.Empty);
            this.rangeCheckConditions = new IdsList<String>(String.Empty);
        }

        public ConfSection Section
        {
            get { return this.section; }
        }

        public Int32 Id
        {
            get { return this.id; }
            set { this.id = value; }
        }

        public String Caption
        {
            get { return this.caption; }
            set { this.caption = value; }
        }

        public String Name
        {
            get { return this.name; }
            set { this.name = value; }
        }

        public Int32 TypeId
        {
            get { return 602; }
        }

        public Int32 TypeIdEx
        {
            get { return 0; }
        }

        public Int32 ParentId
        {
            // Requires a non-null Section, whereas HasIdParameter returns false for a null one.
            get { return this.Section.Id; }
        }

        public Int32 Address
        {
            get { return this.address; }
            set { this.address = value; }
        }

        public Int32 IconId
        {
            get { return this.iconId; }
            set { this.iconId = value; }
        }

        public ConfItemSettings Settings
        {
            get { return this.settings; }
        }

        public Boolean IsObsolete
        {
            // Obsolete is a single flag bit; the setter sets or clears only that bit and keeps the
            // others.
            get { return (this.settings & ConfItemSettings.Obsolete) == ConfItemSettings.Obsolete; }
            set 
            {
                if(value)
                {
                    this.settings |= ConfItemSettings.Obsolete;
                }
                else
                {
                    this.settings &= ~ConfItemSettings.Obsolete;
                }
            }
        }

        public String Description
        {
            get { return this.description; }
            set { this.description = value; }
        }

        public Int32 Size
        {
            get { return this.size; }
        }

        public Boolean HasVarParameters
        {
            get { return this.hasVarParameters; }
        }

        /// <summary>
        /// Get an Item parameters in the order as defined in the XML Configuration File
        /// </summary>
        public List<ConfParameter> OrderedParameters
        {
            get { return orderedParameters; }
        }

        public List<ConfParameter> CaptionParameters
        {
            get { return this.captionParameters; }
        }

        public IdsList<ConfParameter> Parameters
        {
            get { return this.parameters; }
        }

        public IdsList<String> DefaultValues
        {
            get { return this.defaultValues; }
        }

        public ConfParameter IdParameter
        {
            // The Id parameter comes from the section rather than from this item's own parameters.
            get { return Section.IdParameter; }
        }

        public Boolean HasIdParameter
        {
            get { return Section != null && Section.HasIdParameter; }
        }

        public IdsList<string> VisibilityConditions
        {
            get { return this.visibilityConditions; }
        }

        public ConfObjectParameterTestDelegate VisibilityTestDelegate
        {
            get { return visibilityTestDelegate; }
            internal set { visibilityTestDelegate = value; }
        }

        public IdsList<string> RangeCheckConditions
        {
            get { return this.rangeCheckConditions; }
        }

        public ConfObjectParameterTestDelegate RangeCheckTestDelegate
        {
            get { return rangeCheckTestDelegate; }
            internal set { rangeCheckTestDelegate = value; }
        }
        /// <summary>
        /// Add a parameter to the list of ordered parameters
        /// </summary>
        public void AddParameter(ConfParameter Parameter, String DefaultValue)
        {
            // A parameter whose Id is already present is not added again, but its default value is
            // still normalized and overwrites the earlier one.
            if (Parameter == null)
            {
                throw new ArgumentNullException("Parameter is null.");
            }

            if (parameters[Parameter.Id] == null)
            {
                orderedParameters.Add(Parameter);

                if (Parameter.IsItemCaption)
                {
                    captionParameters.Add(Parameter);
                }

                parameters.Add(Parameter.Id, Parameter);

                if (Parameter.IsVar == true)
                {
                    hasVarParameters = true;
                }

                // Only new parameters grow Size, so a repeated Id is counted once.
                size += Parameter.AlignedSize;
            }

            if (String.IsNullOrEmpty(DefaultValue) == false)
            {
                // Only Float and Integer defaults are normalized; text for other types is stored
                // unchanged.
                switch (Parameter.Type)
                {
                    case ConfParameterType.Float:
                        try
                        {
                            // Parsed with the invariant culture but printed with the current one,
                            // so under a culture that uses a decimal comma "1.5" is stored as
                            // "1,5". Text that does not parse becomes empty.
                            DefaultValue = Double.Parse(DefaultValue, CultureInfo.InvariantCulture).ToString();
                        }
                        catch
                        {
                            DefaultValue = String.Empty;
                        }
                        break;

                    case ConfParameterType.Integer:
                        try
                        {
                            // The unsigned parse runs first so that values above Int64.MaxValue
                            // survive, and negatives fall through to the signed parse. For
                            // example, "-5" stays "-5", " 42 " becomes "42" and "abc" becomes
                            // empty.
                            DefaultValue = UInt64.Parse(DefaultValue, CultureInfo.InvariantCulture).ToString();
                        }
                        catch
                        {
                            try
                            {
                                DefaultValue = Int64.Parse(DefaultValue, CultureInfo.InvariantCulture).ToString();
                            }
                            catch
                            {
                                DefaultValue = String.Empty;
                            }
                        }
                        break;
                }
            }
            else if (DefaultValue == null)
            {
                // Null is stored as empty so the dictionary never holds null; an empty string
                // passes through the branch above unchanged.
                DefaultValue = String.Empty;
            }

            this.defaultValues[Parameter.Id] = DefaultValue;
        }

		public ConfParameter GetParameter(string name)
		{
			// Linear, case-insensitive match on Name; returns the first match in the list's
			// enumeration order, or null.
			foreach (ConfParameter param in this.Parameters)
			{
				if (String.Compare(param.Name, name, true) == 0)
					return param;
			}
			return null;
		}

		public void RemoveParameter(ConfParameter Parameter)
		{
			// Removes the parameter from the ordered, caption and Id views only; Size,
			// HasVarParameters and the stored default are not changed here.
			orderedParameters.Remove(Parameter);
			captionParameters.Remove(Parameter);
			parameters.Remove(Parameter.Id);
		}
	}
}
