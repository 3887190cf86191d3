/*
 * Models binary record layouts. A list of definitions is indexed both by position and by name, and
 * each definition keeps its parameters in three collections: by id, by name and in insertion
 * order. Each parameter converts values to and from display text according to its type, enum and
 * format keys. Adding, inserting or replacing a definition in the list updates the name index and
 * sets the definition's Parent, and through that Parent the definition reads the list's EnumList.
 * Initialize links each enum-keyed parameter to the parent parameter named in its format
 * arguments. A definition is matched to a device by testing its firmware masks against a SUID.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Evrivik.Conversion;
using Evrivik.Classes.Formats;

namespace Evrivik.Classes
{
	//******************************************************************
	public class BinaryDefinitionList : IList<BinaryDefinition>
	{
		#region fields
		/// <summary>
		/// Shared enum source: a definition attached to this list returns this value from its own
		/// EnumList property instead of the one it stores itself.
		/// </summary>
		private EnumList enumList;
		/// <summary>
		/// Holds positional order and is what enumeration, IndexOf and Contains use; nameList must
		/// be kept in step by every mutating member below.
		/// </summary>
		private List<BinaryDefinition> list = new List<BinaryDefinition>();
		/// <summary>
		/// Name index; adding a second definition with an existing Name overwrites the key, so
		/// lookup by name returns the last one added while list keeps both.
		/// </summary>
		private SortedList<string, BinaryDefinition> nameList = new SortedList<string, BinaryDefinition>();
		#endregion

		#region construction
		public BinaryDefinitionList() {
		}

		public BinaryDefinitionList(EnumList enumList) {
			this.enumList = enumList;
		}
		#endregion

		#region properties
		/// <summary>
		/// Returns null for an unknown name instead of throwing.
		/// </summary>
		public BinaryDefinition this[string name] {
			get {
				BinaryDefinition definition;
				nameList.TryGetValue(name, out definition);
				return definition;
			}
		}

		public EnumList EnumList {
			get {
				return enumList;
			}
			set {
				enumList = value;
			}
		}
		#endregion
		#region methods
		/// <summary>
		/// Treats a trailing space-separated number as the starting counter and raises it until no
		/// definition has that caption. Counter 1 yields the bare base, so "Sensor 1" becomes
		/// "Sensor" if free. With "Sensor 2" and "Sensor 3" present, "Sensor 2" gives base
		/// "Sensor", counter 2, then 3, then "Sensor 4". Because i must exceed 1, "A 5" is not
		/// split and is tried as a whole.
		/// </summary>
		public string GetNewDefinitionCaption(string Caption) {
      int Counter;

      int i = Caption.LastIndexOf(" ");      
      if (i > 1 && int.TryParse(Caption.Substring(i+1), out Counter)) {
	      Caption = Caption.Substring(0, i);
			} else {
	      Counter = 1;
			}

      string s;
      bool b;
			do {
        if (Counter == 1) {
          s = Caption;
				} else {
          s = Caption + " " + Counter.ToString();
				}
	      b = false;

	      foreach (BinaryDefinition definition in this)
					if (definition.Caption == s) {
		        Counter++;
	          b = true;
	          break;
					}
			} while (b);

			return s;
		}

		/// <summary>
		/// Same scheme as the caption version but split at the last underscore, and a leading
		/// underscore counts too: "_3" gives an empty base and counter 3.
		/// </summary>
		public string GetNewDefinitionName(string Name) {
			int Counter;

      int i = Name.LastIndexOf("_");      
      // A name with no underscore gives i = -1, so the index is checked before the trailing
      // number is split off.
      if ((i >= 0) && int.TryParse(Name.Substring(i+1), out Counter)) {
	      Name = Name.Substring(0, i);
			} else {
	      Counter = 1;
			}

			string s;
			bool b;
			do {
	      if (Counter == 1) {
					s = Name;
				} else {
          s = Name + "_" + Counter.ToString();
				}
        b = false;
	      
	      foreach (BinaryDefinition definition in this)
					if (definition.Name == s) {
						Counter++;
						b = true;
						break;
					}
			} while (b);

			return s;
		}

		/// <summary>
		/// Pass the id of the definition being edited as IgnoredId so it does not match itself; a
		/// clash on either caption or name counts, and the first one in list order is returned.
		/// </summary>
		public BinaryDefinition FindDefinitionDuplicate(int IgnoredId, string Caption, string Name) {
			foreach (BinaryDefinition definition in this)
				if ((definition.Id != IgnoredId) && ((definition.Caption == Caption) || (definition.Name == Name))) {
					return definition;
				}
			return null;
		}

		/// <summary>
		/// Returns the first definition in list order whose masks match, so order decides between
		/// overlapping masks; a null suid matches nothing.
		/// </summary>
		public BinaryDefinition FindDefinition(SUID suid) {
			foreach (BinaryDefinition definition in this) {
        if (definition.CheckFirmware(suid)) {
					return definition;
				}
			}
		  return null;
		}
		#endregion
		#region IList<BinaryDefinition>
    public int IndexOf(BinaryDefinition item)
		{
      return list.IndexOf(item);
		}

		public void Insert(int index, BinaryDefinition item) {
			// Rejected before any collection changes, so a failed call leaves list and index
			// untouched.
			if (item == null) throw new ArgumentNullException("Item is null.");

  	  list.Insert(index, item);
	    nameList[item.Name] = item;
	    item.Parent = this;
		}

		public void RemoveAt(int index)
		{
			// Read before removal because the item is needed afterwards to drop its name key and
			// detach it; a bad index throws here with nothing changed.
			BinaryDefinition definition = this[index];

  	  list.RemoveAt(index);
	    nameList.Remove(definition.Name);
	    definition.Parent = null;
		}

		public BinaryDefinition this[int index] {
			get {
	      return list[index];
			}
			// The old item is unindexed and detached first, so when old and new share a Name the
			// final index entry still points at the new item.
			set {
				if (value == null) throw new ArgumentNullException("Item is null.");

        BinaryDefinition definition = list[index];
	      nameList.Remove(definition.Name);
	      definition.Parent = null;
  	    
	      list[index] = value;
	      nameList[value.Name] = value;
	      value.Parent = this;
			}
		}
		#endregion
		#region ICollection<BinaryDefinition>
		public void Add(BinaryDefinition item) {
			if (item == null) throw new ArgumentNullException("Item is null.");

  	  list.Add(item);
	    nameList[item.Name] = item;
	    item.Parent = this;
		}

    public void Clear()
    {
	    // Parents are cleared before the collections, since enumeration runs over list.
	    foreach (BinaryDefinition definition in this) {
        definition.Parent = null;
			}
      list.Clear();
	    nameList.Clear();
    }

    public bool Contains(BinaryDefinition item)
    {
      return list.Contains(item);
    }

    public void CopyTo(BinaryDefinition[] array, int arrayIndex)
    {
      list.CopyTo(array, arrayIndex);
    }

    public int Count
    {
      get
      {
        return list.Count;
      }
    }

		public bool IsReadOnly {
			get {
				return false;
			}
		}

		public bool Remove(BinaryDefinition item) {
			// The name key and Parent are touched only when the item was really in the list; null
			// returns false.
			if ((item != null) && list.Remove(item)) {
	      nameList.Remove(item.Name);
	      item.Parent = null;
				return true;
			}
			return false;
		}
		#endregion
		#region IEnumerator<BinaryDefinition>
    public IEnumerator<BinaryDefinition> GetEnumerator()
    {
      return list.GetEnumerator();
    }
		#endregion
		#region IEnumerable
    IEnumerator IEnumerable.GetEnumerator()
    {
      return list.GetEnumerator();
    }
		#endregion
	}

	//******************************************************************
	public class BinaryDefinition : IObject
	{
    #region fields
	  private BinaryDefinitionList parent;
		private int id;
  	private string caption;
  	private string name;
		private int iconId;
    private EnumList enumList;
    private string description;
    /// <summary>
    /// Keyed by parameter Id; AddParameter treats a non-null entry for an id as a duplicate.
    /// </summary>
    private IdsList<BinaryParameter> parameters = new IdsList<BinaryParameter>(null);
		/// <summary>
		/// Name lookup used by the string indexer and by Initialize to resolve parent parameters; a
		/// repeated name overwrites the earlier entry.
		/// </summary>
		private SortedList<string, BinaryParameter> nameParameters = new SortedList<string, BinaryParameter>();
		/// <summary>
		/// Insertion order of parameters, exposed as OrderedParameters.
		/// </summary>
		private List<BinaryParameter> orderedParameters = new List<BinaryParameter>();
    /// <summary>
    /// Masks tested one by one against a SUID in CheckFirmware.
    /// </summary>
    private List<string> firmwares = new List<string>();
    #endregion
		#region construction
    public BinaryDefinition()
    {
    }

    public BinaryDefinition(EnumList enumList)
    {
      this.enumList = enumList;
    }
    #endregion
    #region properties
		public BinaryDefinitionList Parent {
			get {
				return parent;
			}
      internal set {
        parent = value;
      }
		}

  	public int Id {
			get {
  	    return id;
			}
      set {
        id = value;
      }
		}

  	public string Caption {
			get {
  	    return caption;
			}
      set {
        caption = (value == null) ? String.Empty : value;
      }
		}

  	public string Name {
			get {
  	    return name;
			}
      set {
        name = (value == null) ? String.Empty : value;
      }
		}

		public int IconId {
			get {
				return iconId;
			}
			set {
				iconId = value;
			}
		}

    public string Description
    {
      get
      {
        return description;
      }
      set
      {
        description = (value == null) ? String.Empty : value;
      }
    }

    public bool IsValid
    {
      get
      {
        return true;
      }
    }

  	public IdsList<BinaryParameter> Parameters {
			get {
  	    return parameters;
			}
		}

    /// <summary>
    /// While attached to a list the list's EnumList wins; the setter still stores the local value,
    /// which takes effect only when Parent is null.
    /// </summary>
    public EnumList EnumList
    {
      get {
		    if (Parent != null)
		      return parent.EnumList;
		    else
  	      return enumList;
			}
      set {
        enumList = value;
      }
    }

    public BinaryParameter this[string name]
    {
      get
      {
        BinaryParameter param;
        nameParameters.TryGetValue(name, out param);
        return param;
      }
    }

		public List<BinaryParameter> OrderedParameters {
			get {
				return orderedParameters;
			}
		}
    
    public List<string> Firmwares
    {
      get
      {
        return firmwares;
      }
    }
    #endregion
		#region IObject
		public int Address {
			get {
				return 0;
			}
		}

		public int ParentId {
			get {
				return 0;
			}
		}

		public int TypeId {
			get {
				return 10000;
			}
		}

		public int TypeIdEx {
			get {
				return 0;
			}
		}
		#endregion
    #region methods
    /// <summary>
    /// Checks the id before construction. The new parameter resolves enumId through this
    /// definition's EnumList, so an unresolvable or missing list leaves its Enum null.
    /// </summary>
    public BinaryParameter AddParameter(int id, string caption, string name, int type, int size, int offset, int enumId, int settings, string format, string description) {
			if (Parameters[id] != null) throw new ArgumentException(String.Format("Duplicate Id = {0}", id));
				
		  return AddParameter(new BinaryParameter(this, id, caption, name, type, size, offset, enumId, settings, format, description));
    }

    /// <summary>
    /// Does no duplicate check itself and does not link parent parameters; call Initialize once all
    /// parameters are added.
    /// </summary>
    public BinaryParameter AddParameter(BinaryParameter parameter) {
			if (parameter == null) throw new ArgumentNullException("BinaryParameter is null.");

			parameters.Add(parameter.Id, parameter);
	    nameParameters[parameter.Name] = parameter;
			orderedParameters.Add(parameter);

      return parameter;
    }

    /// <summary>
    /// Firmwares and parent/child links between parameters are left as they are.
    /// </summary>
    public void Clear()
    {
      parameters.Clear();
      nameParameters.Clear();
      orderedParameters.Clear();
    }

		/// <summary>
		/// For each parameter the old link is dropped first, so repeated calls do not add a child
		/// twice. If the format has an enum key, its first argument names the parent: an argument
		/// "Mode" sets ParentParameter to this["Mode"] and appends the parameter to Mode's
		/// ChildParameters. An unknown name leaves ParentParameter null. Without the enum key the
		/// link is cleared.
		/// </summary>
		public void Initialize() {
			foreach (BinaryParameter parameter in Parameters) {
				if (parameter.ParentParameter != null) {
		      parameter.ParentParameter.ChildParameters.Remove(parameter);
				} 

				if (parameter.Format.Contains(FormatTypes.KeyEnum)) {
					List<string> enumArguments = parameter.Format[FormatTypes.KeyEnum];
					if ((enumArguments != null) && (enumArguments.Count > 0)) {
			      parameter.ParentParameter = this[enumArguments[0]];
			      if (parameter.ParentParameter != null) {
				      parameter.ParentParameter.ChildParameters.Add(parameter);
						}

					}
				} else {
		      parameter.ParentParameter = null;
		    }
			}
		}

    /// <summary>
    /// A parameter whose id is unknown here is returned as is. Otherwise a copy with id 0 and a
    /// caption and name made unique within this definition is returned. The copy is not added; the
    /// caller must call AddParameter. Format is passed as text and parsed again.
    /// </summary>
    public BinaryParameter CloneParameter(BinaryParameter param)
    {
			if (Parameters[param.Id] == null) return param;

			return new BinaryParameter(this, 0, GetNewParameterCaption(param.Caption), GetNewParameterName(param.Name), 
				(int)param.Type, param.Size, param.Offset, param.EnumId, (int)param.Settings, param.Format.Text, param.Description);
  	}

    /// <summary>
    /// Removes from all three collections; child and parent links are not touched.
    /// </summary>
    public void RemoveParameter(BinaryParameter parameter) {
			orderedParameters.Remove(parameter);
	    nameParameters.Remove(parameter.Name);
	    parameters.Remove(parameter.Id);
		}

		/// <summary>
		/// Like the list's name helper but scans only this definition's parameters and needs the
		/// underscore past index 1. With "Temp" present, "Temp_1" gives base "Temp", counter 1,
		/// then "Temp_2".
		/// </summary>
		public string GetNewParameterName(string Name) {
			int Counter;

      Int32 i = Name.LastIndexOf("_");      
      if ((i > 1) && int.TryParse(Name.Substring(i+1), out Counter)) {
	      Name = Name.Substring(0, i);
			} else {
	      Counter = 1;
			}

			string s;
			bool b;
			do {
	      if (Counter == 1) {
					s = Name;
				} else {
          s = Name + "_" + Counter.ToString();
				}
        b = false;
	      
	      foreach (BinaryParameter parameter in parameters)
					if (parameter.Name == s) {
						Counter++;
						b = true;
						break;
					}
			} while (b);

			return s;
		}

		/// <summary>
		/// Caption variant: a trailing space-separated number is the start counter, and only this
		/// definition's parameters are scanned.
		/// </summary>
		public string GetNewParameterCaption(string Caption) {
			int Counter;
			
      Int32 i = Caption.LastIndexOf(" ");      
      if ((i > 1) && int.TryParse(Caption.Substring(i+1), out Counter)) {
	      Caption = Caption.Substring(0, i);
			} else {
	      Counter = 1;
			}

      string s;
      bool b;
			do {
        if (Counter == 1) {
          s = Caption;
				} else {
          s = Caption + " " + Counter.ToString();
				}
	      b = false;

	      foreach (BinaryParameter parameter in parameters)
					if (parameter.Caption == s) {
		        Counter++;
	          b = true;
	          break;
					}
			} while (b);

			return s;
		}

		/// <summary>
		/// Unlike the definition-level check, only the name is compared, not the caption.
		/// </summary>
		public BinaryParameter FindParameterDuplicate(int IgnoredId, string Name) {
			foreach (BinaryParameter parameter in parameters)
				if ((parameter.Id != IgnoredId) && (parameter.Name == Name)) {
					return parameter;
				}
			return null;
		}

    /// <summary>
    /// An empty Firmwares list matches no SUID.
    /// </summary>
    public bool CheckFirmware(SUID suid)
    {
      if (suid == null) return false;

			foreach (string firmware in Firmwares)
        if (suid.CheckMask(firmware)) {
					return true;
				}
      return false;
    }
    #endregion
	}

	//******************************************************************
	public class BinaryParameter : IObject
	{
    #region fields
	  /// <summary>
	  /// Fixed at construction; needed to resolve EnumId and to report ParentId.
	  /// </summary>
	  private BinaryDefinition definition;
		private int id;
  	private string caption;
  	private string name;
  	private BinaryParameterType type;
  	private int size;
  	private int offset;
  	private Enum _enum;
  	private BinaryParameterSettings settings;
  	private Format format;
  	private string description;
  	private BinaryParameter parentParameter;
  	private List<BinaryParameter> childParameters = new List<BinaryParameter>();	
    #endregion
    #region construction
		public BinaryParameter(BinaryDefinition definition) {
    	this.definition = definition;
		}

		public BinaryParameter(BinaryDefinition definition, int id, string caption, string name, int type, int size, int offset, int enumId, int settings, string format, string description) {
    	this.definition = definition;
      this.id = id;
  	  // Written to the fields directly, so a null caption or name stays null here, unlike through
  	  // the setters.
  	  this.caption = caption;
      this.name = name;

			try {
    	  this.Type = (BinaryParameterType)type;
			} catch {
    	  this.Type = BinaryParameterType.Binary;
			}

      this.size = size;
      this.offset = offset;
      // Needs definition to be assigned first, because the lookup goes through
      // Definition.EnumList.
      this.EnumId = enumId;
      // Must come before Format: the Format setter may set the ReadOnly flag, and assigning
      // settings afterwards would erase it. Type must also precede Format for the Float default
      // display format.
      this.settings = (BinaryParameterSettings)settings;
      this.Format = new Format(format, true);
      this.description = description;
		}
    #endregion
    #region properties
    public BinaryDefinition Definition {
      get {
        return definition;
      }
    }

  	public int Id {
			get {
  	    return id;
			}
      set {
        id = value;
      }
		}

  	public string Caption {
			get {
  	    return caption;
			}
      set {
        caption = (value == null) ? String.Empty : value;
      }
		}

  	public string Name {
			get {
  	    return name;
			}
      set {
        name = (value == null) ? String.Empty : value;
      }
		}

  	public BinaryParameterType Type {
			get {
  	    return type;
			}
      set {
        type = value;
      }
		}

  	public int Size {
			get {
  	    return size;
			}
      set {
        size = value;
      }
		}

  	/// <summary>
  	/// Rounds numeric sizes up to the next natural width: Integer 3 gives 4 and 5 gives 8, Integer
  	/// 0 gives 1, and Float up to 4 gives 4, else 8. Other types keep Size.
  	/// </summary>
  	public int AlignedSize {
			get {
        switch (Type) {
          default:
            return Size;
          case BinaryParameterType.Float:
            if (Size <= 4) return 4;
            return 8;
          case BinaryParameterType.Integer:
            if (Size <= 1) return 1;
            if (Size <= 2) return 2;
            if (Size <= 4) return 4;
            return 8;
        }
  	  }
		}

  	public int Offset {
			get {
  	    return offset;
			}
      set {
        offset = value;
      }
		}

  	public Enum Enum {
			get {
  	    return _enum;
			}
      set {
        // An enum whose Id is 0 is treated as no enum.
        if ((value != null) && (value.Id != 0)) {
          _enum = value;        
        } else {
          _enum = null;
        }
      }
		}

  	public int EnumId {
			get {
        return (Enum != null) ? Enum.Id : 0;
			}
      set {
        // Id 0, no definition or no enum list all give a null Enum, and the getter then reports 0.
        if ((value != 0) && (Definition != null) && (Definition.EnumList != null)) {
          Enum = Definition.EnumList.GetById(value);
        } else {
          Enum = null;
        }
      }
		}

    public BinaryParameter ParentParameter {
			get {
        return parentParameter;
			}
      set {
        parentParameter = value;
      }
    }

    public List<BinaryParameter> ChildParameters {
			get {
        return childParameters;
			}
		}

    public BinaryParameterSettings Settings {
			get {
        return settings;
			}
      set {
        settings = value;
      }
    }

    /// <summary>
    /// Each Is* property reads or flips a single flag bit and leaves the others untouched.
    /// </summary>
    public bool IsHidden {
			get {
        return (Settings & BinaryParameterSettings.Hidden) == BinaryParameterSettings.Hidden;
			}
      set {
        if (value) {
          settings |= BinaryParameterSettings.Hidden;
				} else {
          settings &= ~BinaryParameterSettings.Hidden;
				}
      }
    }

    public bool IsReadOnly {
			get {
        return (Settings & BinaryParameterSettings.ReadOnly) == BinaryParameterSettings.ReadOnly;
			}
      set {
        if (value) {
          settings |= BinaryParameterSettings.ReadOnly;
				} else {
          settings &= ~BinaryParameterSettings.ReadOnly;
				}
      }
    }

    public bool IsBigEndian {
			get {
        return (Settings & BinaryParameterSettings.BigEndian) == BinaryParameterSettings.BigEndian;
			}
      set {
        if (value) {
          settings |= BinaryParameterSettings.BigEndian;
				} else {
          settings &= ~BinaryParameterSettings.BigEndian;
				}
      }
    }

    public bool IsGrouped {
			get {
        return (Settings & BinaryParameterSettings.Grouped) == BinaryParameterSettings.Grouped;
			}
      set {
        if (value) {
          settings |= BinaryParameterSettings.Grouped;
				} else {
          settings &= ~BinaryParameterSettings.Grouped;
				}
      }
    }

    public bool IsExpanded {
			get {
        return (Settings & BinaryParameterSettings.Expanded) == BinaryParameterSettings.Expanded;
			}
      set {
        if (value) {
          settings |= BinaryParameterSettings.Expanded;
				} else {
          settings &= ~BinaryParameterSettings.Expanded;
				}
      }
    }

    /// <summary>
    /// Bit-field display needs both an enum for the bit names and the bits format key.
    /// </summary>
    public bool IsBits {
			get {
        return (Enum != null) && (Format != null) && Format.Contains(FormatTypes.KeyBits);
			}
    }

    /// <summary>
    /// The byte order used when formatting byte arrays with a display format in EncodeString.
    /// </summary>
    public EndianBitConverter Converter {
			get {
        return IsBigEndian ? EndianBitConverter.Big : EndianBitConverter.Little;
			}
    }

    public Format Format {
			get {
  	    return format;
			}
      set {
        // A null Format is ignored and the previous one kept. The read-only key can set IsReadOnly
        // but never clear it.
        if(value != null) {
          format = value;
          if (format.Contains(FormatTypes.KeyReadOnly)) {
            IsReadOnly = true;
					}
          // A Float with an empty first format gets "0.0000", written into the given Format's own
          // array; this depends on Type already being set.
          if (
						(format.Formats.Length > 0) &&
						(format.Formats[0] == String.Empty) &&
						(Type == BinaryParameterType.Float)
					) {
            format.Formats[0] = "0.0000";
					}
        }
      }
		}

    public string Description {
			get {
        return description;
			}
      set {
        description = value;
      }
		}
    #endregion
		#region IObject interface
		public int Address {
			get {
				return 0;
			}
		}

		public int ParentId {
			get {
				return (Definition != null) ? Definition.Id : 0;
			}
		}

		public int TypeId {
			get {
				return 10001;
			}
		}

		public int TypeIdEx {
			get {
				return (int)Type;
			}
		}
		#endregion
		#region methods
		/// <summary>
		/// Checks run in a fixed priority and the first match returns. Null returns null. The time,
		/// BTS and software-version keys apply only to numeric values. IPv4 and IPv6 fall back to a
		/// zero address or "::" for other values. An enum comes next, then a type-specific display
		/// format. Anything left uses ToString.
		/// </summary>
		public string EncodeString(object value) {
      string encStr;
			try {
        if (value == null) {
          encStr = null;
          return encStr;
				} 

				if (Format.Contains(FormatTypes.KeyEvrivikTime) && Utils.IsNumericType(value)) {
          encStr = Conversion.Formats.FormatEvrivikTime(Format.DisplayFormat, Convert.ToDouble(value));
					return encStr;
				} 
				
				if (Format.Contains(FormatTypes.KeyTime) && Utils.IsNumericType(value)) {
          encStr = Conversion.Formats.FormatTimeout(Format[FormatTypes.KeyTime, 0], Convert.ToUInt64(value));
          return encStr;
        } 

				if (Format.Contains(FormatTypes.KeyBTS) && Utils.IsNumericType(value)) {
          encStr = Utils.BTSToString(Convert.ToUInt32(value));
          return encStr;
				} 
				
				if (Format.Contains(FormatTypes.KeySWVersion) && Utils.IsNumericType(value)) {
          encStr = Utils.VerziaSWToString(Convert.ToUInt32(value));
        return encStr;
				} 
				
				if (Format.Contains(FormatTypes.KeyIPv4)) {
					if (Utils.IsNumericType(value)) {
            encStr = Utils.IPv4ToString(Convert.ToUInt32(value));
						return encStr;
					} 
					
					// Byte arrays are recognised by element type, so other array types fall to the
					// default address.
					if (value is Array && value.GetType().GetElementType() == typeof(byte)) {
            encStr = Utils.IPv4ToString((byte[])value);
						return encStr;
					}

          encStr = Utils.IPv4ToString(0);
          return encStr;
				} 
				
				if (Format.Contains(FormatTypes.KeyIPv6)) {
					if (value is Array && value.GetType().GetElementType() == typeof(byte)) {
            encStr = Utils.IPv6ToString((byte[])value);
						return encStr;
					}

          encStr = "::";
          return encStr;
				} 
				
				if (Enum != null) {
		      if (Format.Contains(FormatTypes.KeyBits)) {
            encStr = Utils.BitsToString(Enum, Convert.ToUInt32(value));
            return encStr;
					} 
		      
          encStr = Enum.Values[Convert.ToInt32(value)].Caption;
	        return encStr;
				}

				switch (Type) {
					case BinaryParameterType.Float: {
						if (Double.IsNaN(Convert.ToDouble(value))) {
              encStr = "NaN";
							return encStr;
						} 
						
						if (Format.DisplayFormat != String.Empty) {
              encStr = Conversion.Formats.FormatFloat(Format.DisplayFormat, Convert.ToDouble(value));
							return encStr;
						}
						break;
					}
    			case BinaryParameterType.Integer:
    			case BinaryParameterType.String: {
		        if (Format.DisplayFormat != String.Empty) {
              encStr = Conversion.Formats.FormatString(Format.DisplayFormat, value);
			    			return encStr;
			      } 
						break;
					}
    			// With a display format, a BinaryBuffer or byte array is formatted; without one, a
    			// byte array becomes hex. Other values reach ToString.
    			case BinaryParameterType.Binary: {
		        if (Format.DisplayFormat != string.Empty) {
              if (value is BinaryBuffer) {
                encStr = Conversion.Formats.FormatBinary(Format.DisplayFormat, (BinaryBuffer)value);
				        return encStr;
							}
              
              if (value is Array && value.GetType().GetElementType() == typeof(byte)) {
                encStr = Conversion.Formats.FormatBinary(Format.DisplayFormat, (byte[])value, Converter);
				        return encStr;
							}
			      } else {
				    	if (value is Array && value.GetType().GetElementType() == typeof(byte)) {
                encStr = Evrivik.Encoding.HexEncoding.ToString((byte[])value);
                return encStr;
							}
			      }
						break;
					}
				}

        encStr = value.ToString();
			} catch (InvalidCastException) {
				// Rethrown with the parameter and the value's type and text so the failing pair
				// can be identified; other exception types pass through unchanged.
				throw new InvalidCastException(String.Format("{0} {1} {2}", this.ToString(), value.GetType().ToString(), value.ToString()));
			}
      return encStr;
		}
    
    public object DecodeString(string value) {
			// Null input yields a typed empty value per type; unknown types return null.
			if (value == null) {
				switch (Type) {
					case BinaryParameterType.Integer:
						return 0;
					case BinaryParameterType.Float:
						return 0d;
					case BinaryParameterType.String:
						return string.Empty;
					case BinaryParameterType.Binary:
						return new byte[0];
				}
				return null;
			}
			
			// Results are boxed in varying types (uint, int, long or double), so callers should
			// convert rather than unbox to one type.
			switch (Type) {
    	  case BinaryParameterType.Float:
    	  case BinaryParameterType.Integer: {
					// Accepts either a raw number or a date text; anything else gives 0 as uint.
					if (Format.Contains(FormatTypes.KeyEvrivikTime)) {
						uint _value;
						if (UInt32.TryParse(value, out _value)) {
							return _value;
						}

						DateTime _date;
						if (DateTime.TryParse(value, out _date)) {
							return Utils.DateTimeToEvrivikTime(_date);
						} 
			      
						return (uint)0;
				  } 
					
					if (Format.Contains(FormatTypes.KeyTime)) {
						return Utils.StringToTimeout(Format[FormatTypes.KeyTime, 0], value);
					} 
					
					if (Format.Contains(FormatTypes.KeyIPv4)) {
						return Utils.StringToIPv4UInt(value);
				  }
					
					if (Enum != null) {
		        if (Format.Contains(FormatTypes.KeyBits)) {
							return Utils.StringToBits(Enum, value);
						}
		      
						// Tries the caption first, then numeric text, and falls back to 0.
						int index = Enum.Values.IndexOfCaption(value);
						if (index > -1) {
							return Enum.Values.At(index).Value;
						}
		      
						int ivalue = 0;
						if (int.TryParse(value, out ivalue)) {
		        	return ivalue;
						}
		      
						return 0;
				  } 

					if (Type == BinaryParameterType.Integer) {
        		// Throws on non-numeric text; CheckValue turns that into false.
        		return Convert.ToInt64(value);
					}

    	  	// Unparsable float text gives 0.0, so "abc" decodes as 0.0 rather than failing.
    	  	return value.Equals("NaN") ? Double.NaN : ((Double.TryParse(value, out Double v)) ? v : 0);
				}
        case BinaryParameterType.Binary: {
					if (Format.Contains(FormatTypes.KeyIPv4)) {
						return Utils.StringToIPv4(value);
				  } 
					
					if (Format.Contains(FormatTypes.KeyIPv6)) {
						return Utils.StringToIPv6(value);
				  } 
					
					// Types other than the four listed return the text unchanged.
					return Evrivik.Encoding.HexEncoding.ToBytes(value);
				}
			}
			return value;
		}

    /// <summary>
    /// Checks that a value can be decoded and converted for this parameter's type, returning false
    /// instead of throwing. Integers must fit a ulong, so "-5" decodes to -5 and then fails.
    /// </summary>
    public bool CheckValue(object value) {			
			if (value == null) {
				// Null is validated as the type's default text, so it is accepted for every type.
				value = GetTypeDefaultTextValue();
			}

			try {
				if (value is string) {
					object convert = DecodeString((string)value);
					switch (Type) {
						case BinaryParameterType.Integer: {
							Convert.ToUInt64(convert);
							break;
						}
						case BinaryParameterType.Float: {
							Convert.ToDouble(convert);
							break;
						}
						case BinaryParameterType.String: {
		          string s = Convert.ToString(convert);
		          if ((Format[FormatTypes.KeyEvrivikPassword] != null) && (s == null)) {
								return false;
							}
							break;
						}
						case BinaryParameterType.Binary: {
							// If the decoded value is not a byte array the cast throws, and the
							// catch returns false.
							byte[] b = (byte[])convert;
							break;
						}
					}

				} else {
					if (Utils.IsIntegerType(value)) {
						Convert.ToUInt64(value);
					} else if (Utils.IsNumericType(value)) {
						Convert.ToDouble(value);
					} else if (value is Array && value.GetType().GetElementType() == typeof(byte)) {					
					} else {
						return false;
					}
				}
			} catch {
				return false;
			}

	    return true;
		}

    /// <summary>
    /// Defaults used by CheckValue for null: "0" for numbers, "0x" for binary, an empty string
    /// otherwise.
    /// </summary>
    public string GetTypeDefaultTextValue() {
      switch (Type) {
        case BinaryParameterType.Float:
        case BinaryParameterType.Integer:
      		return "0";
      	case BinaryParameterType.Binary:
      		return "0x";
			}
			return string.Empty;
    }
    #endregion
	}
}
