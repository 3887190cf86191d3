/*
 * Wraps the date box so a DataGridView can use it as a cell's editing control. The grid hands over
 * itself and the row index, pushes cell styling onto the inner text box, and reads the edited
 * value back as the string form of Value. Each text change raises the changed flag and marks the
 * grid's current cell dirty, so EditingControlDataGridView has to be assigned before the text
 * changes.
 */
using System;

using System.Windows.Forms;

namespace Evrivik.Controls
{
    public class MonthCalendarEditorCellControl : MonthCalendarEditorBox, IDataGridViewEditingControl
    {
        private DataGridView dataGridView;
        /// <summary>
        /// Set by every text change and read or reset by the grid through
        /// EditingControlValueChanged.
        /// </summary>
        private bool valueChanged = false;
        private int rowIndex;

        public MonthCalendarEditorCellControl()
            : base()
        {
            InitializeComponent();
        }

        #region IDataGridViewEditingControl Members

        public void ApplyCellStyleToEditingControl(DataGridViewCellStyle dataGridViewCellStyle)
        {
            // Only font and colours are copied; alignment and padding in the cell style are not
            // applied.
            TextBox.Font = dataGridViewCellStyle.Font;
            TextBox.ForeColor = dataGridViewCellStyle.ForeColor;
            TextBox.BackColor = dataGridViewCellStyle.BackColor;
        }

        public DataGridView EditingControlDataGridView
        {
            get
            {
                return dataGridView;
            }
            set
            {
                dataGridView = value;
            }
        }

        public object EditingControlFormattedValue
        {
            get
            {
                return Value.ToString();
            }
            // A string goes through Text and a DateTime through Value; any other type, null
            // included, is ignored and leaves the control as it was.
            set
            {
                if (value is string)
                {
                    this.Text = (string)value;
                }
                else if (value is DateTime)
                {
                    this.Value = (DateTime)value;
                }
            }
        }

        public int EditingControlRowIndex
        {
            get
            {
                return rowIndex;
            }
            set
            {
                rowIndex = value;
            }
        }

        public bool EditingControlValueChanged
        {
            get
            {
                return valueChanged;
            }
            set
            {
                valueChanged = value;
            }
        }

        public bool EditingControlWantsInputKey(Keys keyData, bool dataGridViewWantsInputKey)
        {
            // Masking with KeyCode drops the modifier bits, so Ctrl+Left is matched as Left.
            switch (keyData & Keys.KeyCode)
            {
                case Keys.Tab:
                case Keys.Space:
                case Keys.End:
                case Keys.Home:
                case Keys.Left:
                case Keys.Right:
                case Keys.Shift:
                    // These keys stay in the control, so Left and Right move within the text
                    // instead of to a neighbouring cell.
                    return true;

                default:
                    // For any other key the control takes it only when the grid does not want it.
                    return !dataGridViewWantsInputKey;
            }
        }

        public Cursor EditingPanelCursor
        {
            get
            {
                return Cursor;
            }
        }

        public object GetEditingControlFormattedValue(DataGridViewDataErrorContexts context)
        {
            return EditingControlFormattedValue;
        }

        public void PrepareEditingControlForEdit(bool selectAll)
        {
        }

        public bool RepositionEditingControlOnValueChange
        {
            get
            {
                // The grid leaves the control where it is when its value changes.
                return false;
            }
        }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);

            this.valueChanged = true;
            // Tells the grid the current cell holds an uncommitted change, so the edit is taken up
            // when editing ends.
            this.EditingControlDataGridView.NotifyCurrentCellDirty(true);
        }

        #endregion

        #region IDisposable Members

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }

            base.Dispose(disposing);
        }
        #endregion

        #region Designer

        /// <summary>
        /// Only creates the components container that Dispose releases.
        /// </summary>
        void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();

            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        }

        private System.ComponentModel.IContainer components;

        #endregion
    }
}
