// Stand-in for UIToolbox.CheckGroupBox (a control library that is not served): a GroupBox whose
// caption is a check box that enables the controls inside it. Only the members RTCSetupForm calls.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace UIToolbox
{
    /// <summary>A group box whose caption is a check box; unchecked, the controls inside are disabled.</summary>
    public class CheckGroupBox : GroupBox
    {
        private readonly CheckBox checkBox = new CheckBox();

        public event EventHandler CheckedChanged;

        public CheckGroupBox()
        {
            this.checkBox.AutoSize = true;
            this.checkBox.Location = new Point(8, 0);
            this.checkBox.CheckedChanged += delegate(object sender, EventArgs e)
            {
                UpdateChildren();
                if (CheckedChanged != null)
                    CheckedChanged(this, e);
            };
            this.Controls.Add(this.checkBox);
            UpdateChildren();
        }

        public bool Checked
        {
            get { return this.checkBox.Checked; }
            set { this.checkBox.Checked = value; }
        }

        public CheckState CheckState
        {
            get { return this.checkBox.CheckState; }
            set { this.checkBox.CheckState = value; }
        }

        /// <summary>The caption is the check box's text; the group box draws none of its own.</summary>
        public override string Text
        {
            get { return this.checkBox.Text; }
            set { this.checkBox.Text = value; }
        }

        protected override void OnControlAdded(ControlEventArgs e)
        {
            base.OnControlAdded(e);
            UpdateChildren();
        }

        private void UpdateChildren()
        {
            foreach (Control control in this.Controls)
                if (control != this.checkBox)
                    control.Enabled = this.checkBox.Checked;
        }
    }
}
