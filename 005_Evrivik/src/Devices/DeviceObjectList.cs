/*
 * Keeps device objects in insertion order alongside an Id dictionary, so lookups by Id are direct
 * and an object whose Id is already used is ignored. The list is exposed for data binding through
 * IListSource and for enumeration. The non-generic subclass re-sorts the list by caption, ignoring
 * case, after each Add and each successful Remove, so indexes shift as objects come and go.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.ComponentModel;


namespace Evrivik.Devices
{
    public class DeviceObjectList<T> : IListSource, IEnumerable<T>
        where T : IDeviceObjectBase
    {
        /// <summary>
        /// Protected so subclasses can sort it in place; it holds the same objects as objectsId.
        /// </summary>
        protected List<T> objects = new List<T>();
        Dictionary<uint, T> objectsId = new Dictionary<uint, T>();

        public DeviceObjectList() { }

        public int Count
        {
            get { return objects.Count; }
        }

        public T this[int index]
        {
            get { return objects[index]; }
        }


        public virtual void Add(T obj)
        {
            if (!objectsId.ContainsKey(obj.Id))
            {
                objects.Add(obj);
                objectsId.Add(obj.Id, obj);
            }
        }

        public virtual void Clear()
        {
            objects.Clear();
            objectsId.Clear();
        }

        public virtual bool Remove(T obj)
        {
            objectsId.Remove(obj.Id);
            return objects.Remove(obj);
        }

        public T FindObjectId(uint Id)
        {
            T dsobj;
            if (!objectsId.TryGetValue(Id, out dsobj))
            {
                // Unknown Ids give default(T), which is null for reference types.
                dsobj = default(T);
            }
            return dsobj;
        }


        #region IListSource Member

        public bool ContainsListCollection
        {
            get { return false; }
        }

        /// <summary>
        /// Hands out the inner list itself, so bound views see later changes; edits made through it
        /// don't update the Id index.
        /// </summary>
        public System.Collections.IList GetList()
        {
            return objects;
        }

        #endregion


        #region IEnumerable<T> Member

        public IEnumerator<T> GetEnumerator()
        {
            return objects.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion

    }




    public class DeviceObjectList : DeviceObjectList<IDeviceObject>, IComparer<IDeviceObject>
    {
        public override void Add(IDeviceObject obj)
        {
            base.Add(obj);
            // Sorts even when the base dropped a duplicate; List.Sort isn't stable, so objects
            // with equal captions may swap places.
            objects.Sort(this); 
        }

        public override bool Remove(IDeviceObject obj)
        {
            bool res = base.Remove(obj);
            if (res)
            {
                objects.Sort(this);
            }
            return res;
        }

        #region IComparer<IDeviceObject> Member

        public int Compare(IDeviceObject x, IDeviceObject y)
        {
            return string.Compare(x.Caption, y.Caption, true);
        }

        #endregion
    }
}
