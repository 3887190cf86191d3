/*
 * Indexes device users three ways: the base list and Id index, plus a login dictionary. The list
 * is sorted by user name, ignoring case, after each accepted Add and each successful Remove. A
 * user is accepted only if both its login and its Id are still unused. DeviceUser, the record kept
 * here, turns a null login or name into an empty string.
 */
using System;
using System.Collections.Generic;

namespace Evrivik.Devices
{
    public class DeviceUserList : DeviceObjectList<IDeviceUser>, IComparer<IDeviceUser>
    {
        /// <summary>
        /// Keys use the default ordinal, case-sensitive string comparison, so logins that differ
        /// only in case count as different users.
        /// </summary>
        Dictionary<string, IDeviceUser> userLogins = new Dictionary<string, IDeviceUser>();

        public override void Add(IDeviceUser obj)
        {
            // The base call may drop the user on a duplicate Id; its login is registered here
            // only if the user was kept.
            if (!userLogins.ContainsKey(obj.Login))
            {
                base.Add(obj);
                if (objects.Contains(obj))
                {
                    userLogins.Add(obj.Login, obj);
                    objects.Sort(this);
                }
            }
        }

        /// <summary>
        /// Clear
        /// </summary>
        public override void Clear()
        {
            base.Clear();
            userLogins.Clear();
        }


        /// <summary>
        /// Remove
        /// </summary>
        /// <param name="obj"></param>
        public override bool Remove(IDeviceUser obj)
        {
            // The login entry goes first; the base call then removes the Id entry and the list
            // item.
            userLogins.Remove(obj.Login);
            bool res = base.Remove(obj);
            if (res)
            {
                objects.Sort(this);
            }
            return res;
        }

        /// <summary>
        /// Returns null for an unknown login; a null Login makes the dictionary throw
        /// ArgumentNullException.
        /// </summary>
        public IDeviceUser FindLogin(string Login)
        {
            IDeviceUser dsobj;
            if (!userLogins.TryGetValue(Login, out dsobj))
            {
                dsobj = null;
            }
            return dsobj;
        }

        #region IComparer<IDeviceUser> Members

        public int Compare(IDeviceUser x, IDeviceUser y)
        {
            return string.Compare(x.Username, y.Username, true);
        }

        #endregion
    }

    public class DeviceUser : IDeviceUser
    {
        bool isActive;
        uint id;
        string login = string.Empty;
        string username = string.Empty;

        public DeviceUser(bool isActive, uint id, string login, string username)
        {
            this.isActive = isActive;
            this.id = id;
            this.login = login == null ? string.Empty : login;
            this.username = username == null ? string.Empty : username;
        }

        #region IDeviceObject Member

        public bool IsActive
        {
            get { return isActive; }
        }

        public uint Id
        {
            get { return id; }
        }

        public string Login
        {
            get { return login; }
        }

        public string Username
        {
            get { return username; }
        }

        #endregion
    }
}
