/*
 * Stores device data points in the Id-indexed base list and adds two lookups: one by address and
 * type through a synthetic Guid, and one by address alone. Add ignores a second point with the
 * same address and type. The address lookup holds one point per address, the first one added, and
 * Remove passes that entry to another point at the same address when its holder goes. Clear
 * empties all three stores together.
 */
using System;
using System.Collections.Generic;

namespace Evrivik.Devices
{
    public class DeviceDataPointList : DeviceObjectList<DeviceDataPoint>, IComparer<DeviceDataPoint>
    {
        Dictionary<uint, DeviceDataPoint> datapoints = new Dictionary<uint, DeviceDataPoint>();
        Dictionary<Guid, DeviceDataPoint> datapointsEx = new Dictionary<Guid, DeviceDataPoint>();

        public DeviceDataPointList() { }

        /// <summary>
        /// Puts the address in the first 32 bits and the type value in the next two 16-bit fields,
        /// with the rest zero, so each address-type pair gets its own Guid. For example, address 5
        /// with type value 65537 gives fields 5, 1, 1.
        /// </summary>
        static Guid GetGuid(uint address, DataPointType pointType)
        {
            uint itype = (uint)pointType;
            return new Guid(address,
                (ushort)(itype / 65536), (ushort)(itype % 65536),
                0, 0, 0, 0, 0, 0, 0, 0);
        }

        public override void Add(DeviceDataPoint obj)
        {
            Guid guid = GetGuid(obj.Address, obj.Type);
            if (!datapointsEx.ContainsKey(guid))
            {
                base.Add(obj);
                datapointsEx.Add(guid, obj);
                if (!datapoints.ContainsKey(obj.Address))
                {
                    datapoints.Add(obj.Address, obj);
                }
            }
        }

        /// <summary>
        /// Clear
        /// </summary>
        public override void Clear()
        {
            base.Clear();
            datapoints.Clear();
            datapointsEx.Clear();
        }

        /// <summary>
        /// Remove
        /// </summary>
        /// <param name="obj"></param>
        public override bool Remove(DeviceDataPoint obj)
        {
            // Dropping the Guid entry first keeps the removed point out of the replacement search
            // below.
            datapointsEx.Remove(GetGuid(obj.Address, obj.Type));
            // Removes the address entry only if it pointed to this point's type, and then hands it
            // to another remaining point at the same address, if any.
            DeviceDataPoint current;
            if (datapoints.TryGetValue(obj.Address, out current) && current.Type == obj.Type)
            {
                datapoints.Remove(obj.Address);
                foreach (DeviceDataPoint other in datapointsEx.Values)
                {
                    if (other.Address == obj.Address)
                    {
                        datapoints.Add(obj.Address, other);
                        break;
                    }
                }
            }
            return base.Remove(obj);
        }

        /// <summary>
        /// Returns null on a miss; when several types share an address, it yields whichever point
        /// holds that address entry.
        /// </summary>
        public DeviceDataPoint FindDataPoint(uint Address)
        {
            DeviceDataPoint dsobj;
            if (!datapoints.TryGetValue(Address, out dsobj))
            {
                dsobj = null;
            }
            return dsobj;
        }

        public DeviceDataPoint FindDataPoint(uint Address, DataPointType pointType)
        {
            DeviceDataPoint dsobj;
            datapointsEx.TryGetValue(GetGuid(Address, pointType), out dsobj);
            return dsobj;
        }

        #region IComparer<DeviceDataPoint> Members

        public int Compare(DeviceDataPoint x, DeviceDataPoint y)
        {
            return string.Compare(x.Caption, y.Caption, true);
        }

        #endregion
    }
}
