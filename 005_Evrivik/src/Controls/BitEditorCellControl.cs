/*
 * Lets a DataGridView edit a cell with a BitEditorBox: the formatted value passed between grid and
 * control is the box's text, and each change of the inner text flags the value as changed and
 * tells the grid the current cell is dirty.
 */
using System;
using System.Windows.Forms;

namespace Evrivik.Controls
{
    /// <summary>The editing control a DataGridView hosts while a BitEditorCell is edited; the cell keeps the text.</summary>
    public class BitEditorCellControl : BitEditorBox, IDataGridViewEditingControl
    {
        public BitEditorBox BitEditor
        {
            get { return this; }
        }

        public DataGridView EditingControlDataGridView { get; set; }

        public object EditingControlFormattedValue
        {
            get { return Text; }
            // A non-string value becomes null, which the inner text box shows as empty, and the
            // checks follow the new text.
            set { Text = value as string; }
        }

        public int EditingControlRowIndex { get; set; }

        public bool EditingControlValueChanged { get; set; }

        public Cursor EditingPanelCursor
        {
            get { return Cursor; }
        }

        public bool RepositionEditingControlOnValueChange
        {
            get { return false; }
        }

        public void ApplyCellStyleToEditingControl(DataGridViewCellStyle dataGridViewCellStyle)
        {
            // Only the inner text box takes the cell style; the drop-down button keeps its own
            // look.
            TextBox.Font = dataGridViewCellStyle.Font;
            TextBox.ForeColor = dataGridViewCellStyle.ForeColor;
            TextBox.BackColor = dataGridViewCellStyle.BackColor;
        }

        public bool EditingControlWantsInputKey(Keys keyData, bool dataGridViewWantsInputKey)
        {
            // The control takes a key only when the grid does not want it, so keys the grid claims
            // for navigation stay with the grid.
            return !dataGridViewWantsInputKey;
        }

        public object GetEditingControlFormattedValue(DataGridViewDataErrorContexts context)
        {
            return EditingControlFormattedValue;
        }

        public void PrepareEditingControlForEdit(bool selectAll)
        {
        }

        /// <summary>Every change marks the cell dirty, so the grid commits the edit.</summary>
        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            EditingControlValueChanged = true;
            if (EditingControlDataGridView != null) EditingControlDataGridView.NotifyCurrentCellDirty(true);
        }
    }
}
