/*
 * Shows one monitoring template entry as a check box that both displays incoming values and
 * reports changes to them. CreateEditControl builds the check box and lays it out from the
 * template control's size and label placement. SetValue maps an incoming value onto a checked,
 * unchecked or undefined display while mIsPopulating is set. CheckBox_CheckedChanged therefore
 * only raises CheckedChanged for changes made outside SetValue, passing the IOA, data point type,
 * checked state and the matching configured value. Each step returns early when TemplateControl is
 * not a MonitoringTemplateCheckBoxControl.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Evrivik.Config5.Templates
{
    public class MonitoringTemplateCheckBoxPanel : MonitoringTemplateBasePanel
    {
        /// <summary>
        /// True only while SetValue writes to the check box, so those programmatic updates are not
        /// reported as edits through CheckedChanged.
        /// </summary>
        private bool mIsPopulating;

        public event EventHandler<MonitoringTemplateCheckBoxPanelCheckedEventArgs> CheckedChanged;

        #region Public properties

        public CheckBox CheckBox
        {
            // Returns null whenever EditControl does not hold a CheckBox.
            get { return this.EditControl as CheckBox; }
        }

        #endregion

        protected override void CreateEditControl()
        {
            base.CreateEditControl();
            MonitoringTemplateCheckBoxControl monitoringTemplateControl = this.TemplateControl as MonitoringTemplateCheckBoxControl;
            if (monitoringTemplateControl == null)
            {
                return;
            }
            // Create edit control (the check box)
            CheckBox cb = new CheckBox();
            cb.Parent = this;
            cb.Text = Strings.UndefinedState;
            cb.Checked = false;
            // Positioning edit control
            if (this.Label != null)
            {
                // With the label before the check box, the check box starts right of the label and
                // takes the remaining width. For example, a width of 200, a label width of 60 and
                // margins of 3 and 3 give x = 66 and width 134. The label is then centred
                // vertically against the full-height check box.
                if (monitoringTemplateControl.LabelParameterRelation == LabelParameterRelation.LabelBeforeParameter)
                {
                    // Label before parameter

                    // Position
                    cb.Location = new Point(this.Label.Width + this.Label.Margin.Right + cb.Margin.Left, 0);
                    // Size
                    cb.Width = monitoringTemplateControl.Width - this.Label.Width - this.Label.Margin.Right - cb.Margin.Left;
                    cb.Height = monitoringTemplateControl.Height;
                    // Label vertical aligning
                    Label.Top = cb.Top + (cb.Height - this.Label.Height) / 2;
                }
                else
                {
                    // Label after parameter

                    // Position
                    cb.Location = new Point(0, this.Label.Height + this.Label.Margin.Bottom + cb.Margin.Top);
                    // Size
                    cb.Width = monitoringTemplateControl.Width;
                    // The check box sits below the label, so its height is reduced by its top to
                    // keep its bottom edge at the template height. For example, a height of 50, a
                    // label height of 20 and margins of 3 and 3 give top 26 and height 24.
                    cb.Height = monitoringTemplateControl.Height - cb.Top;
                }
            }
            else
            {
                // Position
                cb.Location = Point.Empty;
                // Size
                cb.Width = monitoringTemplateControl.Width;
                cb.Height = monitoringTemplateControl.Height;
            }

            // Event handler
            cb.CheckedChanged += new EventHandler(CheckBox_CheckedChanged);

            // Add edit control
            this.EditControl = cb;
        }
        private void CheckBox_CheckedChanged(object sender, EventArgs e)
        {
            if (this.mIsPopulating)
            {
                return;
            }
            
            // Calling custom event
            MonitoringTemplateCheckBoxControl monitoringTemplateControl = this.TemplateControl as MonitoringTemplateCheckBoxControl;
            if (monitoringTemplateControl == null)
            {
                return;
            }
            // Changes made outside SetValue swap the text here, and the event carries CheckedValue
            // or UncheckedValue to match the new state.
            this.CheckBox.Text = this.CheckBox.Checked ? monitoringTemplateControl.CheckedText : monitoringTemplateControl.UncheckedText;
            this.OnCheckedChanged(new MonitoringTemplateCheckBoxPanelCheckedEventArgs(monitoringTemplateControl.IOA, monitoringTemplateControl.DataPointType, this.CheckBox.Checked, this.CheckBox.Checked ? monitoringTemplateControl.CheckedValue : monitoringTemplateControl.UncheckedValue));
        }

        /// <summary>
        /// Raises CheckedChanged only when a handler is attached; it is virtual so derived panels
        /// can intercept.
        /// </summary>
        protected virtual void OnCheckedChanged(MonitoringTemplateCheckBoxPanelCheckedEventArgs args)
        {
            if (this.CheckedChanged != null)
            {
                this.CheckedChanged(this, args);
            }
        }

        #region	Public method

        public override void SetValue(object value, DateTime datetime, uint state)
        {
            base.SetValue(value, datetime, state);

            MonitoringTemplateCheckBoxControl monitoringTemplateControl = this.TemplateControl as MonitoringTemplateCheckBoxControl;
            if (monitoringTemplateControl == null)
            {
                return;
            }
            string valueString;
            try
            {
                // A null value throws here, and the catch leaves the display unchanged.
                valueString = value.ToString();
            }
            catch
            {
                return;
            }

            // The flag must be set before Checked changes so the handler returns early, and the
            // finally block clears it even if building a font throws.
            this.mIsPopulating = true;
            try
            {
                if (this.IsInvalidValue(state))
                {
                    // An invalid state shows the text struck out, with a new Font built from the
                    // current one on each call.
                    this.CheckBox.Font = new Font(this.CheckBox.Font, FontStyle.Strikeout);
                }
                else
                {
                    this.CheckBox.Font = new Font(this.CheckBox.Font, FontStyle.Regular);
                }

                // The comparison is an exact string match, and CheckedValue wins if it equals
                // UncheckedValue. A value matching neither shows UndefinedValue and leaves the box
                // unchecked.
                if (valueString == monitoringTemplateControl.CheckedValue)
                {
                    this.CheckBox.Text = monitoringTemplateControl.CheckedText;
                    this.CheckBox.Checked = true;
                }
                else if (valueString == monitoringTemplateControl.UncheckedValue)
                {
                    this.CheckBox.Text = monitoringTemplateControl.UncheckedText;
                    this.CheckBox.Checked = false;
                }
                else
                {
                    this.CheckBox.Text = Strings.UndefinedValue;
                    this.CheckBox.Checked = false;
                }
            }
            finally
            {
                this.mIsPopulating = false;
            }
        }

        #endregion

    }
}
