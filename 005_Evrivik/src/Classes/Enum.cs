/*
 * Represents one named enumeration: an Id, caption, name and description, plus an EnumValueList of
 * its values that is built lazily. The list is created the first time Values is read, and the
 * owning EnumList is then asked through its LoadEnumValues event to fill it. An Enum with no owner
 * keeps an empty list. For data binding it hands over its values' ComboItems, and ToString gives
 * the caption.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.ComponentModel;

namespace Evrivik.Classes
{
    public class Enum : IListSource, IObject
    {
        /// <summary>
        /// Shared placeholder with no owner, Id 0 and empty strings; EnumList.GetList puts it first
        /// so a bound list starts with a blank entry.
        /// </summary>
        public static Enum Empty = new Enum(null);

        public Enum(EnumList EnumList, int Id, 
            string Caption, string Name, string Description)
        {
            id = Id;
            caption = Caption;
            name = Name;
            description = Description;
            enumList = EnumList;
        }

        public Enum(EnumList EnumList)
            : this(EnumList, 0, string.Empty, string.Empty,
                string.Empty)
        {
        }

        public EnumList EnumList
        {
            get { return enumList; }
        }

        public int Id
        {
            get { return id; }
            set { id = value; }
        }

        public string Caption
        {
            get { return caption; }
            set { caption = value; }
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public string Description
        {
            get { return description; }
            set { description = value; }
        }

        public int Address
        {
            get { return 0; }
        }

        public int ParentId
        {
            get { return 0; }
        }

        public int TypeId
        {
            get { return 20; }
        }

        public int TypeIdEx
        {
            get { return 0; }
        }

        public EnumValueList Values
        {
            get
            {
                if (values == null)
                {
                    // The list is stored before the owner is called, so a load handler that reads
                    // Values gets this same list instead of starting a second load.
                    values = new EnumValueList();
                    if (enumList != null)
                    {
                        enumList.OnLoadEnumValues(this);
                    }
                }
                return values;
            }
        }

        public override string ToString()
        {
            return Caption;
        }
        
        public int GetNewValue()
        {
            // Values is kept in ascending value order, so the last entry is the largest; for
            // values 0, 3 and 7 the result is 8, and an empty list gives 0.
            if (Values.Count == 0)
            {
                return 0;
            }
            else
            {
                return values.At(values.Count - 1).Value+1;
            }
        }

        public void SetValueCaption(
            int Value, int LanguageId, string Caption, int CurrentLanguageId)
        {
            Values[Value].SetCaption(LanguageId, Caption, CurrentLanguageId);
            if (LanguageId == CurrentLanguageId)
            {
                values.ComboItems.Sort();
            }
        }

        public bool ContainsListCollection
        {
            get { return false; }
        }

        public IList GetList()
        {
            return (Values.ComboItems);
        }

        private EnumList enumList;

        private int id;

        private string caption;

        private string name;

        private string description;

        private EnumValueList values;
    }
}
