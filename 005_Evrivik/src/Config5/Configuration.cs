using System;
using System.Collections.Generic;
using Evrivik.Classes;
using Evrivik.CRC;
using System.Collections;

namespace Evrivik.Config5
{
	// Local configuration machine representation
	public class Configuration
	{
		// Consts
        /// <summary>
        /// Azon szekcio azonosito, melyhez nem tartozik ismert szekcio
        /// </summary>
		public const int UnknownSectionId = -1;

		// Class variables
		private ConfDefinition definition;
		/// <summary>
		/// objects keeps the stream order used by ToBinary. objectsBySection and the statistics are
		/// indexes over it and must be updated together with it.
		/// </summary>
		private List<ConfObject> objects;
        private Dictionary<int, List<ConfObject>> objectsBySection;
		/// <summary>
		/// Keyed by StructVersion, so a second template with the same version replaces the first.
		/// </summary>
		private Dictionary<int, ConfObject> templateObjects;
		// Egyedi szerkesztofelulettel rendelkezo, becsomagolt fajlokat taroló objektumok
		private SortedDictionary<int, ConfObject> customDataObjects;

		private StatisticsInfo mGlobalStatistics;
		/// <summary>
		/// Custom data objects are counted under key 253 (StructTypeCustomData). That key could
		/// collide with a real section Id of 253.
		/// </summary>
		private Dictionary<int, StatisticsInfo> mStatisticsBySection;

		public Configuration(ConfDefinition Definition)
		{
			this.definition = Definition;
			this.objects = new List<ConfObject>();
			this.objectsBySection = new Dictionary<int, List<ConfObject>>();
			this.templateObjects = new Dictionary<int, ConfObject>();
			this.customDataObjects = new SortedDictionary<int, ConfObject>();

			this.mGlobalStatistics = new StatisticsInfo();
			this.mStatisticsBySection = new Dictionary<int, StatisticsInfo>();
		}

		// Properties
		public bool IsValid { get { return definition != null && definition.IsValid; } }
        /// <summary>
        /// A konfiguracio objektumai.
        /// </summary>
		public List<ConfObject> Objects { get { return objects; } }
        /// <summary>
        /// Gep konfiguracio definicioja
        /// </summary>
		public ConfDefinition Definition { get { return definition; } set { Clear(); definition = value; } }
        /// <summary>
        /// Sablon objektumok, szinkronizacios GUID-ok
        /// </summary>
        public Dictionary<int, ConfObject> TemplateObjects { get { return templateObjects; } }
		public Guid ConfigurationTemplateGuid
		{
			get
			{
				ConfObject obj;
				Guid ret;

				// The StructVersion constant is used as the dictionary key because
				// AddTemplateObject stores objects under their StructVersion.
				if (TemplateObjects.TryGetValue(ConfDefinition.StructVersionConfigurationTemplateGuid, out obj))
				{
					try
					{
                        // The Guid constructor throws unless Data is exactly 16 bytes; any
                        // malformed data is reported as Guid.Empty.
                        ret = new Guid(obj.Data);
					}
					catch
					{
						ret = Guid.Empty;
					}
				}
                else 
					return Guid.Empty;

				return ret;
			}
			// Setting Guid.Empty removes the template object instead of storing sixteen zero
			// bytes.
			set { if (value != Guid.Empty) AddTemplateObject(ConfDefinition.StructVersionConfigurationTemplateGuid, value.ToByteArray()); else RemoveTemplateObject(ConfDefinition.StructVersionConfigurationTemplateGuid); }
		}
		public Guid MonitoringTemplateGuid
		{
			get
			{
				ConfObject obj;
                Guid ret;
				if (TemplateObjects.TryGetValue(ConfDefinition.StructVersionMonitoringTemplateGuid, out obj))
				{
					try
					{
                        ret = new Guid(obj.Data);
					}
					catch
					{
						ret = Guid.Empty;
					}
				}
				else 
					return Guid.Empty;

				return ret;
			}
			set { if (value != Guid.Empty) AddTemplateObject(ConfDefinition.StructVersionMonitoringTemplateGuid, value.ToByteArray()); else RemoveTemplateObject(ConfDefinition.StructVersionMonitoringTemplateGuid); }
		}
        /// <summary>
        /// Egyedi szerkesztofelulettel rendelkezo, becsomagolt adatokat tarolo objektumok
        /// </summary>
		public SortedDictionary<int, ConfObject> CustomDataObjects { get { return customDataObjects; } }

