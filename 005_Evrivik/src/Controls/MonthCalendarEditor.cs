/*
 * Borderless pop-up form that lets the user pick one day on a month calendar while keeping the
 * time of day of the value it was given. The Value setter stores the full DateTime and selects its
 * date. The getter joins the picked day with the stored time only while DialogResult is OK.
 * Activation sets OK, Enter keeps OK and hides the form, and Escape sets Cancel and hides it, so
 * after Escape, Value falls back to the stored value.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace Evrivik.Controls
{
    public class MonthCalendarEditor : Form
    {
        private DateTime value = DateTime.Today;

        public MonthCalendarEditor()
        {
            InitializeComponent();
        }

        public DateTime Value
        {
            get
            {
                // With a stored value at 14:30 and another day picked, the result is that picked
                // day at 14:30; under Cancel the stored value comes back unchanged.
                if (DialogResult == DialogResult.OK && calendar.SelectionRange != null)
                {
                    return calendar.SelectionRange.Start.Add(value.TimeOfDay);
                }
                else
                {
                    return value;
                }
            }
            set
            {
                this.value = value;
                // Only the date goes to the calendar, whose selection is whole days; the time part
                // lives on in the field.
                this.calendar.SelectionRange = new SelectionRange(value.Date, value.Date);
            }
        }

        public MonthCalendar Calendar
        {
            get
            {
                return calendar;
            }
        }

        private void MonthCalendarEditor_Activated(object sender, EventArgs e)
        {
            // Every activation resets the result to OK, so a Cancel from an earlier Escape does
            // not carry over to the next showing.
            this.DialogResult = DialogResult.OK;
        }

        private void MonthCalendarEditor_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                case Keys.Enter:
                    this.DialogResult = DialogResult.OK;
                    this.Hide();
                    e.Handled = true;
                    break;

                case Keys.Escape:
                    this.DialogResult = DialogResult.Cancel;
                    this.Hide();
                    e.Handled = true;
                    break;
            }
        }

        #region Designer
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

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.calendar = new System.Windows.Forms.MonthCalendar();
            this.panel = new System.Windows.Forms.Panel();
            this.panel.SuspendLayout();
            this.SuspendLayout();
            // 
            // calendar
            // 
            this.calendar.Location = new System.Drawing.Point(0, 0);
            this.calendar.Margin = new System.Windows.Forms.Padding(0);
            this.calendar.MaxSelectionCount = 1;
            this.calendar.Name = "calendar";
            this.calendar.TabIndex = 0;
            // 
            // panel
            // 
            this.panel.AutoSize = true;
            this.panel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.panel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel.Controls.Add(this.calendar);
            this.panel.Location = new System.Drawing.Point(0, 0);
            this.panel.Margin = new System.Windows.Forms.Padding(0);
            this.panel.Name = "panel";
            this.panel.Size = new System.Drawing.Size(166, 157);
            this.panel.TabIndex = 1;
            // 
            // MonthCalendarEditor
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.ClientSize = new System.Drawing.Size(172, 163);
            this.Controls.Add(this.panel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.KeyPreview = true;
            this.Name = "MonthCalendarEditor";
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "MonthCalendarEditor";
            this.Activated += new System.EventHandler(this.MonthCalendarEditor_Activated);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.MonthCalendarEditor_KeyDown);
            this.panel.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.MonthCalendar calendar;
        private System.Windows.Forms.Panel panel;
        #endregion
    }
}
