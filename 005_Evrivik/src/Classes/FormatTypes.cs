using System;

namespace Evrivik.Classes
{
    /// <summary>The key names a parameter's format text may hold (see Formats.Format).</summary>
    public static class FormatTypes
    {
        /// <summary>autonumber(next): an Integer key that new objects number by themselves.</summary>
        public const string KeyAutoNumber = "autonumber";
        /// <summary>bts: a GSM cell (location area and cell id).</summary>
        public const string KeyBTS = "bts";
        /// <summary>bits: the value is a bit set over the parameter's enum.</summary>
        public const string KeyBits = "bits";
        /// <summary>enum(parent): the value's enum follows the named parent parameter.</summary>
        public const string KeyEnum = "enum";
        /// <summary>password(size): the text is stored encrypted in size bytes.</summary>
        public const string KeyEvrivikPassword = "password";
        /// <summary>datetime: the value is device time (see Utils).</summary>
        public const string KeyEvrivikTime = "datetime";
        public const string KeyIPv4 = "ipv4";
        public const string KeyIPv6 = "ipv6";
        /// <summary>key(parameter,...): the value, with the named parameters, is unique in its section.</summary>
        public const string KeyKey = "key";
        /// <summary>list(section[,version],parameter): the value is chosen from another section's objects.</summary>
        public const string KeyList = "list";
        /// <summary>passwordchar(c): the text box hides the text behind c.</summary>
        public const string KeyPasswordChar = "passwordchar";
        /// <summary>range(min,max[,min,max...]): the allowed values.</summary>
        public const string KeyRange = "range";
        public const string KeyReadOnly = "readonly";
        public const string KeyRequired = "required";
        /// <summary>spldatatype(parameter): the named parameter holds the SPL type of this binary value.</summary>
        public const string KeySPLDataType = "spldatatype";
        /// <summary>swversion: a software version vMM.mm.rrrr.</summary>
        public const string KeySWVersion = "swversion";
        /// <summary>time(unit): a time span in ms, s, m or h.</summary>
        public const string KeyTime = "time";

        private static readonly string[] Keys = { KeyAutoNumber, KeyBTS, KeyBits, KeyEnum, KeyEvrivikPassword, KeyEvrivikTime,
            KeyIPv4, KeyIPv6, KeyKey, KeyList, KeyPasswordChar, KeyRange, KeyReadOnly, KeyRequired, KeySPLDataType, KeySWVersion, KeyTime };

        public static bool IsKey(string name, bool ignoreCase)
        {
            foreach (string key in Keys)
                if (string.Equals(key, name, ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal))
                    return true;
            return false;
        }
    }
}