		public StatisticsInfo Statistics { get { return mGlobalStatistics; } }

		// Functions
		protected void CheckValid()
		{
			if (!IsValid)
				throw new InvalidConfigurationException();
		}
		public StatisticsInfo GetSectionStatistics(int id)
		{
			StatisticsInfo result;
			mStatisticsBySection.TryGetValue(id, out result);
			// Returns the shared Empty instance rather than null, so callers must not modify the
			// result.
			return result == null ? StatisticsInfo.Empty : result;
		}
		public StatisticsInfo GetSectionStatistics(ConfSection section)
		{
			return GetSectionStatistics(section != null ? section.Id : UnknownSectionId);
		}
		/// <summary>
		/// Rebuilds every counter from scratch. Use it after bulk changes that bypass the
		/// incremental updates, such as RemoveAllCustomDataObjects.
		/// </summary>
		public void RefreshStatistics()
		{
			mGlobalStatistics.Clear();
			mStatisticsBySection.Clear();

			foreach (ConfObject obj in objects)
			{
				mGlobalStatistics.ProcessObject(obj, 1);
				
				// Objects whose item is not known are counted under UnknownSectionId (-1).
				int id = obj.IsOK ? obj.Item.Section.Id : UnknownSectionId;
				StatisticsInfo stat;
				if (!mStatisticsBySection.TryGetValue(id, out stat))
				{
					stat = new StatisticsInfo();
					mStatisticsBySection.Add(id, stat);
				}
				stat.ProcessObject(obj, 1);
			}
			foreach (KeyValuePair<int, ConfObject> pair in customDataObjects)
			{
				mGlobalStatistics.ProcessObject(pair.Value, 1);

				int id = ConfDefinition.StructTypeCustomData;
				StatisticsInfo stat;
				if (!mStatisticsBySection.TryGetValue(id, out stat))
				{
					stat = new StatisticsInfo();
					mStatisticsBySection.Add(id, stat);
				}
				stat.ProcessObject(pair.Value, 1);
			}
		}
		protected void AddObjectBySection(ConfObject Object)
		{
			List<ConfObject> list;
			int sectionId = UnknownSectionId;
			// The section is derived from Item at insert time. If Item changes later, removal
			// looks in a different list and the object stays behind in this one.
			if (Object.IsOK)
			{
				sectionId = Object.Item.Section.Id;
			}
			if (!objectsBySection.TryGetValue(sectionId, out list))
			{
				list = new List<ConfObject>();
				objectsBySection.Add(sectionId, list);
			}
			StatisticsInfo stat;
			if (!mStatisticsBySection.TryGetValue(sectionId, out stat))
			{
                stat = new StatisticsInfo();
				mStatisticsBySection.Add(sectionId, stat);
			}

			list.Add(Object);
			stat.ProcessObject(Object, 1);
		}
        /// <summary>
        /// Megadja a section-ben levo ConfObject-eket (ertekeket), ha nem volt akkor null-t.
        /// </summary>
        public List<ConfObject> ObjectsBySection(int SectionId)
		{
			List<ConfObject> value;
			if (objectsBySection.TryGetValue(SectionId, out value))
            {
				return value;
            }
            else
            {
				return null;
            }
		}
        /// <summary>
        /// Megadja a section-ben levo ConfObject-eket (ertekeket), ha nem volt akkor null-t.
        /// </summary>
        public List<ConfObject> ObjectsBySection(string SectionName)
		{
			// SectionsByName is a SortedList, so its indexer throws KeyNotFoundException for an
			// unknown name instead of returning null; the null check below never sees that case.
			ConfSection section = definition.SectionsByName[SectionName];
			if (section == null) 
				return null;
			else
				return ObjectsBySection(section.Id);
		}
        /// <summary>
        /// Megadja a section-ben levo ConfObject-eket (ertekeket), ha nem volt akkor null-t.
        /// </summary>
        public List<ConfObject> ObjectsBySectionAddress(int SectionAddress)
		{
            ConfSection section = definition.SectionsByAddress[SectionAddress];
            if (section == null)
				return null;
			else
                return ObjectsBySection(section.Id);
        }
        /// <summary>
        /// Konfiguracioban levo adatokat torli, a statisztikakkal egyutt.
        /// </summary>
		public void Clear()
		{
			objects.Clear();
            objectsBySection.Clear();
			templateObjects.Clear();
			customDataObjects.Clear();

			mStatisticsBySection.Clear();
            mGlobalStatistics.Clear();
        }
		public ConfObject AddObject(int Id)
		{
			CheckValid();

			ConfObject newObject = new ConfObject(this);
			// The item may be null for an unknown Id; the object is still added and is then
			// counted as unknown.
			newObject.Item = Definition.FindItemById(Id);

			AddObject(newObject);
			return newObject;
		}
        /// <summary>
        /// Section cim es item cim alapjan hozzaad egy uj ConfObject-t.
        /// </summary>
		public ConfObject AddObject(int SectionAddress, int ItemAddress)
		{
			CheckValid();

			ConfObject newObject = new ConfObject(this);
			newObject.Item = Definition.FindItemByAddress(SectionAddress, ItemAddress);

			AddObject(newObject);
			return newObject;
		}
        /// <summary>
        /// Hozzaadja a Contiguration-ban levo listakhoz a ConfObject-et.
        /// </summary>
		public void AddObject(ConfObject Object)
		{
			objects.Add(Object);

			mGlobalStatistics.ProcessObject(Object, 1);
			AddObjectBySection(Object);
		}
        /// <summary>
        /// Hozzaad egy uj sablon objektumot a konfiguraciohoz.
        /// </summary>
        public void AddTemplateObject(ConfObject Object)
        {
            // Any existing template with the same StructVersion is replaced silently.
            templateObjects[(int)Object.StructVersion] = Object;
        }
        /// <summary>
        /// Hozzaad egy uj sablon objektumot a konfiguraciohoz.
        /// </summary>
        public void AddTemplateObject(int ItemAddress, byte[] data)
        {
            // Record layout: UInt16 length, struct type, item address (truncated to a byte),
            // reserved byte, payload, then a CRC16 over everything before it. The length includes
            // the 2-byte CRC; for example, a 16-byte GUID gives 5 + 16 + 2 = 23.
            using (BinaryBuffer buffer = new BinaryBuffer())
            {
                // Placeholder for the length field, patched once the size is known.
                buffer.SetUInt16(buffer.Size, 0);
                buffer.SetByte(buffer.Size, ConfDefinition.StructTypeTemplate);
				buffer.SetByte(buffer.Size, (byte)ItemAddress); // Item
                buffer.SetByte(buffer.Size, 0); // reserved

                buffer.SetBlock(buffer.Size, data); // data

				ushort length = (ushort)(buffer.Size + ConfItem.CrcSize);
				buffer.SetUInt16(0, length); // StructLength
				ushort crc = CRC16.Get(buffer, 0, buffer.Size);
				buffer.SetUInt16(buffer.Size, crc); // StructCRC

				// tranformalja a buffer tartalmat ConfObject-be
				ConfObject newObject = new ConfObject(this);
				newObject.FromBinary(buffer, 0);
				AddTemplateObject(newObject);
            }
        }
        /// <summary>
        /// Tempalte objektum torlese az itemcim alapjan. A helytallo cim a konfgiguracio definicioban talalhato meg.
        /// </summary>
		public bool RemoveTemplateObject(int ItemAddress)
		{
			return templateObjects.Remove(ItemAddress);
		}
		public void RemoveAllTemplateObjects()
		{
			templateObjects.Clear();
		}
        /// <summary>
        /// Egyedi szerkesztofeluletu objektumot ad a konfiguraciohoz. 
        /// </summary>
        public void AddCustomDataObject(ConfObject Object)
        {
			// If this replaces an object with the same version, the old object is not subtracted
			// from the statistics, so the counts include both.
			customDataObjects[(int)Object.StructVersion] = Object;

            mGlobalStatistics.ProcessObject(Object, 1);
            StatisticsInfo stat;
			if (!mStatisticsBySection.TryGetValue(ConfDefinition.StructTypeCustomData, out stat))
            {
				stat = new StatisticsInfo();
				mStatisticsBySection.Add(ConfDefinition.StructTypeCustomData, stat);
            }
            stat.ProcessObject(Object, 1);
		}
        /// <summary>
        /// Egyedi szerkesztofeluletu objektumot ad a konfiguraciohoz. 
        /// </summary>
        public ConfObject AddCustomDataObject(int ItemAddress, byte[] data)
        {
            using (BinaryBuffer buffer = new BinaryBuffer())
            {
                buffer.SetUInt16(buffer.Size, 0);
                buffer.SetByte(buffer.Size, ConfDefinition.StructTypeCustomData);
				buffer.SetByte(buffer.Size, (byte)ItemAddress); // Item
                buffer.SetByte(buffer.Size, 0); // reserved

                // Unlike templates, the payload is written with SetVarBlock, so it carries its own
                // length prefix in whatever form BinaryBuffer uses.
                buffer.SetVarBlock(buffer.Size, data); // data

				ushort length = (ushort)(buffer.Size + ConfItem.CrcSize);
				buffer.SetUInt16(0, length); // StructLength
				ushort crc = CRC16.Get(buffer, 0, buffer.Size);
				buffer.SetUInt16(buffer.Size, crc); // StructCRC

				// tranformalja a buffer tartalmat ConfObject-be
				ConfObject newObject = new ConfObject(this);
				newObject.FromBinary(buffer, 0);
				AddCustomDataObject(newObject);
				return newObject;
            }
        }
        /// <summary>
        /// Egyedi szerkesztofeluletu objektum eltavolitasa a konfiguraciobol cim alapjan.
        /// </summary>
		public bool RemoveCustomDataObject(int ItemAddress)
		{
			ConfObject value;
			if (customDataObjects.TryGetValue(ItemAddress, out value))
			{
				// itt a removeolas elotti objektum statisztikaját kell felhasznalni
				customDataObjects.Remove(ItemAddress);

                StatisticsInfo stat;
				if (mStatisticsBySection.TryGetValue(ConfDefinition.StructTypeCustomData, out stat))
				{
                    // The removed object is passed with -1, so its own flags are subtracted from
                    // the counts it was added with.
                    stat.ProcessObject(value, -1);
				}
                mGlobalStatistics.ProcessObject(value, -1);
                return true;
            }
			return false;
		}
		public void RemoveAllCustomDataObjects()
		{
            customDataObjects.Clear();
            RefreshStatistics();
		}

