using System;
using System.Windows.Forms;
using Evrivik.Devices;
using System.Drawing;

namespace Evrivik.Config5.Templates
{
    /// <summary>
    /// Defines a user control representating a <see cref="MonitoringTemplateControl"/>.
    /// This user control represents a numeric value.
    /// </summary>
    public class MonitoringTemplateNumericValuePanel : MonitoringTemplateBasePanel
    {
        /// <summary>
        /// Gets the Label control that displayes the current value (depended/independent strings).
        /// </summary>
        public Label LabelValue
        {
            get
            {
                return this.EditControl as Label;
            }
        }
        
        /// <summary>
        /// Creates the control used when running the application as client
        /// associated to the subscribesd data point group.
        /// </summary>
        protected override void CreateEditControl()
        {
            base.CreateEditControl();

            MonitoringTemplateNumericValueControl control = this.TemplateControl as MonitoringTemplateNumericValueControl;

            if (control == null)
            {
                return;
            }

            // The label takes the template control's font and colours so the running view matches
            // the design.
            Label labelValue = new Label();
            labelValue.Font = control.Font;
            labelValue.ForeColor = control.ForeColor;
            labelValue.BackColor = control.BackColor;
            // The horizontal text alignment maps to the vertically centred ContentAlignment of the
            // same side; other values keep the label's default alignment.
            switch (control.TextAlign)
            {
                case HorizontalAlignment.Left:
                    {
                        labelValue.TextAlign = ContentAlignment.MiddleLeft;
                        break;
                    }
                case HorizontalAlignment.Center:
                    {
                        labelValue.TextAlign = ContentAlignment.MiddleCenter;
                        break;
                    }
                case HorizontalAlignment.Right:
                    {
                        labelValue.TextAlign = ContentAlignment.MiddleRight;
                        break;
                    }
            }
            labelValue.AutoSize = false;
            labelValue.Parent = this;
            try
            {
                // A transparent back colour can be refused by a control that does not support it,
                // so a failure is ignored and the colour copied above stays.
                labelValue.BackColor = Color.Transparent;
            }
            catch { }
            if (this.Label != null)
            {
                if (control.LabelParameterRelation == LabelParameterRelation.LabelBeforeParameter)
                {
                    // Label before value: the value starts to the right of the label plus both
                    // margins and takes the rest of the width; the label is then centred
                    // vertically. Example: width 160, label 50, margins 3 and 3 give x 56 and
                    // width 104.
                    labelValue.Location = new System.Drawing.Point
                        (this.Label.Width + this.Label.Margin.Right + labelValue.Margin.Left, 0);
                    labelValue.Width = control.Width - this.Label.Width - this.Label.Margin.Right - labelValue.Margin.Left;
                    labelValue.Height = control.Height;
                    
                    this.Label.Top = labelValue.Top + (labelValue.Height - this.Label.Height) / 2;
                }
                else
                {
                    // Label above value: the value goes below the label and takes the remaining
                    // height at full width.
                    labelValue.Location = new System.Drawing.Point
                        (0, this.Label.Height + this.Label.Margin.Bottom + labelValue.Margin.Top);
                    labelValue.Width = control.Width;
                    labelValue.Height = control.Height - labelValue.Top;
                }
            }
            else
            {
                labelValue.Location = Point.Empty;
                labelValue.Width = control.Width;
                labelValue.Height = control.Height;
            }

            this.EditControl = labelValue;
        }

        /// <summary>
        /// Sets the value of the data point which is represented by this control.
        /// </summary>
        /// <param name="value">Value of the data point.</param>
        /// <param name="datetime">Time stamp of the value/state.</param>
        /// <param name="state">Data point state.</param>
        public override void SetValue(object value, DateTime datetime, uint state)
        {
            base.SetValue(value, datetime, state);

            if (this.LabelValue == null)
            {
                return;
            }

            // Invalid values are displayed crossed out (font style strikeout.
            if (this.IsInvalidValue(state))
            {
                // A new Font is built each time because a Font's style cannot be changed in place;
                // the Regular branch undoes a previous strikeout.
                this.LabelValue.Font = new Font(this.LabelValue.Font, FontStyle.Strikeout);
            }
            else
            {
                this.LabelValue.Font = new Font(this.LabelValue.Font, FontStyle.Regular);
            }

            // NaN or infinite floating values and the digital NaN byte all show as "NaN" before
            // any formatting by the data point.
            if ((value is double && (double.IsNaN((double)value) || double.IsInfinity((double)value))) ||
                (value is float && (float.IsNaN((float)value) || float.IsInfinity((float)value))) ||
                (value is byte && value.Equals(Consts.DigitalNaNValue)))
            {
                // Value is NaN
                LabelValue.Text = "NaN";
            }
            else if (this.DataPoint != null)
            {
                // Value is available. Display value. Add unit, if configured.
                if (string.IsNullOrEmpty(this.DataPoint.Unit))
                {
                    LabelValue.Text = this.DataPoint.ValueToString(value, datetime, null);
                }
                else
                {
                    LabelValue.Text = string.Format("{0} {1}", this.DataPoint.ValueToString(value, datetime, null), this.DataPoint.Unit);
                }
            }
            else
            {
                // With no data point bound, the raw value is shown via ToString; a null value
                // would throw here.
                LabelValue.Text = value.ToString();
            }
        }
    }
}
