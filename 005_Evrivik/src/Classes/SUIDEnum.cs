using System;
using System.Collections.Generic;

namespace Evrivik.Classes
{
	/// <summary>
	/// Class representing a SUID based enum with a specific text
	/// </summary>
	public class SUIDEnum 
	{
		private readonly SUIDVersion mVersion;
		/// <summary>
		/// Prefixes valid for this SUID version; only masks starting with one of them are accepted.
		/// </summary>
		private readonly List<string> mSUIDPrefixes;
		private List<SUIDEnumValue> mItems;

		public SUIDEnum(SUIDVersion version)
		{
			mVersion = version;
            mItems = new List<SUIDEnumValue>();
            mSUIDPrefixes = new List<string>(SUID.GetVersionTypeStrings(version));
		}

		public SUIDVersion Version
		{
			get
			{
				return mVersion;
			}
		}

		/// <summary>
		/// Generate a SUID item from the enum value and add it to the list
		/// </summary>
		/// <param name="value">The EnumValue used to generate the SUID mask</param>
		/// <returns>true is the item was added succesfuly, false otherwise</returns>
		public bool Add(EnumValue value)
		{
			if (value == null)
				throw new ArgumentNullException("value");

			if (string.IsNullOrEmpty(value.Data))
				return false;

			// Simplify comparisons below
			var work = value.Data.Trim().ToUpperInvariant();
			var match = false;
			
			foreach (var s in mSUIDPrefixes)
			{
				if (work.StartsWith(s))
				{
					match = true;
					break;
				}
			}

			// Values whose data does not start with a prefix of this version are rejected and
			// return false.
			if (!match) return false;
			
			var item = new SUIDEnumValue(work, value);
			mItems.Add(item);
			return true;
		}
        /// <summary>
        /// Removes a SUIDemum item from the list
        /// </summary>
        /// <param name="enumValue">The Enum.Value to remove</param>
        /// <returns>true is the item was remove succesfuly, false otherwise</returns>
        public bool Remove(int enumValue)
        {
        	// Only the first item with a matching enum value is removed; any duplicates stay.
        	for (var i = 0; i < mItems.Count; i++)
            {
                if (mItems[i].EnumValue.Value == enumValue)
                {
                    mItems.RemoveAt(i);
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// clear all SUIDenums
        /// </summary>
		public void Clear()
        {
            mItems.Clear();
        }
		
		/// <summary>
		/// search a defined text (in PC format (x-yyyy)) for the suid mask in the enum items 
		/// </summary>
		/// <param name="suid">The SUID to search</param>
		/// <returns>The EnumValue if found, null otherwise</returns>
		public EnumValue FindItem(SUID suid)
		{
			if (suid == null) return null;
			// A SUID of another version never matches, even if its text would fit a mask.
			if (suid.Version != Version) return null;
			// Items are checked in insertion order, and the first matching mask wins.
			foreach (var value in mItems)
			{
				if (value.CheckSUID(suid))
				{
					return value.EnumValue;
				}
			}				
			return null;
		}
	}
}