        /// <summary>
        /// Megadja, hogy van-e benne ilyen valtozatu csomagolt objektum.
        /// </summary>
        public bool ContainsCustomDataContent(int version)
        {
            ConfObject ret;
            return CustomDataObjects.TryGetValue(version, out ret);
        }

        /// <summary>
        /// Megadja az adott valtozatu egyedi adat objektum becsomagolt tartalmat.
        /// Ha nincs ilyen objektum akkor null-t ad vissza.
        /// </summary>
        public byte[] GetCustomDataContent(int version)
        {
            ConfObject ret;
            CustomDataObjects.TryGetValue(version, out ret);
            if(ret != null)
                return ret.Data;

            return null;
        }
 
        /// <summary>
        /// Megadja az adott valtozatu egyedi adat objektum kicsomagolt tartalmat.
        /// Ha nincs ilyen objektum akkor null-t ad vissza.
        /// </summary>
        public BinaryBuffer UnzipCustomDataContent(int version, string filename)
        {
            ConfObject content;
            CustomDataObjects.TryGetValue(version, out content);
            if (content == null)
                return null;

            byte[] data = content.Data;

            BinaryBuffer buffer;
            // az elso 4 bajt utan kovetkezik a becsomagolt tartalom
            if (data == null || data.Length <= 4)
            {
                buffer = new BinaryBuffer();
            }
            else
            {
                // The first 4 bytes of Data are skipped and the rest is handed to Utils.UnzipFile.
                // Data of 4 bytes or fewer gives an empty buffer instead of null.
                byte[] ucontent = new byte[data.Length - 4];
                Array.Copy(data, 4, ucontent, 0, ucontent.Length);
                buffer = Utils.UnzipFile(ucontent, filename);
            }

            return buffer;
        }
		/// <summary>
		/// Objektum mozgatasa a szekciojan belul
		/// </summary>
		/// <remarks>Ha sikeres a mozgatas akkor az Objects es objectsBySection is modositasra kerul.</remarks>
		/// <param name="Object">Mozgatando konfiguracios objektum.</param>
		/// <param name="direction">-1 , vagy 1. -1 eseten visszafele, 1 eseten az elore mozgatas tortenik.</param>
		/// <returns>true ha sikeres a mozgatas, false ellenkezo esetben.</returns>
		public bool MoveSectionObject(ConfObject Object, int direction)
		{
			// Moves the object one step within its section list and mirrors the move in objects.
			// Objects of other sections between the two positions stay where they are.
			if (direction != -1 && direction != 1)
				throw new ArgumentException("Invalid direction argument value.");
			
			//objects listabol az Object aktualis indexenek lekerese
			int objectsIndex = this.objects.IndexOf(Object);
			// ha nincs benne a konfiguracioban, nincs mit mozgatni
			if (objectsIndex < 0)
				return false;

			// az Object szekciojanak azonositoja, ismeretlen szekcio eseten UnknownSectionId
			int sectionId = Object.IsOK ? Object.Item.Section.Id : UnknownSectionId;
			// szekcioban levo objekumok listaja
			List<ConfObject> secObjs = ObjectsBySection(sectionId);
			// ha letezik ilyen lista akkor belepes
			if (secObjs != null)
			{
				// az Object indexe a szekcio listajaban
				int sectionIndex = secObjs.IndexOf(Object);
				if (sectionIndex < 0) 
					return false;

				// az uj indexnek a szekcio listajan belul kell lennie
				if (sectionIndex + direction < 0 || sectionIndex + direction >= secObjs.Count) 
					return false;

				// kiveszi a szekcio listajabol
				secObjs.RemoveAt(sectionIndex);

				// az uj helyen eddig allo objektum, ha van ilyen
				ConfObject near = (sectionIndex+direction) < secObjs.Count ? secObjs[sectionIndex+direction] : null;

				// objektum beszurasa az uj helyre
                secObjs.Insert(sectionIndex + direction, Object);

				if (near != null)
				{
                    // Removing first changes the indexes after objectsIndex, so the
                    // neighbour's index is looked up only afterwards.
                    objects.RemoveAt(objectsIndex);
                    // az objects listaban a szomszed objektum ele kerul
					int finalIndex = objects.IndexOf(near);
					objects.Insert(finalIndex, Object);
				}
				else
				{
                    objects.RemoveAt(objectsIndex);
					// a szekcio utolso eleme, ezert az objects lista vegere kerul
					objects.Add(Object);
				}

				return true;
			}
			return false;
		}

