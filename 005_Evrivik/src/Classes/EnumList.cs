/*
 * Keeps a set of Enum objects indexed three ways, by Id, by Name and by Caption, in sorted lists.
 * A ReaderWriterLock guards the three lookups, Add and Clear. Enums created through Add(int, ...)
 * point back to this list, and when one first needs its values it calls OnLoadEnumValues, which
 * raises LoadEnumValues. GetNewEnumCaption and GetNewEnumName find unused texts by numbering, and
 * GetList feeds data binding.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Threading;
using System.ComponentModel;

namespace Evrivik.Classes
{
    public class EnumList : IEnumerable, IListSource
    {
        public delegate void LoadEnumValuesEventHandler(Enum Enum);
        public event LoadEnumValuesEventHandler LoadEnumValues;

        public EnumList()
        {
        }

        public EnumList(LoadEnumValuesEventHandler LoadEnumValues)
        {
            this.LoadEnumValues += LoadEnumValues;
        }

        public int Count
		{
			get { return EnumIds.Count; }
		}

		public SortedList<int, Enum> EnumIds
		{
			get { return enumIds; }
		}

		public SortedList<string, Enum> EnumNames
		{
			get { return enumNames; }
		}
		
		public SortedList<string, Enum> EnumCaptions
		{
			get { return enumCaptions; }
		}

        public void OnLoadEnumValues(Enum Enum)
        {
            // With no handler attached, the Enum keeps the empty value list it has just created.
            if (LoadEnumValues != null)
            {
                LoadEnumValues(Enum);
            }
        }

        public Enum GetById(int Id)
        {
            // Id 0 is the Id of Enum.Empty and of an enum built by the one-argument constructor,
            // and it is answered with null without a lookup.
            if (Id == 0)
            {
                return null;
            }
            Enum val = null;
            rwlock.AcquireReaderLock(-1);
            try
            {
                enumIds.TryGetValue(Id, out val);
            }
            finally
            {
                rwlock.ReleaseReaderLock();
            }
            return val;
        }
        
		public Enum GetByName(string Name)
        {
            Enum val = null;
            rwlock.AcquireReaderLock(-1);
            try
            {
                // A null Name makes SortedList.TryGetValue throw; an unknown name leaves val null.
                enumNames.TryGetValue(Name, out val);
            }
            finally
            {
                rwlock.ReleaseReaderLock();
            }
            return val;
        }

        public Enum GetByCaption(string Caption)
        {
            if (Caption == string.Empty)
            {
                return null;
            }
            Enum val = null;
            rwlock.AcquireReaderLock(-1);
            try
            {
                enumCaptions.TryGetValue(Caption, out val);
            }
            finally
            {
                rwlock.ReleaseReaderLock();
            }
            return val;
        }

        public void Add(Enum Enum)
        {
            if (Enum == null)
            {
                return;
            }
            rwlock.AcquireWriterLock(-1);
            try
            {
                // Only a new Id is stored, and a second Enum with a known Id is ignored. Names and
                // captions are written by indexer, so an Enum whose Name or Caption equals
                // another's replaces it in that index while both stay in enumIds. A null Name or
                // Caption makes SortedList throw.
                if (!enumIds.ContainsKey(Enum.Id))
                {
                    enumIds[Enum.Id] = Enum;
                    enumNames[Enum.Name] = Enum;
                    enumCaptions[Enum.Caption] = Enum;
                }
            }
            finally
            {
                rwlock.ReleaseWriterLock();
            }
        }

        public Enum Add(int Id, string Caption, string Name, string Description)
        {
            // The new Enum keeps this list as its owner, so its Values load through
            // LoadEnumValues.
            Enum val = new Enum(this, Id, Caption, Name, Description);
            Add(val);
            return val;
        }

        public void Clear()
        {
            rwlock.AcquireWriterLock(-1);
            try
            {
                enumIds.Clear();
                enumNames.Clear();
                enumCaptions.Clear();
            }
            finally
            {
                rwlock.ReleaseWriterLock();
            }
        }

        public Enum FindEnumDuplicate(int IgnoredId, string Caption, string Name)
        {
            // Linear scan in Id order that returns the first other enum whose caption or name
            // matches; passing the Id of the enum being edited stops it from matching itself.
            foreach (KeyValuePair<int, Enum> e in enumIds)
            {
                if (e.Value.Id != IgnoredId)
                {
                    if ((e.Value.Caption == Caption) ||
                        (e.Value.Name == Name))
                    {
                        return e.Value;
                    }
                }
            }
            return null;
        }

        public string GetNewEnumCaption(string Caption)
        {
            int i;

            // A trailing number after the last space becomes the start counter: "Status 3" tries
            // "Status 3", then "Status 4". Otherwise the counter is 1, which means the bare
            // caption, so "Status" tries "Status", then "Status 2". The space must sit at index 2
            // or later, so "A 5" stays whole and tries "A 5", then "A 5 2".
            int p = Caption.LastIndexOf(" ");
            if (p > 1 && int.TryParse(Caption.Substring(p + 1), out i))
            {
                Caption = Caption.Substring(0, p);
            }
            else
            {
                i = 1;
            }

            string ret;
            while (true)
            {
                if (i == 1)
                {
                    ret = Caption;
                }
                else
                {
                    ret = Caption + " " + i.ToString();
                }
                if (!enumCaptions.ContainsKey(ret))
                {
                    break;
                }
                i++;
            }
            return ret;
        }

        public string GetNewEnumName(string Name)
        {
            int i;

            // Same numbering as GetNewEnumCaption, with "_" as the separator and checked against
            // names: "Color_2" tries "Color_2", then "Color_3" and onward.
            int p = Name.LastIndexOf("_");
            if (p > 1 && int.TryParse(Name.Substring(p + 1), out i))
            {
                Name = Name.Substring(0, p);
            }
            else
            {
                i = 1;
            }

            string ret;
            while (true)
            {
                if (i == 1)
                {
                    ret = Name;
                }
                else
                {
                    ret = Name + "_" + i.ToString();
                }
                if (!enumNames.ContainsKey(ret))
                {
                    break;
                }
                i++;
            }
            return ret;
        }

        public void RemoveEnum(Enum Enum)
        {
            // Keys come from the Enum's current Id, Name and Caption, so these must still hold the
            // values it was added with.
            enumIds.Remove(Enum.Id);
            enumNames.Remove(Enum.Name);
            enumCaptions.Remove(Enum.Caption);
        }

        public bool ContainsListCollection
        {
            get { return false; }
        }

        public IList GetList()
        {
            ArrayList list = new ArrayList();
            // Enum.Empty comes first, followed by the enums in the string order of their captions.
            list.Add(Enum.Empty);
            foreach (Enum e in enumCaptions.Values)
            {
                list.Add(e);
            }
            return (list);
        }
        
        public IEnumerator GetEnumerator()
        {
            return enumIds.Values.GetEnumerator();
        }

        private SortedList<int, Enum> enumIds =
            new System.Collections.Generic.SortedList<int, Enum>();

        private SortedList<string, Enum> enumNames =
            new System.Collections.Generic.SortedList<string, Enum>();

        private SortedList<string, Enum> enumCaptions =
            new System.Collections.Generic.SortedList<string, Enum>();

        private ReaderWriterLock rwlock = new ReaderWriterLock();
    }
}
