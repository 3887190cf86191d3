using System;
using System.Collections.Generic;
using Evrivik.Classes;
using System.CodeDom.Compiler;
using System.CodeDom;
using System.Reflection;

namespace Evrivik.Config5
{
	/// <summary>
	/// Definition of a device configuration: sections indexed three ways (by Id, by Address, by
	/// Name), the enum list and a packed type byte whose high nibble is the configuration type and
	/// low nibble the device type.
	/// </summary>
	public class ConfDefinition
	{
		// Configuration-object-struktura-tipusazonositoja (struct-type) mezo erteke a ConfObject-valtozatokban
		public const byte StructTypeCustomData = 253; // CUSTOM DATA object (sector) begin
		/// <summary>
		/// Struct-type values 253, 254 and 255 mark the non-item objects in the binary stream;
		/// Configuration.FromBinary routes objects by these values.
		/// </summary>
		public const byte StructTypeTemplate = 254; // TEMPLATE object (category) begin
		public const byte StructTypeConfiguration = 255; // A ConfObject Configuration uzenetenek a becazonositoja

		// struct-version mezo erteke a beallitas sablon GUID-jet tartalmazo objektumoknal
		public const byte StructVersionConfigurationTemplateGuid = 0;
		// struct-version mezo erteke a validacios sablon GUID-jet tartalmazo objektumoknal
		public const byte StructVersionMonitoringTemplateGuid = 1;
        // struct-version mezo erteke a tomoritett, feltoltendo SPL tartalmu job-oknal
        public const byte StructVersionZippedSPLSource = 0;

		// A ConfDefinition Type-parameterenek ertekei az SPLHeaderbol
		public const byte TypeConfiguration = 0;
		public const byte TypeUsers = 1;
		public const byte TypeCalibration = 2;

		// SPLHeader Device Type-ok
		public const byte None = 0;

		// SPLHeader Configuration Type-ok
		public const byte UkiConfiguration = 1;
		/// <summary>
		/// Configuration type codes sit in the high nibble of the packed Type byte, so they must
		/// stay in the range 0..15.
		/// </summary>
		public const byte EldarixConfiguration = 2;
		public const byte T1Configuration = 5;
		public const byte T2Configuration = 3;
		public const byte EldarixDConfiguration = 4;
		public const byte Eldarix5Configuration = 6;
		public const byte EldarixEasyConfiguration = 7;
        /// <summary>
        /// The codes are not in numeric order of their names; the value, not the position, is what
        /// the binary format stores.
        /// </summary>
        public const byte EldarixTinyConfiguration = 8;

        // SPLHeader Users Type
		public const byte EldarixUsers = 2 + (1 << 4);

        // SPLHeader Calibration Type
        public const byte EldarixCalibration = 2 + (2 << 4);

		// Class variables
		private byte type;
		private EnumList enumList;
		/// <summary>
		/// The three indexes must always hold the same sections; AddSection, RemoveSection and
		/// RemoveAllSections update all three together.
		/// </summary>
		private IdsList<ConfSection> sections = new IdsList<ConfSection>();
		private IdsList<ConfSection> sectionsByAddress = new IdsList<ConfSection>();
		private SortedList<string, ConfSection> sectionsByName = new SortedList<string, ConfSection>();

		// Constructors
		public ConfDefinition(byte Type, EnumList EnumList)
		{
			this.type = Type;
			this.enumList = EnumList;
		}

		// Properties
		public bool IsValid
		{
			get { return true; }
		}
		public byte Type
		{
			get { return type; }
		}
		public byte ConfType
		{
			// GetConfType already masks to four bits, so the result always fits in a byte; for
			// example Type 0x23 gives ConfType 2.
			get { return (byte)(GetConfType(Type) & 255); }
		}
		public byte DeviceType
		{
			// For example, Type 0x23 gives DeviceType 3.
			get { return (byte)(GetDeviceType(Type) & 255); }
		}
		public IdsList<ConfSection> Sections
		{
			get { return sections; }
		}
		public IdsList<ConfSection> SectionsByAddress
		{
			get { return sectionsByAddress; }
		}
		public SortedList<string, ConfSection> SectionsByName
		{
			get { return sectionsByName; }
		}
		public EnumList EnumList
		{
			get { return enumList; }
		}