		public void RemoveObjectAt(int index)
		{
			CheckValid();

			// Throws ArgumentOutOfRangeException for a bad index after the validity check; in that
			// case nothing has been changed.
			ConfObject Object = objects[index];

			objects.RemoveAt(index);
			mGlobalStatistics.ProcessObject(Object, -1);

            // objektum beazonositasa
			int sectionId = Object.IsOK ? Object.Item.Section.Id : UnknownSectionId;
            // ezen szekcioban levo konfiguracios objektum lista
			List<ConfObject> secObjs = ObjectsBySection(sectionId);
			// ha letezik a szekcioban lista akkor belepes
			if ((secObjs != null) && secObjs.Remove(Object))
			{
				// ures lista eseten a szekcio bejegyzese torlodik
				if (secObjs.Count == 0)
				    objectsBySection.Remove(sectionId);

				StatisticsInfo stat;
				if (mStatisticsBySection.TryGetValue(sectionId, out stat))
				{
					stat.ProcessObject(Object, -1);
				}
			}
		}
        /// <summary>
        /// Objektum torlese a konfiguraciobol.
        /// </summary>
		public void RemoveObject(ConfObject Object)
		{
            int index = objects.IndexOf(Object);
			if (index >= 0)
				RemoveObjectAt(index);
		}
		public void RemoveSectionObjects(int id)
		{
			if (objectsBySection.ContainsKey(id))
			{
				foreach (ConfObject obj in objectsBySection[id])
				{
					// objects.Remove is linear, so removing a whole section costs O(n·m).
					objects.Remove(obj);
					mGlobalStatistics.ProcessObject(obj, -1);
				}
				objectsBySection.Remove(id);
				// The section's statistics entry is dropped completely rather than decremented.
				mStatisticsBySection.Remove(id);
			}
		}
		public void RemoveSectionByAddress(int address)
		{
			ConfSection section = Definition.SectionsByAddress[address];
			if (section != null)
			{
				RemoveSectionObjects(section.Id);
			}
		}

