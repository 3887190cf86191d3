using System;
using System.Collections.Generic;

namespace Evrivik.Classes.Formats
{
    /// <summary>
    /// A parameter's format text, parsed. Items are separated by '|'. An item that names one of the
    /// FormatTypes keys, alone or with arguments in parentheses ("range(0,100)"), is a key; any other
    /// item is a display format, the first of which is DisplayFormat. For example
    /// "0.00|range(0,100)|required".
    /// </summary>
    public class Format
    {
        public const char ItemSeparator = '|';
        public const char ArgumentSeparator = ',';

        private string text;
        private string[] formats;
        private Dictionary<string, List<string>> keys;

        /// <param name="text">The format text; null reads as empty.</param>
        /// <param name="ignoreKeyCase">Whether key names match in any case.</param>
        public Format(string text, bool ignoreKeyCase)
        {
            this.text = text ?? string.Empty;
            this.keys = new Dictionary<string, List<string>>(ignoreKeyCase ? StringComparer.OrdinalIgnoreCase : StringComparer.Ordinal);
            List<string> displayFormats = new List<string>();
            if (this.text.Length > 0)
            {
                foreach (string item in this.text.Split(ItemSeparator))
                {
                    int open = item.IndexOf('(');
                    string name = (open >= 0 ? item.Substring(0, open) : item).Trim();
                    if (FormatTypes.IsKey(name, ignoreKeyCase) && (open < 0 || item.TrimEnd().EndsWith(")")))
                    {
                        List<string> arguments = new List<string>();
                        if (open >= 0)
                        {
                            string args = item.Substring(open + 1, item.TrimEnd().Length - open - 2);
                            if (args.Length > 0)
                                foreach (string arg in args.Split(ArgumentSeparator))
                                    arguments.Add(arg.Trim());
                        }
                        keys[name] = arguments;
                    }
                    else
                        displayFormats.Add(item);
                }
            }
            this.formats = displayFormats.ToArray();
        }

        /// <summary>The text the format was made from.</summary>
        public string Text { get { return text; } }

        /// <summary>The display formats in their order; a caller may replace one.</summary>
        public string[] Formats { get { return formats; } }

        /// <summary>The first display format, or an empty string.</summary>
        public string DisplayFormat { get { return formats.Length > 0 ? formats[0] : string.Empty; } }

        public bool Contains(string key)
        {
            return keys.ContainsKey(key);
        }

        /// <summary>The arguments of a key, or null where the format has no such key.</summary>
        public List<string> this[string key]
        {
            get
            {
                List<string> arguments;
                return keys.TryGetValue(key, out arguments) ? arguments : null;
            }
        }

        /// <summary>One argument of a key, or null where there is none.</summary>
        public string this[string key, int index]
        {
            get
            {
                List<string> arguments = this[key];
                return (arguments != null && index >= 0 && index < arguments.Count) ? arguments[index] : null;
            }
        }

        public override string ToString()
        {
            return text;
        }
    }
}
