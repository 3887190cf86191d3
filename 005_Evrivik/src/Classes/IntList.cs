/*
 * Keeps a list of integers in ascending order with no repeats, using binary search both to find an
 * id and to find where a new one goes. The indexer is read-only, so Add is the only way to insert,
 * and the order cannot be broken from outside.
 */
using System;
using System.Collections.Generic;
using System.Collections;

namespace Evrivik.Classes
{
    public class IntList : IEnumerable
    {
        #region Public methods

        public IntList()
        {
            ids = new List<int>();
        }

        public int Count
        {
            get { return ids.Count; }
        }

        public int this[int index]
        {
            get { return ids[index]; }
        }

        public virtual int Add(int Id)
        {
            int left = 0, 
                right = ids.Count - 1;
            
            // When Id is found, its index is returned and nothing is inserted. When the loop ends,
            // left is the first position holding a greater entry, so inserting there keeps the
            // order. For 2,5,9 and Id 6, mean 1 gives 5 < 6, so left becomes 2; mean 2 gives 9 >
            // 6, so right becomes 1, and 6 is inserted at index 2.
            while (left <= right)
            {
                int mean = (left + right)/2;
                if (ids[mean] > Id)
                {
                    right = mean - 1;
                    continue;
                }
                if (ids[mean] < Id)
                {
                    left = mean + 1;
                    continue;
                }
                return mean;
            }
            ids.Insert(left, Id);
            return left;
        }

        public virtual bool ContainsId(int Id)
        {
            return IndexOf(Id) >= 0;
        }

        public virtual void Clear()
        {
            ids.Clear();
        }

        public virtual void Remove(int Id)
        {
            int index = IndexOf(Id);
            if (index >= 0)
            {
                RemoveAt(index);
            }
        }

        public virtual void RemoveAt(int index)
        {
            ids.RemoveAt(index);
        }

        public virtual int IndexOf(int Id)
        {
            int left = 0, right = ids.Count - 1;
            while (left <= right)
            {
                int mean = (left + right)/2;
                if (ids[mean] > Id)
                {
                    right = mean - 1;
                    continue;
                }
                if (ids[mean] < Id)
                {
                    left = mean + 1;
                    continue;
                }
                return mean;
            }
            // Same search as Add, without inserting; returns -1 when absent.
            return -1;
        }

        public virtual bool Equals(IntList Ids)
        {
            if ((Ids != null) && (Count == Ids.Count))
            {
                for (int i = 0; i < Count; i++)
                {
                    if (Ids[i] != ids[i])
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
            if (Count == 0)
            {
                return "";
            }
            // Comma-joined without spaces, such as "2,5,9"; an empty list gives an empty string.
            string res = ids[0].ToString();
            for (int i = 1; i < Count; i++)
            {
                res += "," + ids[i].ToString();
            }
            return res;
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            for (int counter = 0; counter < ids.Count; counter++)
            {
                yield return (ids[counter]);
            }
        }

        #endregion

        #region Private fields

        private List<int> ids;

        #endregion
    }
}