		// Validacio ellenorzesre vonatkozoan
		public bool Validate(ConfigurationValidationInfo ValidationInfo)
		{
			foreach (ConfObject obj in Objects)
			{
				// Inactive objects are skipped. The first failure stops validation and leaves its
				// details in ValidationInfo.
				if (obj.IsActive && !obj.Validate(ValidationInfo))
					return false;
			}
            return true;
		}

		public ConfObject FindObject(int SectionId, uint Id)
		{
            return FindObjectInList(ObjectsBySection(SectionId), Id);
        }

		public ConfObject FindObjectBySectionAddress(int SectionAddress, uint Id)
		{
            return FindObjectInList(ObjectsBySectionAddress(SectionAddress), Id);
		}
		protected ConfObject FindObjectInList(IList<ConfObject> list, uint ObjectId)
		{
			if (list == null)
				return null;
			foreach (ConfObject obj in list)
			{
				if (obj.HasId && obj.Id == ObjectId)
					return obj;
			}
			return null;
		}
        /// <summary>
        /// Van-e elavult objektum a szekcioban
        /// </summary>
		public bool ContainsObsoletedObjects(int SectionId)
		{
			List<ConfObject> list = ObjectsBySection(SectionId);
			if (list == null)
				return false;
			foreach (ConfObject obj in list)
			{
				if (obj.Item != null && obj.Item.IsObsolete)
					return true;
			}
            return false;
        }
        /// <summary>
        /// Egy szekcio objektumainak felirat - ertek parjait adja vissza egy lista szamara.
        /// </summary>
        public ArrayList GetComboItemList(List<string> arguments)
        {
            // Builds a (caption, integer value) list from one section's objects. arguments[0] is
            // the section address, an optional middle argument filters by StructVersion, and the
            // last argument names an Integer parameter.
            ArrayList list = new ArrayList();
            // ures kezdo elem
            list.Add(new DictionaryEntry(string.Empty, 0u));

            // legalabb 2 argumentum kell
            if (arguments == null || arguments.Count < 2)
                return list;

            // szekcio cim beallitasa
            int sectionAddress;
            try
            {
                sectionAddress = Convert.ToInt32(arguments[0]);
            }
            catch
            {
                // csak akkor jon ide...amikor nem szam a (sectionAddress) parameter
                return list;
            }

            // struct-version szuro beallitasa
            int structVersionFilter;
            string parameterDestination;

            // 3 argumentum eseten a masodik a struct-version szuro, a harmadik a parameter neve
            if (arguments.Count > 2)
            {
                try
                {
                    // a struct-version szuro beallitasa
                    structVersionFilter = Convert.ToInt32(arguments[1]);
                    // a parameter nevenek beallitasa
                    parameterDestination = arguments[2];
                }
                catch
                {
                    // csak akkor jon ide...amikor nem szam a (structVersionFilter) parameter
                    return list;
                }
            }
            else
            {
                structVersionFilter = -1;
                // 2 argumentum eseten a masodik a parameter neve
                parameterDestination = arguments[1];
            }

            // szekcio definialasa
            ConfSection sectionDef = Definition.SectionsByAddress[sectionAddress];
            if (sectionDef == null)
                return list;

            // parameter definialasa
            ConfParameter parameterDef = sectionDef.GetParameter(parameterDestination);
            if (parameterDef == null || parameterDef.Type != ConfParameterType.Integer)
                return list;
            // Címhez tartozó ConfObject Section lista lekérdezése
            List<ConfObject> sectionObjects = ObjectsBySection(sectionDef.Id);
            if (sectionObjects != null)
            {
                foreach (ConfObject confObject in sectionObjects)
                {
                    // csak ismert itemu objektumok
                    if (!confObject.IsOK) 
                    { 
                        continue;
                    }

                    // ha nincs szuro, minden struct-version megfelel
                    if (structVersionFilter == -1 || confObject.StructVersion == structVersionFilter)
                    {
                        // Only objects whose item actually uses this same parameter definition are
                        // listed.
                        if (confObject.Item.Parameters[parameterDef.Id] == parameterDef)
                        {
                            ConfValue value = confObject.Values[parameterDef.Id];
                            // The value is truncated to 32 bits; larger values wrap around.
                            uint intvalue = (uint)value.ULongValue;
                            list.Add(new DictionaryEntry(confObject.Caption, intvalue));
                        }
                    }
                }
            }

            // The empty placeholder is dropped once at least one real entry exists. An empty
            // result still holds one ("", 0) row.
            if (list.Count > 1)
                list.RemoveAt(0);

            try
            {
                // The comparer throws if a caption is null; any sort failure leaves the list
                // unsorted instead of failing.
                list.Sort(new DictionaryEntryComparer());
            }
            catch
            {
            }

            return list;
        }
        /// <summary>
        /// Objektumok betoltese tomb adatbol, little-endian byte sorrendben.
        /// </summary>
        public void FromBinary(byte[] data, int offset, int count)
        {
            FromBinary(new BinaryBuffer(data, offset, count, Conversion.EndianBitConverter.Little));
        }