		// Functions
		/// <summary>
		/// Adds a new section to the definition.
		/// </summary>
		/// <param name="Id">Section #Id.</param>
		/// <param name="Caption">Section #Caption.</param>
		/// <param name="Name">Section #Name.</param>
		/// <param name="Address">Section #Address.</param>
		/// <param name="IconId">Section #IconId.</param>
		/// <param name="Description">Section #Description.</param>
		/// <returns>A reference to the new ConfSection object.</returns>
		public ConfSection AddSection(int Id, string Caption, string Name, int Address, int IconId, string Description)
		{
			// Both checks run before any index is touched, so a duplicate Id or Address leaves all
			// three indexes unchanged.
			if (Sections[Id] != null)
			{
				throw new DuplicateConfigurationEntryException("ConfSection", "Id", Id.ToString());
			}
			if (SectionsByAddress[Address] != null)
			{
                throw new DuplicateConfigurationEntryException("ConfSection", "Address", Address.ToString());
			}

			ConfSection newSection = new ConfSection(this, Id, Caption, Name, Address, IconId, Description);
			// A duplicate Name is not checked above; here SortedList.Add throws ArgumentException
			// on it, after the Id and Address indexes have already been updated.
			AddSection(newSection);
			return newSection;
		}
		public void AddSection(ConfSection Section)
		{
			// The insertion order matters only if a later Add throws: the earlier indexes keep the
			// section and the later ones do not.
			sections.Add(Section.Id, Section);
			sectionsByAddress.Add(Section.Address, Section);
			sectionsByName.Add(Section.Name, Section);
		}
		public ConfItem FindItemById(int Id)
		{
			// Item Ids are searched across all sections, and the first section holding the Id
			// wins.
			foreach (ConfSection section in Sections)
			{
				if (section.Items[Id] != null)
				{
					return section.Items[Id];
				}
			}
			return null;
		}
		public ConfItem FindItemByAddress(int SectionAddress, int ItemAddress)
		{
			ConfSection section = SectionsByAddress[SectionAddress];
			if (section != null)
			{
				return section.ItemsByAddress[ItemAddress];
			}
            return null;
        }
        /// <summary>
        /// Veletlenszeru adattaurolas elkerulesere ez a fuggveny keresi ossze a section-hoz valo
        /// Caption, Name es Address-eket. Mindegyiknek egyedinek kell lennie!
        /// </summary>
        /// <param name="IgnoredId">Csak a Section korrektseg ellenorzesehez kell</param>
        /// <param name="Caption">Compared to section Caption-s.</param>
        /// <param name="Name">Compared to section Name-s.</param>
        /// <param name="Address">Compared to section Address-es.</param>
        /// <returns>Null, ha nem talalt a Caption, Name es Address parameterekkel megegyezo elemet. Ellenkezo eseten megtalalt ConfSection-t adja meg vissza.</returns>
		public ConfSection FindSectionDuplicate(int IgnoredId, string Caption, string Name, int Address)
		{
			// The match is an OR: a section is reported if any one of Caption, Name or Address
			// collides, except for the section whose Id is IgnoredId.
			foreach (ConfSection section in this.sections)
			{
                if (section.Id != IgnoredId)
                {
                    if (section.Caption == Caption || section.Name == Name || section.Address == Address)
                    {
                        return section;
                    }
                }
			}
			return null;
		}
		/// <summary>
		/// All three keys are taken from the section as it is now. If Id, Address or Name has
		/// changed since it was added, the stale entry stays in that index.
		/// </summary>
		public void RemoveSection(ConfSection Section)
		{
			sections.Remove(Section.Id);
			sectionsByAddress.Remove(Section.Address);
			sectionsByName.Remove(Section.Name);
		}
		public void RemoveAllSections()
		{
			sections.Clear();
			sectionsByAddress.Clear();
			sectionsByName.Clear();
		}
		/// <summary>
		/// Returns the first free address at or above Address; for example, if 5 and 6 are taken, a
		/// request for 5 returns 7.
		/// </summary>
		public int GetNewSectionAddress(int Address)
		{
			while (sectionsByAddress[Address] != null)
				Address++;
			return Address;
		}
		public string GetNewSectionName(string Name)
		{
			int suffix;

            // suffix ertekenek lekerese
			int suffix_s = Name.LastIndexOf("_");
			// A trailing "_<number>" is treated as a suffix. With no underscore, LastIndexOf
			// returns -1 and the whole name is kept as the base, so a purely numeric name like
			// "12" starts with suffix 1.
			if (suffix_s >= 0 && Int32.TryParse(Name.Substring(suffix_s + 1), out suffix))
				// volt suffix resz a Name-ben
				Name = Name.Substring(0, suffix_s);
			else
				// nem volt suffix a Name-wen => kezdo suffix ertek beirasa
				suffix = 1;

			bool duplicate;
			string newName;

            // ellenorzi, hogy letezik-e adott nevu section
			do
			{
				// Suffix 1 means the bare base name. For example, "Foo" taken gives "Foo_2", and
				// "Foo_2" taken as well gives "Foo_3".
				if (suffix == 1)
					newName = Name;
				else
					newName = Name + "_" + suffix.ToString();
				duplicate = false;
				// Each collision restarts the full scan with the next suffix, so the cost grows
				// with both the number of sections and the number of clashes.
				foreach (ConfSection section in sections)
				{
					if (section.Name == newName)
					{
						duplicate = true;
						// az adott config file nem szabad hogy 2 azonos nevu szekcioval rendelkezzen
						suffix = suffix + 1;
						break;
					}
				}
			} while (duplicate);
			return newName;
		}
		public string GetNewSectionCaption(string Caption)
		{
			int suffix;

            // suffix ertekenek lekerese
			int suffix_s = Caption.LastIndexOf(" ");
			// The suffix_s > 1 guard means a space at index 0 or 1 is never treated as a suffix
			// separator; for example, "A 3" keeps its whole text as the base.
			if (suffix_s > 1 && Int32.TryParse(Caption.Substring(suffix_s + 1), out suffix))
				// volt suffix resz a Caption-ben
				Caption = Caption.Substring(0, suffix_s);
			else
				// nem volt suffix a Caption-wen => kezdo suffix ertek beirasa
				suffix = 1;

			bool duplicate;
			string newCaption;
			do
			{
                // a kezdo suffix nem modositja meg a Caption-t
				if (suffix == 1)
					newCaption = Caption;
				else
					newCaption = Caption + " " + suffix.ToString();
				duplicate = false;
				foreach (ConfSection section in sections)
				{
                    // ha mar letezik ilyen Caption-u section, a suffix eggyel no
                    if (section.Caption == newCaption)
					{
						duplicate = true;
						suffix = suffix + 1;
						break;
					}
				}
			} while (duplicate);
			return newCaption;
		}
		/// <summary>
		/// A copy needs a fresh Caption, Name and Address so that AddSection does not throw; Id 0
		/// is passed, so it throws if a section with Id 0 already exists.
		/// </summary>
		public object AddObject(object Object)
		{
            ConfSection section = Object as ConfSection;
            if (section != null)
            {
                // minden alkalommal uj Caption, Name es Address kell
                return AddSection(0, GetNewSectionCaption(section.Caption), GetNewSectionName(section.Name), GetNewSectionAddress(section.Address), section.IconId, section.Description);
            }
            return null;
        }

