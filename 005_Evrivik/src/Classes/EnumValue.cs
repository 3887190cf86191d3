/*
 * Holds one value of an enumeration: the integer, its display caption and name, an icon id,
 * colours, a data string, an optional child Enum and captions per language id. The caption that
 * ToString shows is the one for the current language, and SetCaption keeps it in step when that
 * language's text changes. Instances compare by Value, which keeps EnumValueList's combo list in
 * numeric order.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Evrivik.Classes
{
    public class EnumValue : IComparable<EnumValue>
    {
        /// <summary>
        /// Builds a bare entry for a value with no details: caption and name are the number as
        /// text, icon id is -1, colours are empty, and there is no data and no child.
        /// </summary>
        public EnumValue(int Value)
            : this(Value, Value.ToString(), Value.ToString(), -1,
                System.Drawing.Color.Empty, System.Drawing.Color.Empty, string.Empty, null)
        {
        }

        /// <summary>
        /// Copies every field, then copies the per-language captions into the fresh dictionary the
        /// chained constructor made, so later caption edits on either object stay apart; the child
        /// Enum is the same object.
        /// </summary>
        public EnumValue(EnumValue Value)
            : this(Value.value, Value.caption, Value.name, Value.iconId, Value.foreColor,
                Value.backColor, Value.data, Value.childEnum)
        {
            foreach (KeyValuePair<int, string> l in Value.captions)
            {
                captions.Add(l.Key, l.Value);
            }
        }

        public EnumValue(int Value, string Caption, string Name,
            int IconId, System.Drawing.Color ForeColor, System.Drawing.Color BackColor,
            string Data, Enum ChildEnum)
        {
            value = Value;
            caption = Caption;
            name = Name;
            iconId = IconId;
            // A colour whose ARGB bits are all zero is stored as Color.Empty. Color equality also
            // compares names and kinds, and HasValidColor tests against Color.Empty, so
            // Color.FromArgb(0) would otherwise count as a set colour.
            if (ForeColor.ToArgb() == 0)
            {
                foreColor = System.Drawing.Color.Empty;
            }
            else
            {
                foreColor = ForeColor;
            }
            if (BackColor.ToArgb() == 0)
            {
                backColor = System.Drawing.Color.Empty;
            }
            else
            {
                backColor = BackColor;
            }
            data = Data;
            childEnum = ChildEnum;
            captions = new Dictionary<int, string>();
        }

        public int Value
        {
            get { return value; }
            set { this.value = value; }
        }

        public UInt32 UValue
        {
            // Reinterprets the bits as unsigned in an unchecked context, so -1 reads as
            // 4294967295.
            get { return (UInt32)value; }
        }

        public string Caption
        {
            get { return caption; }
            set { caption = value; }
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public int IconId
        {
            get { return iconId; }
            set { iconId = value; }
        }

        public System.Drawing.Color ForeColor
        {
            get { return foreColor; }
            set { foreColor = value; }
        }

        public System.Drawing.Color BackColor
        {
            get { return backColor; }
            set { backColor = value; }
        }

        public string Data
        {
            get { return data; }
            set { data = value; }
        }

        public Enum ChildEnum
        {
            get { return childEnum; }
            set { childEnum = value; }
        }

        public string ChildEnumCaption
        {
            get
            {
                if (childEnum == null)
                {
                    return string.Empty;
                }
                else
                {
                    return childEnum.Caption;
                }
            }
        }

        public int ChildEnumId
        {
            get
            {
                // Zero stands for no child enum, the same Id that EnumList.GetById answers with
                // null.
                if (childEnum == null)
                {
                    return 0;
                }
                else
                {
                    return childEnum.Id;
                }
            }
        }

        /// <summary>
        /// Keyed by language id; this is the live dictionary, and edits made through it bypass
        /// SetCaption.
        /// </summary>
        public Dictionary<int, string> Languages
        {
            get { return captions; }
        }

        public bool HasValidColor
        {
            get { return ((ForeColor != Color.Empty) || (BackColor != Color.Empty)); }
        }

        public override string ToString()
        {
            return Caption;
        }

        public string GetCaption(int LanguageId)
        {
            // Only the per-language table is read, so a language with no entry gives an empty
            // string, not Caption.
            string caption;
            if (captions.TryGetValue(LanguageId, out caption))
            {
                return caption;
            }
            return string.Empty;
        }

        public bool SetCaption(int LanguageId, string Caption, int CurrentLanguageId)
        {
            string caption;
            // Returns false and changes nothing when the language already has exactly this text.
            // Otherwise it stores the text and copies it to Caption only when LanguageId is the
            // current language.
            if (captions.TryGetValue(LanguageId, out caption))
            {
                if (caption == Caption)
                {
                    return false;
                }
            }

            captions[LanguageId] = Caption;
            if (LanguageId == CurrentLanguageId)
            {
                this.caption = Caption;
            }
            return true;
        }

        #region IComparable<EnumValue> Members

        public int CompareTo(EnumValue other)
        {
            return Value.CompareTo(other.Value);
        }

        #endregion

        private int value;

        private string caption;

        private string name;

        private int iconId;

        private System.Drawing.Color foreColor;

        private System.Drawing.Color backColor;

        private string data;

        private Enum childEnum;

        private Dictionary<int, string> captions;
    }
}
