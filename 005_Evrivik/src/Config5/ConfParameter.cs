/*
 * Describes one configuration parameter that belongs to a ConfSection and converts its values
 * between display text and typed objects. Type, size, enumeration and a Format object decide each
 * conversion. EncodeString turns a value into text, and DecodeString turns text back into a
 * number, string or byte array. The DecodeString overload that takes an SPL type instead produces
 * byte arrays in the byte order chosen by the BigEndian flag. Bit flags in settings hold
 * visibility, editability and similar switches, and assigning a Format can change some of them.
 * The enumeration is resolved through the owning section's definition, so the section must be set
 * before EnumId.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Evrivik.Conversion;
using Evrivik.Classes;
using Format = Evrivik.Classes.Formats.Format;
using Evrivik.Encoding;
using Evrivik.Devices.SPLInterpreter;

namespace Evrivik.Config5
{
	///<summary>Predstavuje vlastnost konfiguracneho prvku.</summary>
	///<remarks>Trieda spravi hlavne pre udrziavanie formatov a konvertovanie medzi reprezentaciami.</remarks>
	public class ConfParameter : IObject
	{
		///<summary>Vytvori parameter so zadanymi vlasnostami.</summary>
		public ConfParameter(ConfSection Section, int Id, string Caption, string Name, int Type, int Size, int EnumId, int Settings, string Format, string Description)
		{
			// Section is stored first because the EnumId setter below resolves the enumeration
			// through Section.Definition. With a null section, any non-zero EnumId fails on that
			// lookup.
			this.section = Section;

			this.id = Id;
			this.caption = Caption;
			this.name = Name;
			try
			{
				this.type = (ConfParameterType)Type;
			}
			catch
			{
				this.type = ConfParameterType.None;
			}
			this.size = Size;
			// Goes through the EnumId setter, so 0 means no enumeration and any other id is
			// resolved in the section's definition.
			this.EnumId = EnumId;
			this.settings = (ConfParameterSettings)Settings;
			// Goes through the Format setter after settings and type are stored. A read-only or
			// required key in the format then overrides the Editable or Required bits just loaded
			// from Settings. A Float parameter with an empty first format gets DefaultFloatFormat.
			// Assigning settings after this line would discard those adjustments.
			this.Format = new Format(Format, true);
			this.description = Description;	

		}

		///<summary>Vytvori parameter so zadanymi vlasnostami.</summary>
		public ConfParameter(ConfSection Section)
		{
			this.section = Section;
			// Writes the field directly and bypasses the Format setter, so no flag changes or
			// float default are applied. Type keeps its default value.
			this.format = new Format(String.Empty, true);
		}

		private ConfSection section;
		///<summary>Rodicovska sekcia konfiguracie.</summary>
		public ConfSection Section
		{
			get { return this.section; }
		}

		private int id;
		///<summary>Interny unikatny identifikator.</summary>
		public int Id
		{
			get { return this.id; }
			set { this.id = value; }
		}
		

		private string caption;
		///<summary>Zobrazovany popis.</summary>
		public string Caption
		{
			get { return this.caption; }
			set { this.caption = value; }
		}

		private string name;
		///<summary>Systemovy popis.</summary>
		public string Name
		{
			get { return this.name; }
			set { this.name = value; }
		}

		///<summary>Typ v konfiguracnom subore.</summary>
		public int TypeId
		{
			// A constant shared by every parameter; TypeIdEx carries the specific
			// ConfParameterType instead.
			get { return 603; }
		}

		///<summary>Typ v konfiguracnom subore s upresnenim pre implementaciu.</summary>
		public int TypeIdEx
		{
			get { return (int)type; }
		}

		///<summary>Id rodica v konfiguracnom subore.</summary>
		public int ParentId
		{
			// Needs a non-null section; both constructors store whatever section they are given.
			get { return this.section.Id; }
		}

		///<summary>Adresa v parametroch.</summary>
		public int Address
		{
			get { return 0; }
		}

		private ConfParameterType type;
		///<summary>Interny typ parametra.</summary>
		public ConfParameterType Type
		{
			get { return this.type; }
			set { this.type = value; }
		}

		private int size;
		///<summary>Velkost v bajtoch.</summary>
		public int Size
		{
			get { return this.size; }
			set { this.size = value; }
		}
		///<summary>Velkost v bajtoch, zarovnana na zaklade typu.</summary>
		public int AlignedSize
		{
			get
			{
				// Integer sizes round up to 1, 2, 4 or 8 bytes: Size 3 gives 4, Size 5 gives 8,
				// and Size 0 or below gives 1. Variable-length types always take 4. Float takes 8
				// when Size exceeds 4 and 4 otherwise. Every other type keeps Size unchanged.
				switch (Type)
				{
					case ConfParameterType.Integer:
						{
							if (Size > 4)
								return 8;
							else if (Size > 2)
								return 4;
							else if (Size > 1)
								return 2;
							else
								return 1;
						}
					case ConfParameterType.VarString:
					case ConfParameterType.VarBinary:
						{
							return 4;
						}
					case ConfParameterType.Float:
						{
							if (Size > 4)
								return 8;
							else
								return 4;
						}
				}
				return Size;
			}
		}

		private Evrivik.Classes.Enum _enum;
		/// <summary>Enumerator, pre prepis cisiel na texty. Ak je nastaveny, pracuje sa len s textami.</summary>
		public Evrivik.Classes.Enum Enum
		{
			get
			{
				return this._enum;
			}
			set
			{
				// Null and an enumeration with Id 0 are both stored as null, so EnumId returns 0
				// exactly when no enumeration is set.
				if (value != null && value.Id != 0)
				    _enum = value;
				else
				    _enum = null;
			}
		}

		/// <summary>ID Enumeratora (id v hlavnom subore).</summary>
		public int EnumId
		{
			get
			{
				if (this._enum == null)
					return 0;
				else
					return this._enum.Id;
			}
			set
			{
				// 0 clears the enumeration. Any other id is looked up in the owning definition's
				// EnumList, so the section and its definition must exist.
				if (value == 0)
					this._enum = null;
				else
				    this._enum = this.Section.Definition.EnumList.GetById(value);
			}
		}

		private ConfParameter parentParameter;
		///<summary>Rodicovsky parameter.</summary>
		public ConfParameter ParentParameter
		{
			get { return this.parentParameter; }
			set { this.parentParameter = value; }
		}

		/// <summary>
		/// Created once with the object and exposed as the same list, so callers add and remove
		/// children directly.
		/// </summary>
		private List<ConfParameter> childParameters = new List<ConfParameter>();
		///<summary>Zoznam vetvenych parametrov.</summary>
		public List<ConfParameter> ChildParameters
		{
			get { return this.childParameters; }
		}

		/// <summary>
		/// Only when this is set does the SPL overload of DecodeString produce byte arrays;
		/// otherwise it falls back to the plain decoding.
		/// </summary>
		private ConfParameter splDataTypeParameter = null;
		///<summary>Parameter, ktoreho hodnota predstavuje aktualny SPL datovy typ.</summary>
		public ConfParameter SPLDataTypeParameter
		{
			get { return splDataTypeParameter; }
			internal set { this.splDataTypeParameter = value; }
		}

		private ConfParameterSettings settings;
		///<summary>Nastavenia.</summary>
		public ConfParameterSettings Settings
		{
			get { return this.settings; }
		}

		///<summary>Vlastnost viditelnosti.</summary>
		public bool IsVisible
		{
			// Each flag property tests its bit with a mask. It sets the bit with OR and clears it
			// with AND of the complement, leaving other bits alone. For example, clearing Visible
			// on settings holding Visible and Editable keeps Editable.
			get { return (this.settings & ConfParameterSettings.Visible) == ConfParameterSettings.Visible; }
			set
			{
				if (value)
					this.settings = this.settings | ConfParameterSettings.Visible;
				else
					this.settings = this.settings & (~ConfParameterSettings.Visible);
			}
		}

		///<summary>Vlastnost editovatelnosti.</summary>
		public bool IsEditable
		{
			get { return (this.settings & ConfParameterSettings.Editable) == ConfParameterSettings.Editable; }
			set
			{
				if (value)
					this.settings = this.settings | ConfParameterSettings.Editable;
				else
					this.settings = this.settings & (~ConfParameterSettings.Editable);
			}
		}

		///<summary>Vlastnost vynutenia.</summary>
		public bool IsRequired
		{
			get { return (this.settings & ConfParameterSettings.Required) == ConfParameterSettings.Required; }
			set
			{
				if (value)
					this.settings = this.settings | ConfParameterSettings.Required;
				else
					this.settings = this.settings & (~ConfParameterSettings.Required);
			}
		}		

		///<summary>Vlastnost endianity.</summary>
		public bool IsBigEndian
		{
			get { return (this.settings & ConfParameterSettings.BigEndian) == ConfParameterSettings.BigEndian; }
			set
			{
				if (value)
					this.settings = this.settings | ConfParameterSettings.BigEndian;
				else
					this.settings = this.settings & (~ConfParameterSettings.BigEndian);
			}
		}

		///<summary>Priznak identifikacie, ze ide o Id.</summary>
		public bool IsId
		{
			// Depends only on Name, compared ordinally without case, so "ID" and "id" also count;
			// no settings bit is involved.
			get { return String.Equals("Id", this.Name, StringComparison.OrdinalIgnoreCase); }
		}

		///<summary>Vlastnost prvku.</summary>
		public bool IsItemCaption
		{
			get { return (this.settings & ConfParameterSettings.ItemCaption) == ConfParameterSettings.ItemCaption; }
			set
			{
				if (value)
					this.settings = this.settings | ConfParameterSettings.ItemCaption;
				else
					this.settings = this.settings & (~ConfParameterSettings.ItemCaption);
			}
		}

		///<summary>Priznak basic zobrazenia.</summary>
		public bool IsBasic
		{
			get { return (this.settings & ConfParameterSettings.Basic) == ConfParameterSettings.Basic; }
			set
			{
				if (value)
					this.settings = this.settings | ConfParameterSettings.Basic;
				else
					this.settings = this.settings & (~ConfParameterSettings.Basic);
			}
		}

		///<summary>Indikator expanded zobrazenia.</summary>
		public bool IsExpanded
		{
			get { return (this.settings & ConfParameterSettings.Expanded) == ConfParameterSettings.Expanded; }
			set
			{
				if (value)
					this.settings = this.settings | ConfParameterSettings.Expanded;
				else
					this.settings = this.settings & (~ConfParameterSettings.Expanded);
			}
		}


		///<summary>Priznak grupovaneho zobrazenia.</summary>
		public bool IsGrouped
		{
			get { return (this.settings & ConfParameterSettings.Grouped) == ConfParameterSettings.Grouped; }
			set
			{
				if (value)
					this.settings = this.settings | ConfParameterSettings.Grouped;
				else
					this.settings = this.settings & (~ConfParameterSettings.Grouped);
			}
		}

		///<summary>Priznak bitoveho zobrazenia.</summary>
		public bool IsBits
		{
			get
			{
				// Bit display needs both an enumeration and the bits key. EncodeString and
				// DecodeString check the same pair of conditions before their bit conversions.
				return Enum != null && Format != null && Format.Contains(FormatTypes.KeyBits);
			}
		}

		///<summary>Endian prekodovavac.</summary>
		public EndianBitConverter Converter
		{
			get
			{
				// Used by binary formatting in EncodeString and by the SPL overload of
				// DecodeString, so flipping IsBigEndian changes the byte order both produce.
				return this.IsBigEndian ? EndianBitConverter.Big : EndianBitConverter.Little;
			}
		}
		

		private Format format;
		///<summary>Retazec popisujuci formaty zobrazenia pre platformu .NET.</summary>
		/// <remarks>Pre parsovanie a odparsovanie zobrazovaceho formatu formatu</remarks>
		public Format Format
		{
			get { return this.format; }		
			set
			{
				// A null assignment is ignored and the previous format is kept. The key checks
				// only clear Editable or set Required, never the reverse. Removing a key in a
				// later format therefore does not restore the flag.
				if (value != null)
				{
					this.format = value;
					if (this.format.Contains(FormatTypes.KeyReadOnly))
					{
						this.IsEditable = false;
					}
					if (this.format.Contains(FormatTypes.KeyRequired))
					{
						this.IsRequired = true;
					}
					// Fills an empty first format of a Float parameter with DefaultFloatFormat by
					// writing into the assigned object's Formats array, which changes that object
					// itself. The check reads the current Type, so a Type set after Format misses
					// it.
					if ((this.format.Formats.Length > 0) && (this.format.Formats[0] == string.Empty) && (this.Type == ConfParameterType.Float))
					{
						this.format.Formats[0] = DefaultFloatFormat; 						
					}
				}
			}
		}

		private string description;
		///<summary>Dalsi popis.</summary>
		public string Description
		{
			get { return this.description; }
			set { this.description = value; }
		}

		///<summary>Priznak premennych datovych typov.</summary>
		public bool IsVar
		{
			get
			{
				return this.Type ==	ConfParameterType.VarBinary || this.Type == ConfParameterType.VarString;
			}
		}

		///<summary>Priznak stringovych datovych typov.</summary>
		public bool IsStringType
		{
			get
			{
				return this.Type == ConfParameterType.String || this.Type == ConfParameterType.VarString;
			}
		}

		///<summary>Priznak binarnych datovych typov.</summary>
		public bool IsBinaryType
		{
			get
			{
				return this.Type == ConfParameterType.Binary || this.Type == ConfParameterType.VarBinary;
			}
		}

		///<summary>Nastavenie number formatu pre float hodnoty - ak k nemu ze strany servera a SCTINA konfiguracie nedojde.</summary>
		public static string DefaultFloatFormat = "0.0000";

		///<summary>Zakoduje hodnotu parametra do textu.</summary>
		public string EncodeString(Object value)
		{
			try
			{
				// Null returns null before any format check. Keys are tested in a fixed order and
				// the first match wins. The time, BTS and version keys apply only to numeric
				// values, so a string value skips them and reaches the later checks.
				if (value == null)
					return null;
				if (Format.Contains(FormatTypes.KeyEvrivikTime) && Utils.IsNumericType(value))
					return Formats.FormatEvrivikTime(format.DisplayFormat, System.Convert.ToDouble(value));
				else if (Format.Contains(FormatTypes.KeyTime) && Utils.IsNumericType(value))
					return Formats.FormatTimeout(format[FormatTypes.KeyTime, 0], System.Convert.ToUInt64(value));
				else if (Format.Contains(FormatTypes.KeyBTS) && Utils.IsNumericType(value))
					return Utils.BTSToString(System.Convert.ToUInt32(value));
				else if (Format.Contains(FormatTypes.KeySWVersion) && Utils.IsNumericType(value))
					return Utils.VerziaSWToString(System.Convert.ToUInt32(value));
				else if (Format.Contains(FormatTypes.KeyIPv4))
				{
					// IPv4 accepts a number or a byte array; anything else is shown as address 0.
					if (Utils.IsNumericType(value))
						return Utils.IPv4ToString(System.Convert.ToUInt32(value));
					else if (value is Array && value.GetType().GetElementType() == typeof(Byte))
						return Utils.IPv4ToString((byte[])value);
					else
						return Utils.IPv4ToString(0);
				}
				else if (Format.Contains(FormatTypes.KeyIPv6))
				{
					// IPv6 accepts only a byte array; any other value yields "::".
					if (value is Array && value.GetType().GetElementType() == typeof(Byte))
						return Utils.IPv6ToString((byte[])value);
					else
						return "::";
				}
				else if (Enum != null)
				{
					// With KeyBits the number is shown through Utils.BitsToString against the
					// enumeration. Otherwise it is converted to int and used as the key into
					// Enum.Values, whose entry supplies the caption.
					if (Format.Contains(FormatTypes.KeyBits))
						return Utils.BitsToString(Enum, System.Convert.ToUInt32(value));
					else
				    	return Enum.Values[System.Convert.ToInt32(value)].Caption;
				}
				else if (Format.DisplayFormat != String.Empty)
				{
					// A display format applies only to the types listed in this switch; other
					// types drop through to the plain conversion below.
					switch (Type)
					{
						case ConfParameterType.Binary:
						case ConfParameterType.VarBinary:
						{
							if (value is BinaryBuffer)
								return Formats.FormatBinary(format.DisplayFormat, (BinaryBuffer)value);
							else if (value is Array && value.GetType().GetElementType() == typeof(Byte))
								return Formats.FormatBinary(format.DisplayFormat, (byte[])value, this.Converter);
							else if (Utils.IsFloatType(value))
							{
								// NaN is written as the literal text "NaN", which DecodeString
								// maps back to Double.NaN for plain Float parameters.
								if (Double.IsNaN(Convert.ToDouble(value)))
									return "NaN";
								return Formats.FormatFloat(format.DisplayFormat, System.Convert.ToDouble(value));
							}
							else if (Utils.IsIntegerType(value))
								return Formats.FormatString(format.DisplayFormat, value);
							else
								return value.ToString();
						}
		                case ConfParameterType.Float:
						{
							if (Double.IsNaN(Convert.ToDouble(value)))
								return "NaN";
			                return Formats.FormatFloat(format.DisplayFormat, System.Convert.ToDouble(value));
						}
						case ConfParameterType.Integer:
						case ConfParameterType.String:
						case ConfParameterType.VarString:
							return Formats.FormatString(format.DisplayFormat, value);
					}
				}
				// Without a display format, byte arrays become hex text through HexEncoding, and
				// floats are formatted with DefaultFloatFormat.
				switch (Type)
				{
					case ConfParameterType.Binary:
					case ConfParameterType.VarBinary:
					{
						if (value is Array && value.GetType().GetElementType() == typeof(Byte))
							return HexEncoding.ToString((byte[])value);
						else if (Utils.IsFloatType(value))
						{
							if (Double.IsNaN(Convert.ToDouble(value)))
								return "NaN";
			                return Formats.FormatFloat(DefaultFloatFormat, System.Convert.ToDouble(value));
						}
						else
							return value.ToString();
					}
		            case ConfParameterType.Float:
					{
						if (Double.IsNaN(Convert.ToDouble(value)))
							return "NaN";
			            return Formats.FormatFloat(DefaultFloatFormat, System.Convert.ToDouble(value));
					}
	                default:
		                return value.ToString();
				}
			}
			catch (InvalidCastException)
			{
				// Only InvalidCastException is rewrapped. The new message holds this parameter's
				// caption and type plus the value's runtime type and text. Other exceptions, such
				// as a failed number parse, pass through unchanged.
				throw new System.InvalidCastException(string.Format("{0} {1} {2}", this.ToString(), value.GetType().ToString(), value.ToString()));
			}
		}

		///<summary>Handler dekodovania stringu zo SCTINA formatu na lokalnu reprezentaciu.</summary>
		public Object DecodeString(string value)
		{
			// Null text decodes to the type's neutral value: 0, 0.0, an empty string or an empty
			// byte array. Unknown types give null.
			if (value == null)
				switch (Type)
				{
					case ConfParameterType.Integer:
						return 0;
					case ConfParameterType.VarString:
					case ConfParameterType.String:
						return String.Empty;
					case ConfParameterType.VarBinary:
					case ConfParameterType.Binary:
						return new byte[0];
					case ConfParameterType.Float:
						return 0.0;
					default:
						return null;

				}
			switch (Type)
			{
				// The result type depends on the path taken. Evrivik time gives uint, a plain
				// Integer gives long and a plain Float gives double. Enumerations give the entry's
				// value or an int.
				case ConfParameterType.Integer:
				case ConfParameterType.Float:
				{
					uint evrivikTime;
					DateTime time;
					// Evrivik time accepts either a raw unsigned number or a date string; text
					// that is neither decodes to 0.
					if (Format.Contains(FormatTypes.KeyEvrivikTime))
						if (uint.TryParse(value, out evrivikTime))
							return evrivikTime;
						else if (DateTime.TryParse(value, out time))
							return Utils.DateTimeToEvrivikTime(time);
						else
							return 0u;
					else if (Format.Contains(FormatTypes.KeyTime))
						return Utils.StringToTimeout(Format[FormatTypes.KeyTime, 0], value);
					else if (Format.Contains(FormatTypes.KeyIPv4))
						return Utils.StringToIPv4UInt(value);
					else if (Enum != null)
					{
						if (Format.Contains(FormatTypes.KeyBits))
							return Utils.StringToBits(Enum, value);
						// Text is matched first against enumeration captions, then parsed as a
						// number; anything else decodes to 0. For example, "5" with no caption "5"
						// gives 5.
						int index = Enum.Values.IndexOfCaption(value);
						if (index >= 0)
							return Enum.Values.At(index).Value;
						int result = 0;
						if (Int32.TryParse(value, out result))
							return result;
						else
						    return 0;
					}
					else
					{
						// Integer text that is not a number makes Convert.ToInt64 throw
						// FormatException, while unparsable Float text falls back to 0.0. The
						// exact text "NaN", as EncodeString writes it, becomes Double.NaN.
						if (this.Type == ConfParameterType.Integer)
							return System.Convert.ToInt64(value);
						else
						{
							if (value.Equals("NaN"))
								return Double.NaN;
							try
							{
								return System.Convert.ToDouble(value);
							}
							catch
							{
								return 0.0;
							}
						}
					}
				}
				case ConfParameterType.VarBinary:
				case ConfParameterType.Binary:
				{
					// Binary text is read as an IPv4 or IPv6 address when the format says so, and
					// otherwise as hex via HexEncoding.
					if (Format.Contains(FormatTypes.KeyIPv4))
						return Utils.StringToIPv4(value);
					if (Format.Contains(FormatTypes.KeyIPv6))
						return Utils.StringToIPv6(value);
					return HexEncoding.ToBytes(value);
				}
				default:
					
					// String types and any other type return the text unchanged.
					return value;
			}
		}

		///<summary>Handler dekodovania stringu zo SCTINA formatu na SPL reprezentaciu.</summary>
		public Object DecodeString(string value, SPLValueType splType)
		{
			// The SPL path needs three things: text is present, a data-type parameter is linked,
			// and the type is defined; otherwise decoding follows the parameter's own type. Each
			// SPL value becomes bytes in this parameter's byte order. An unparsable value or
			// unsupported type yields the bytes of zero, so "abc" as Int32 gives the same bytes as
			// UInt32 0.
			if ((value != null) && (SPLDataTypeParameter != null) && (splType != SPLValueType.Undefined))
			{
				try
				{
					switch (splType)
					{
						case SPLValueType.UInt32:
							return Converter.GetBytes(System.Convert.ToUInt32(value));
						case SPLValueType.Int32:
							return Converter.GetBytes(System.Convert.ToInt32(value));
						case SPLValueType.Float32:
							if ("NaN".Equals(value))
								return Converter.GetBytes(Single.NaN);
							return Converter.GetBytes(System.Convert.ToSingle(value));							
						default:
							return Converter.GetBytes(UInt32.MinValue);
					}
				}
				catch
				{
					return Converter.GetBytes(UInt32.MinValue);
				}
			}
			return DecodeString(value);
		}
		
		///<summary>Vrati defaultnu hodnotu pre dany EVRIVIK.INA typ</summary>
		public String GetTypeDefaultTextValue()
		{
			// The text counterpart of the null case in DecodeString: "0" for numbers, "0x" for
			// binary and an empty string otherwise.
			switch (Type)
			{
				case ConfParameterType.Integer:
				case ConfParameterType.Float:
					return "0";
				case ConfParameterType.Binary:
				case ConfParameterType.VarBinary:
					return "0x";
				default:
					return String.Empty;
			}
		}

		///<summary>Textova reprezentacia.</summary>
		public override String ToString()
		{
			// Also used in the message EncodeString builds when a cast fails.
			return String.Format("{0} [{1}]", this.Caption, this.Type.ToString());
		}
	}
}
