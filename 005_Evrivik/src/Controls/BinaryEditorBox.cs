using System;
using System.Drawing;
using System.Windows.Forms;
using Evrivik.Encoding;

namespace Evrivik.Controls
{
    /// <summary>
    /// An editor of bytes as hexadecimal text ("0x0A0B"), typed in the box or in its drop-down editor, and kept to
    /// at most MaxSize bytes.
    /// </summary>
    public class BinaryEditorBox : DropDownEditorBox
    {
        private uint maxSize = uint.MaxValue;

        public uint MaxSize
        {
            get { return maxSize; }
            set { maxSize = value; }
        }

        /// <summary>The bytes as hexadecimal text: hex digits are read in pairs, other characters skipped, bytes past MaxSize dropped.</summary>
        public string Value
        {
            get { return HexEncoding.ToString(Clip(TextBox.Text)); }
            set { TextBox.Text = HexEncoding.ToString(Clip(value)); }
        }

        private byte[] Clip(string text)
        {
            byte[] data = HexEncoding.ToBytes(text ?? string.Empty);
            if (data.Length > maxSize) Array.Resize(ref data, (int)maxSize);
            return data;
        }

        /// <summary>A multi-line hex editor; its text becomes the value when it closes, unless closed by the keyboard (Escape).</summary>
        protected override void ShowDropDown()
        {
            TextBox editor = new TextBox();
            editor.Multiline = true;
            editor.ScrollBars = ScrollBars.Vertical;
            editor.Size = new Size(Math.Max(Width, 160), 80);
            editor.Text = Value;
            ToolStripDropDown dropDown = new ToolStripDropDown();
            dropDown.Items.Add(new ToolStripControlHost(editor));
            dropDown.Closed += delegate(object sender, ToolStripDropDownClosedEventArgs e)
            {
                if (e.CloseReason != ToolStripDropDownCloseReason.Keyboard) Value = editor.Text;
                dropDown.Dispose();
            };
            dropDown.Show(this, 0, Height);
        }
    }
}
