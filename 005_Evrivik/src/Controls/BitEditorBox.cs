/*
 * Keeps a text box and a check-box list in step over a set of bits. The Enum setter fills the list
 * with one item per enum value, tagged with its bit number. Setting Text or Value checks the items
 * whose bits are set, and checking an item rebuilds the bits and writes them back as text. The
 * updating flag keeps the list's check events from feeding back while the code itself changes the
 * checks.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Evrivik.Classes;

namespace Evrivik.Controls
{
    /// <summary>
    /// An editor of a bit set over an Evrivik enum (each value is a bit number): the text lists the captions of the
    /// set bits, and the drop-down holds a check box for each value.
    /// </summary>
    public class BitEditorBox : DropDownEditorBox
    {
        private Evrivik.Classes.Enum bitsEnum;
        private readonly ListView itemsListView = new ListView();
        private readonly ToolStripDropDown dropDown = new ToolStripDropDown();
        private bool updating;

        public BitEditorBox()
        {
            itemsListView.CheckBoxes = true;
            itemsListView.View = View.List;
            itemsListView.Size = new Size(160, 120);
            itemsListView.ItemChecked += ItemsListView_ItemChecked;
            dropDown.Items.Add(new ToolStripControlHost(itemsListView));
        }

        public ListView ItemsListView
        {
            get { return itemsListView; }
        }

        public Evrivik.Classes.Enum Enum
        {
            get { return bitsEnum; }
            set
            {
                // The list is rebuilt with updating set, so clearing and adding items trigger no
                // bit rebuild; the checks are then taken from the current text.
                bitsEnum = value;
                updating = true;
                try
                {
                    itemsListView.Items.Clear();
                    if (value != null)
                        foreach (EnumValue enumValue in value.Values)
                            itemsListView.Items.Add(new ListViewItem(enumValue.Caption) { Tag = enumValue.Value });
                }
                finally
                {
                    updating = false;
                }
                CheckItems();
            }
        }

        /// <summary>The bit set the text names.</summary>
        public uint Value
        {
            get { return Utils.StringToBits(bitsEnum, Text); }
            set { Text = Utils.BitsToString(bitsEnum, value); }
        }

        public override string Text
        {
            get { return base.Text; }
            set
            {
                base.Text = value;
                CheckItems();
            }
        }

        private void CheckItems()
        {
            uint bits = Value;
            updating = true;
            try
            {
                foreach (ListViewItem item in itemsListView.Items)
                    item.Checked = (bits & (1u << (int)item.Tag)) != 0;
            }
            finally
            {
                updating = false;
            }
        }

        private void ItemsListView_ItemChecked(object sender, ItemCheckedEventArgs e)
        {
            if (updating) return;
            // Rebuilt from all checked items, so checking tags 0 and 2 gives 5; assigning Value
            // sets Text, whose setter calls CheckItems to match the list to the new text.
            uint bits = 0;
            foreach (ListViewItem item in itemsListView.Items)
                if (item.Checked) bits |= 1u << (int)item.Tag;
            Value = bits;
        }

        /// <summary>
        /// The same drop-down is shown each time and disposed only together with the box.
        /// </summary>
        protected override void ShowDropDown()
        {
            itemsListView.Width = Math.Max(Width, 160);
            dropDown.Show(this, 0, Height);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) dropDown.Dispose();
            base.Dispose(disposing);
        }
    }
}