		public void Initialize()
		{
			// Parent/child links are rebuilt from the KeyEnum format each time, so Initialize can
			// be called again after the definition changes.
			foreach (ConfSection section in Sections)
			{
				foreach (ConfParameter parameter in section.Parameters)
				{
					// The parameter is detached from its old parent first, otherwise repeated
					// calls would leave it listed twice.
					if (parameter.ParentParameter != null)
					{
						// a korabbi szulo gyerek listajabol kiveszi a parametert
						parameter.ParentParameter.ChildParameters.Remove(parameter);
					}
					// ha megtalalja a formatumaban keyenum tipus, akkor annak erteket teszi bele a KeyParameter-be.
					if (parameter.Format.Contains(FormatTypes.KeyEnum))
					{
						List<string> keyenums = parameter.Format[FormatTypes.KeyEnum];
						// ha megtalalta a KeyEnum-ot az elso listaelemet veszi be a parent parameterbe.
						if (keyenums != null && keyenums.Count > 0)
						{
							// Only the first KeyEnum entry names the parent; if no parameter in
							// the same section has that name, ParentParameter ends up null.
							parameter.ParentParameter = section.GetParameter(keyenums[0]);
							if (parameter.ParentParameter != null)
							{
                                // felvesz a gyerek listatba
                                parameter.ParentParameter.ChildParameters.Add(parameter);
							}
						}
					}
					else
					{
						// ha nincs a tipusdefinicioban keyenumja akkor lenullazza ezt
						parameter.ParentParameter = null;
					}

					// The SPL data-type link is set only for Binary parameters of at least 4
					// aligned bytes, and only when it points to an Integer parameter; otherwise it
					// stays as it was or is set to null.
					if (parameter.Type == ConfParameterType.Binary && parameter.AlignedSize >= 4 && parameter.Format.Contains(FormatTypes.KeySPLDataType))
					{
						// biner parameter, legalabb 4 bajttal
						string splDataTypeParameterName = parameter.Format[FormatTypes.KeySPLDataType, 0];

						if (!string.IsNullOrEmpty(splDataTypeParameterName))
						{
							// SPLDataType parameterre mutató azonosító
							parameter.SPLDataTypeParameter = section.GetParameter(splDataTypeParameterName);
							if (parameter.SPLDataTypeParameter != null && parameter.SPLDataTypeParameter.Type != ConfParameterType.Integer)
							{
								// de biztos, ami biztos...
								parameter.SPLDataTypeParameter = null;
							}
						}
					}
				}
			}
			CompilerResults results;
			// If compiling the generated classes fails, every item's test delegates are cleared,
			// rather than keeping delegates from an earlier compile.
			if (ConfClassGenerator.CompileDefinition(this, out results))
			{
    			SetExtensions(results.CompiledAssembly);
            }
            else
            {
                SetExtensions(null);
            }
		}
		/// <summary>
		/// Binds each item's visibility and range-check delegates to the static methods of the
		/// generated type whose full name matches the item. Without a match, or if binding throws,
		/// both delegates are set to null.
		/// </summary>
		private void SetExtensions(Assembly assembly)
		{
			Type[] types = (assembly != null) ? assembly.GetExportedTypes() : new Type[0];
			// Check if there is a corresponding type for the ConfItem
			foreach (ConfSection section in Sections)
			{
				foreach (ConfItem item in section.Items)
				{
					bool bound = false;
					try
					{
						foreach (Type type in types)
						{
							if (type.FullName.Equals(ConfClassGenerator.GetConfItemFullName(item)))
							{
								MethodInfo method;
								method = type.GetMethod(ConfClassGenerator.MethodVisibilityTest);
								if (method != null)
									item.VisibilityTestDelegate = (ConfObjectParameterTestDelegate)Delegate.CreateDelegate(typeof(ConfObjectParameterTestDelegate), method);
								else
									item.VisibilityTestDelegate = null;
								method = type.GetMethod(ConfClassGenerator.MethodRangeCheckTest);
								if (method != null)
									item.RangeCheckTestDelegate = (ConfObjectParameterTestDelegate)Delegate.CreateDelegate(typeof(ConfObjectParameterTestDelegate), method);
								else
									item.RangeCheckTestDelegate = null;
								bound = true;
							}
						}
					}
					catch
					{
						// A failed CreateDelegate (for example a signature mismatch) clears both
						// delegates, even if one of them was already bound.
						bound = false;
					}
					if (!bound)
					{
						item.VisibilityTestDelegate = null;
						item.RangeCheckTestDelegate = null;
					}
				}
			}
		}

