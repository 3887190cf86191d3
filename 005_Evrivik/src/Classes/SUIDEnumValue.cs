using System;

namespace Evrivik.Classes
{
	/// <summary>
	/// Class representing a SUID based enum with a specific text
	/// </summary>
	public class SUIDEnumValue
	{
		private readonly string mMask;
		private readonly EnumValue mEnumValue;

		internal SUIDEnumValue(string mask, EnumValue enumValue)
		{
			mMask = mask;
			mEnumValue = enumValue;
		}

		public string Mask
		{
			get
			{ return mMask;}
		}
		public EnumValue EnumValue
		{
			get
			{ return mEnumValue;}
		}
		/// <summary>
		/// A mask position holding this character matches any character in the SUID, including a
		/// position past its end.
		/// </summary>
		public const char ANY_CHARACTER = 'X';

		/// <summary>
		/// Check if a suid meet the mask define.
		/// </summary>
		/// <param name="suid">The SUID to check against the enum</param>
		/// <returns>true is the Enum match of the SUID is acceptable, false otherwise.</returns>
		internal bool CheckSUID(SUID suid)
		{
			var suidText = suid.ToString(true);

			// Characters of the SUID beyond the mask length are ignored, so a mask acts as a
			// prefix pattern.
			if (suidText.Length >= Mask.Length)
			{
				for (var i = 0; i < Mask.Length; i++)
				{
					if (suidText[i] != Mask[i] && Mask[i] != ANY_CHARACTER)
						return false;
				}
			} else {
			    // A SUID shorter than the mask matches only when every remaining mask position is
			    // the wildcard.
			    for (var i = 0; i < Mask.Length; i++)
			    {
			        if (i < suidText.Length)
			        {
			            if (suidText[i] != Mask[i] && Mask[i] != ANY_CHARACTER)
			                return false;
			        }
			        else if (Mask[i] != ANY_CHARACTER) // If we have run out of SUID and have non-X, then fail.
			            return false;
			    }
			}
			return true;
		}
	}
}
