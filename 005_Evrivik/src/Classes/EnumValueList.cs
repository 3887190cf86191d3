/*
 * Holds the values of one Enum in three collections under one ReaderWriterLock. The first is
 * values, an IdsList in ascending value order that Count, At, the index searches and enumeration
 * read. The second is comboItems, a List of the same entries sorted by EnumValue.CompareTo, which
 * GetList hands to data binding. The third is createdValues, placeholders the indexer makes for
 * values that were never added. Add and the Remove methods change values and comboItems together,
 * and placeholders stay out of both.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Threading;
using System.ComponentModel;

namespace Evrivik.Classes
{
    public class EnumValueList : IEnumerable, IListSource
    {
        public EnumValueList()
        {
            rwlock = new ReaderWriterLock();
            // A null default lets the indexer tell a missing value from a stored one.
            values = new IdsList<EnumValue>(null);
            comboItems = new List<EnumValue>();
            createdValues = new IdsList<EnumValue>(null);
        }

        /// <summary>
        /// GetList returns this same instance, not a copy.
        /// </summary>
        public List<EnumValue> ComboItems
        {
            get { return comboItems; }
        }

        public EnumValue this[int value]
        {
            // Looks in values first, then in createdValues. An unknown value gets a new EnumValue
            // whose caption and name are the number, cached so later calls for it return the same
            // object. It is still not added, so Count, Exists and enumeration ignore it.
            get
            {
                rwlock.AcquireReaderLock(-1);
                EnumValue val;
                try
                {
                    val = values[value];
                }
                finally
                {
                    rwlock.ReleaseReaderLock();
                }
                if (val == null)
                {
                    rwlock.AcquireReaderLock(-1);
                    try
                    {
                        val = createdValues[value];
                    }
                    finally
                    {
                        rwlock.ReleaseReaderLock();
                    }
                    if (val == null)
                    {
                        val = new EnumValue(value);
                        rwlock.AcquireWriterLock(-1);
                        try
                        {
                            createdValues[value] = val;
                        }
                        finally
                        {
                            rwlock.ReleaseWriterLock();
                        }
                    }
                }
                return val;
            }
        }

        public int Count
		{
			get
            {
                rwlock.AcquireReaderLock(-1);
                try
                {
                    return (values.Count);
                }
                finally
                {
                    rwlock.ReleaseReaderLock();
                }
            }
		}

        public int IndexOfValue(int Value)
        {
            // Position in ascending value order, found by binary search, or -1 when absent.
            return (values.Ids.IndexOf(Value));
        }

        public EnumValue At(int index)
        {
            rwlock.AcquireReaderLock(-1);
            try
            {
                return (values.At(index));
            }
            finally
            {
                rwlock.ReleaseReaderLock();
            }
        }

        public void Add(EnumValue Value)
        {
            if (Value == null)
            {
                return;
            }
            rwlock.AcquireWriterLock(-1);
            try
            {
                // Only a value not yet present enters comboItems, which is re-sorted to keep value
                // order; values is written in every case, replacing any entry with the same Value.
                if (!values.ContainsId(Value.Value))
                {
                    comboItems.Add(Value);
                    comboItems.Sort();
                }
                values[Value.Value] = Value;
            }
            finally
            {
                rwlock.ReleaseWriterLock();
            }
        }

        public EnumValue Add(int Value, string Caption, string Name,
            int IconId, System.Drawing.Color ForeColor, System.Drawing.Color BackColor,
            string Data, Enum ChildEnum)
        {
            EnumValue val = new EnumValue(Value, Caption, Name,
                IconId, ForeColor, BackColor, Data, ChildEnum);
            Add(val);
            return val;
        }

        public int IndexOfCaption(string caption)
        {
            rwlock.AcquireReaderLock(-1);
            try
            {
                for (int i = 0; i < values.Count; i++)
                {
                    // Case-insensitive comparison under the current culture; the result is a
                    // position in value order, usable with At and RemoveAt, or -1 when none
                    // matches.
                    if (string.Compare(values.At(i).Caption, caption, true) == 0)
                    {
                        return i;
                    }
                }
                return -1;
            }
            finally
            {
                rwlock.ReleaseReaderLock();
            }
        }

        public int IndexOfName(string name)
        {
            rwlock.AcquireReaderLock(-1);
            try
            {
                for (int i = 0; i < values.Count; i++)
                {
                    if (string.Compare(values.At(i).Name, name, true) == 0)
                    {
                        return i;
                    }
                }
                return -1;
            }
            finally
            {
                rwlock.ReleaseReaderLock();
            }
        }

        public void Remove(EnumValue Value)
        {
            rwlock.AcquireWriterLock(-1);
            try
            {
                values.Remove(Value.Value);
                comboItems.RemoveAll(delegate(EnumValue item) { return item.Value == Value.Value; });
            }
            finally
            {
                rwlock.ReleaseWriterLock();
            }

        }

        public void RemoveAt(int Index)
        {
            rwlock.AcquireWriterLock(-1);
            try
            {
                // The value is read before removal because afterwards the index points at a
                // different entry, and comboItems is matched by value, not by position.
                int removedValue = values.Ids[Index];
                values.RemoveAt(Index);
                comboItems.RemoveAll(delegate(EnumValue item) { return item.Value == removedValue; });
            }
            finally
            {
                rwlock.ReleaseWriterLock();
            }
        }

        public bool Exists(int Value)
        {
            // Placeholders made by the indexer are not counted.
            return (IndexOfValue(Value) >= 0);
        }
        
        public IEnumerator GetEnumerator()
        {
            for (int counter = 0; counter < values.Count; counter++)
            {
                yield return (values.At(counter));
            }
        }

        public bool ContainsListCollection
        {
            get { return false; }
        }

        public IList GetList()
        {
            return (ComboItems);
        }

        private ReaderWriterLock rwlock;

        private IdsList<EnumValue> values;

        private List<EnumValue> comboItems;

        private IdsList<EnumValue> createdValues;
    }
}
