using System;
using System.Windows.Forms;
using Evrivik.Classes;

namespace Evrivik.Controls {

    public class BitEditorCell : DataGridViewTextBoxCell {
        private Evrivik.Classes.Enum evrivikEnum;
        private ImageList imageList;

        public BitEditorCell() { }

        public override object Clone() {
            // The base clone makes a new cell and copies only the base members; the enum and the
            // images are copied here, or the cells of the rows would edit no bits.
            BitEditorCell cell = (BitEditorCell)base.Clone();
            cell.evrivikEnum = evrivikEnum;
            cell.imageList = imageList;
            return cell;
        }

        public override void InitializeEditingControl(
           int rowIndex, object initialFormattedValue,
           DataGridViewCellStyle dataGridViewCellStyle) {

            // Set the value of the editing control to the current cell value.
            base.InitializeEditingControl(rowIndex, initialFormattedValue,
                dataGridViewCellStyle);

            // The grid creates this control from EditType; the as cast yields null for any other
            // control type, and the lines below would then throw.
            BitEditorCellControl ctl = DataGridView.EditingControl as BitEditorCellControl;

            ctl.BitEditor.ItemsListView.SmallImageList = ImageList;
            ctl.Enum = evrivikEnum;
            // The stored text is parsed with this cell's Enum, which is the same Enum the control
            // has just received.
            ctl.Value = Utils.StringToBits(evrivikEnum, Value as string);
        }

        public override Type EditType {
            get {
                // Return the type of the editing contol that BitEditorCell uses.
                return typeof(BitEditorCellControl);
            }
        }

        /// <summary>
        /// The cell keeps its value as text; it is turned into bits only when editing starts.
        /// </summary>
        public override Type ValueType {
            get {
                // Return the type of the value that BitEditorCell contains.

                return typeof(string);
            }
        }
        public override object DefaultNewRowValue {
            get { return 0; }
        }

        public Evrivik.Classes.Enum Enum { get { return evrivikEnum; } set { evrivikEnum = value; } }
        public ImageList ImageList { get { return imageList; } set { imageList = value; } }
    }

}