        /// <summary>
        /// Aktiv es sablon objektumok feltoltese tomb adatbol, little-endian bytesorrended (intel processzorok)
        /// </summary>
        public void FromBinary(BinaryBuffer buffer)
		{
			CheckValid();

			try
			{
				long current = 0;
				while (current < buffer.Size)
				{
					ConfObject newObject = new ConfObject(this);
					// Each object's FromBinary returns the offset of the next record, so the loop
					// walks the buffer record by record.
					current = newObject.FromBinary(buffer, current);

					if (newObject.StructType == ConfDefinition.StructTypeTemplate)
					{
						AddTemplateObject(newObject);
					}
					else if (newObject.StructType == ConfDefinition.StructTypeCustomData)
					{
						AddCustomDataObject(newObject);
					}
                    else if(newObject.StructType != ConfDefinition.StructTypeConfiguration)
					{
					    // ConfDefinition.StructTypeConfiguration eseteben kihagyja azokat az objektumokat, mely definicio frissitesenek celjaval kerulnek bele az üzenetbe.
					    AddObject(newObject);
					}
				}
			}
			catch (BufferOutOfRangeException)
			{
				// A truncated buffer clears everything loaded so far, including any objects
				// already present before this call, so a partial stream is never kept.
				Clear();
				throw;
			}
		}

