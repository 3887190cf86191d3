/*
 * Maps integer ids to values of T through two parallel lists: an IntList of ids in ascending order
 * without duplicates, and a List<T> whose entry at each index belongs to the id at that index.
 * Every change goes through both lists at the same index. Lookup is therefore a binary search on
 * the ids, and enumeration yields values in id order.
 */
using System;
using System.Collections.Generic;
using System.Collections;

namespace Evrivik.Classes
{
    public class IdsList<T> : IEnumerable<T>
    {
        #region Public methods

        public IdsList() : this(default(T))
        {
        }

        public IdsList(T DefaultValue)
        {
            ids = new IntList();
            values = new List<T>();
            // Returned by the indexer for an id that is not present.
            defaultValue = DefaultValue;
        }

        public IntList Ids
        {
            get { return ids; }
        }

        public int Count
        {
            get { return ids.Count; }
        }

        public T this[int Id]
        {
            get
            {
                int index = ids.IndexOf(Id);
                if (index >= 0)
                {
                    return values[index];
                }
                return defaultValue;
            }
            set
            {
                // Assigning to an id adds it or replaces its value.
                Add(Id, value);
            }
        }

        public virtual int Add(int Id, T Value)
        {
            int index = ids.Add(Id);
            // IntList.Add returns the index of an id that is already present without inserting it,
            // so a grown id count shows that a new id was added. With ids 2 and 5, Add(3, v) puts
            // 3 and v at index 1, and a later Add(5, w) overwrites the value at index 2.
            if (ids.Count > values.Count)
            {
                values.Insert(index, Value);
            }
            else
            {
                values[index] = Value;
            }
            return index;
        }

        public virtual T At(int index)
        {
            return values[index];
        }

        public virtual void Clear()
        {
            ids.Clear();
            values.Clear();
        }

        public virtual bool ContainsId(int Id)
        {
            return ids.ContainsId(Id);
        }

        public virtual void Remove(int Id)
        {
            int index = ids.IndexOf(Id);
            if (index >= 0)
            {
                ids.RemoveAt(index);
                values.RemoveAt(index);
            }
        }

        public virtual void RemoveAt(int index)
        {
            ids.RemoveAt(index);
            values.RemoveAt(index);
        }
        
        public virtual void SetAt(int index, T Value)
        {
            // Replaces the value at a position without touching its id.
            values[index] = Value;
        }

        public virtual bool Equals(IdsList<T> List)
        {
            if ((List != null) && (Count == List.Count))
            {
                for (int i = 0; i < Count; i++)
                {
                    // Equal when the ids match pairwise and the values at each position are equal
                    // by object.Equals.
                    if ((List.Ids[i] != Ids[i]) || (!object.Equals(List.At(i), At(i))))
                    {
                        return false;
                    }
                }
                return true;
            }
            return false;
        }

        public override string ToString()
        {
            return ids.ToString();
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            for (int counter = 0; counter < values.Count; counter++)
            {
                yield return (values[counter]);
            }
        }

        #endregion

        #region IEnumerable<T> Members

        IEnumerator<T> IEnumerable<T>.GetEnumerator()
        {
            for (int counter = 0; counter < values.Count; counter++)
            {
                yield return (values[counter]);
            }
        }

        #endregion

        #region Private fields

        private IntList ids;

        private List<T> values;

        private T defaultValue;

        #endregion
    }
}