		// Static functions
		public static int GetConfType(int Type)
		{
			// Bits 4..7 of the packed type; for example, 0x2F gives 2.
			return (Type & 0xf0) >> 4;
		}
		public static int GetDeviceType(int Type)
		{
			return Type & 0xf;
		}
		public static void ConvertType(int Type, out int ConfType, out int DeviceType)
		{
			ConfType = (Type & 0xf0) >> 4;
			DeviceType = Type & 0xf;
		}
		public static int ToType(int ConfType, int DeviceType)
		{
			// Inverse of ConvertType; inputs are masked to 4 bits, so ToType(0x12, 3) gives 0x23.
			return ((ConfType & 0xf) << 4) | (DeviceType & 0xf);
		}
	}
    /// <summary>
    /// Azon kivetelek osslege, melyek a konfiguraciohoz igazodnak
    /// </summary>
	public class DuplicateConfigurationEntryException : ConfigurationException
	{
		/// <summary>
		/// Records which entry kind, key name and value collided, for example "ConfSection",
		/// "Address", "5".
		/// </summary>
		private string entry;
		private string parameter;
		private string value;

		public DuplicateConfigurationEntryException(string entry, string parameter, string value)
			: this(entry, parameter, value, null)
		{
		}
		public DuplicateConfigurationEntryException(string entry, string parameter, string value, Exception innerException)
			: base(GetMessage(entry, parameter, value), innerException)
		{
			this.entry = entry;
			this.parameter = parameter;
			this.value = value;
		}

		public string Entry { get { return entry; } }
		public string Parameter { get { return parameter; } }
        public string Value { get { return value; } }
		protected static string GetMessage(string entry, string parameter, string value)
		{
			return string.Format("Duplicate configuration entry {0}.{1} = {2}", entry, parameter, value);
		}
	}
}