        /// <summary>
        /// Konfiguraciot alakit ki tomb informaciova, little-endian sorrendezesben (intel processzorok)
        /// </summary>
        public byte[] ToBinary()
		{
            BinaryBuffer buffer = new BinaryBuffer();
            ToBinary(buffer);
			return buffer.ToArray();
		}
        /// <summary>
        /// Konfiguraciot alakit ki tomb informaciova. little-endian byte sorrendezesben (intel processzorok)
        /// </summary>
        public void ToBinary(BinaryBuffer buffer)
		{
			CheckValid();
			// The buffer is cleared, so ToBinary always produces a full image rather than
			// appending.
			buffer.Clear();

            // haszbaveheto, de igy konzisztensebb az elejen a konfiguracio strukturat is hozza adni
			PutConfiguration(buffer);

			foreach (ConfObject obj in objects)
			{
				obj.ToBinary(buffer);
			}
			// Egyedi adat objektumok hozzáfűzése
			foreach (ConfObject obj in customDataObjects.Values)
			{
                obj.ToBinary(buffer);
			}
			// Template-ok hozzáfűzése
			foreach (ConfObject obj in templateObjects.Values)
			{
				obj.ToBinary(buffer);
			}
		}
		private void PutConfiguration(BinaryBuffer buffer)
		{
			if (definition == null)
				return;

			long oldPos = buffer.Size;

			buffer.SetUInt16(buffer.Size, 0);
			buffer.SetByte(buffer.Size, ConfDefinition.StructTypeConfiguration);
            buffer.SetByte(buffer.Size, definition.Type); // Configuration.Type
			buffer.SetByte(buffer.Size, 0); // reserved

			// The header is 5 bytes plus the CRC, so its length field is 7.
			ushort length = (ushort)(buffer.Size - oldPos + ConfItem.CrcSize);
			buffer.SetUInt16(oldPos, length);
			ushort crc = CRC16.Get(buffer, oldPos, buffer.Size - oldPos);
			buffer.SetUInt16(buffer.Size, crc);
		}
        /// <summary>
        /// Objektumok hozzafuzese egy meglevo konfiguraciohoz.
        /// </summary>
        /// <param name="binary">binaris konfiguracio</param>
        public void Append(BinaryBuffer binary)
		{
			// itt egy tisztara uj konf kell hogy letrejojjon
			Configuration temp_config = new Configuration(definition);
			// buffer adatot temp_config-be tolti
            temp_config.FromBinary(binary);
			// Assigning Configuration is expected to take the object out of temp_config.Objects.
			// If it did not, this loop would never end.
			while (temp_config.Objects.Count > 0)
			{
				// az objektumot athelyezi ebbe a konfiguracioba
				temp_config.Objects[0].Configuration = this;
			}
		}
        /// <summary>
        /// Objektumok hozzafuzese egy meglevo konfiguraciohoz.
        /// </summary>
        /// <returns>false, ha a definicio nem egyezik a konfiguracioeval, egyebkent true.</returns> 
        public bool Append(BinaryBuffer binary, ConfDefinition definition, bool honorAutoNumber)
		{
			// csak ugyanazon definiciobol lehet hozzaadni az objektumokat
			if (definition != this.Definition)
				return false;

			// itt egy tisztara uj konf kell hogy letrejojjon
			Configuration temp_config = new Configuration(definition);
			// buffer adatot temp_config-be tolti
			temp_config.FromBinary(binary);
			foreach (ConfObject obj in temp_config.Objects)
			{
				// Objects are cloned into this configuration; honorAutoNumber is passed through to
				// Clone.
				obj.Clone(this, honorAutoNumber);
			}
			return true;
		}

