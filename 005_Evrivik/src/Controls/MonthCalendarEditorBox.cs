using System;
using System.Drawing;
using System.Windows.Forms;

namespace Evrivik.Controls
{
    /// <summary>A date and time box whose drop-down is a month calendar (MonthCalendarEditor) that picks the date.</summary>
    public class MonthCalendarEditorBox : DropDownEditorBox
    {
        private MonthCalendarEditor editor;

        /// <summary>The date and time the text holds (current culture), or DateTime.MinValue where it holds none.</summary>
        public DateTime Value
        {
            get
            {
                DateTime value;
                return DateTime.TryParse(Text, out value) ? value : DateTime.MinValue;
            }
            set { Text = value.ToString(); }
        }

        /// <summary>A date picked, or Enter, takes the date and keeps the time of day; Escape keeps the value.</summary>
        protected override void ShowDropDown()
        {
            if (editor == null)
            {
                editor = new MonthCalendarEditor();
                editor.Calendar.DateSelected += delegate
                {
                    editor.DialogResult = DialogResult.OK;
                    editor.Hide();
                };
                editor.Deactivate += delegate { editor.Hide(); };
                editor.VisibleChanged += delegate
                {
                    if (!editor.Visible && editor.DialogResult == DialogResult.OK) Value = editor.Value;
                };
            }
            editor.DialogResult = DialogResult.None;
            editor.Value = Value == DateTime.MinValue ? DateTime.Now : Value;
            editor.Location = PointToScreen(new Point(0, Height));
            editor.Show(FindForm());
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && editor != null) editor.Dispose();
            base.Dispose(disposing);
        }
    }
}