		// Classes
        /// <summary>
        /// Objektumok statisztikaja: osszes, tiltott, elavult es ismeretlen objektumok szama
        /// </summary>
		public class StatisticsInfo
		{
			/// <summary>
			/// A shared instance returned for sections with no objects; callers must not change it.
			/// </summary>
			public static readonly StatisticsInfo Empty = new StatisticsInfo();

			public int TotalObjectsCount { get; private set; }
			public int TotalDisabledCount { get; private set; }
			public int TotalObsoletedCount { get; private set; }
			public int TotalUnknownCount { get; private set; }

			internal void Clear()
			{
				TotalObjectsCount = 0;
				TotalDisabledCount = 0;
				TotalObsoletedCount = 0;
				TotalUnknownCount = 0;
			}

			/// <summary>
			/// Increment is +1 when adding and -1 when removing, and the same object must be passed
			/// both ways so that the counts balance.
			/// </summary>
			internal void ProcessObject(ConfObject Object, int Increment)
			{
				if (Object == null)
					return;

				TotalObjectsCount+= Increment;

                // ha az objekt nem Ok es nem rendszerobjektum, akkor ismeretlen
				if (!Object.IsOK && !Object.IsSystemObject)
				{
					TotalUnknownCount+= Increment; 
                    return;
				}

                // inaktiv objektum
				if (!Object.IsActive)
				{
					TotalDisabledCount += Increment;
				}

                // elavult-e
				if (Object.Item != null && Object.Item.IsObsolete) 
				{
					TotalObsoletedCount += Increment;
       				return;
				}
			}
		}
        /// <summary>
        /// DictionaryEntry elemeket hasonlit ossze a szoveges kulcsuk alapjan.
        /// </summary>
        private class DictionaryEntryComparer : IComparer
        {

            #region IComparer Members

            int IComparer.Compare(object x, object y)
            {
                // Assumes both entries are DictionaryEntry values with string keys; any other item
                // throws.
                string keyX = (x as DictionaryEntry?).Value.Key as string;
                string keyY = (y as DictionaryEntry?).Value.Key as string;
                return keyX.CompareTo(keyY);
                
            }

            #endregion

        }
    }
    /// <summary>
    /// Validacio eredmenyet visszaado osszetett valtozo
    /// </summary>
    public class ConfigurationValidationInfo
	{
		/// <summary>
		/// Result codes stored in State; -1 covers errors without a specific code.
		/// </summary>
		public const int StateOK = 0;
		public const int StateKeyViolation = 1;
		public const int StateRangeViolation = 2;
		public const int StateRequired = 3;
		public const int StateEmptyValue = 4;
		public const int StateInvalidParameter = 5;
		public const int StateUnknownError = -1;

		public ConfObject Object;
		public ConfParameter Parameter;
		public object[] Arguments;

        /// <summary>
        /// Hibajelzesek
        /// </summary>
		public int State;

		public ConfigurationValidationInfo()
			: this(null, null, StateOK)
		{
		}
		public ConfigurationValidationInfo(ConfObject Object, ConfParameter Parameter, int State, params object[] Arguments)
		{
			Set(Object, Parameter, State, Arguments);
		}
		public void Set(ConfObject Object, ConfParameter Parameter, int State, params object[] Arguments)
		{
			this.Object = Object;
			Set(Parameter, State, Arguments);
		}
		public void Set(ConfParameter Parameter, int State, params object[] Arguments)
		{
			this.Parameter = Parameter;
			this.Arguments = Arguments;
			this.State = State;
		}
	}
}
