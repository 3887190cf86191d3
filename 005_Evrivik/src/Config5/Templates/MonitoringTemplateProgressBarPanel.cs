using System.Windows.Forms;
using Evrivik.Devices;
using System;
using System.Drawing;
using Evrivik.Controls;

namespace Evrivik.Config5.Templates
{
	/// <summary>
	/// Defines a user control representing a <see cref="MonitoringTemplateControl"/>.
	/// This user control represents a progress bar, each control connected to a <see cref="DataPoint"/>.
	/// </summary>
	public class MonitoringTemplateProgressBarPanel : MonitoringTemplateBasePanel
	{
		/// <summary>
		/// Gets the <see cref="ProgressBar"/> which is used to visualize the progress.
		/// </summary>
		public ProgressBar ProgressBar
		{
			get
			{
				return this.EditControl as ProgressBar;
			}
		}

		/// <summary>
		/// Creates the edit control used to visualize the progress.
		/// </summary>
		protected override void CreateEditControl()
		{
			base.CreateEditControl();

			MonitoringTemplateProgressControl control = this.TemplateControl as MonitoringTemplateProgressControl;

			if (control == null)
			{
				return;
			}

			// The vertical variant is chosen once at creation; changing IsVertical later needs the
			// edit control to be built again.
			ProgressBar progressBar;
			if (control.IsVertical)
			{
				progressBar = new VerticalProgressBar();
			}
			else
			{
				progressBar = new ProgressBar();
			}

			progressBar.Style = ProgressBarStyle.Continuous;
			progressBar.Parent = this;

			if (this.Label != null)
			{
				if (control.LabelParameterRelation == LabelParameterRelation.LabelBeforeParameter)
				{
					// Layout follows the same rules as the numeric value panel: beside the label
					// with the remaining width, or below it with the remaining height.
					progressBar.Location = new System.Drawing.Point(this.Label.Width + this.Label.Margin.Right + progressBar.Margin.Left, 0);
					progressBar.Width = control.Width - this.Label.Width - this.Label.Margin.Right - progressBar.Margin.Left;
					progressBar.Height = control.Height;

					this.Label.Top = progressBar.Top + (progressBar.Height - this.Label.Height) / 2;
				}
				else
				{
					progressBar.Location = new System.Drawing.Point(0, this.Label.Height + this.Label.Margin.Bottom + progressBar.Margin.Top);
					progressBar.Width = control.Width;
					progressBar.Height = control.Height - progressBar.Top;
				}
			}
			else
			{
				progressBar.Location = Point.Empty;
				progressBar.Width = control.Width;
				progressBar.Height = control.Height;
			}
			
			// The bar always runs 0 to 100; SetValue scales the data point value into this
			// percentage range.
			progressBar.Minimum = 0;
			progressBar.Maximum = 100;
			progressBar.Step = 1;
			progressBar.Value = 0;

			this.EditControl = progressBar;
		}
        
        /// <summary>
        /// Sets the value of the data point which is represented by this control.
        /// </summary>
        /// <param name="value">Value of the data point.</param>
        /// <param name="datetime">Time stamp of the value/state.</param>
        /// <param name="state">Data point state.</param>
        public override void SetValue(object value, DateTime datetime, uint state)
		{
			// Handle invalid values
			base.SetValue(value, datetime, state);

			MonitoringTemplateProgressControl control = this.TemplateControl as MonitoringTemplateProgressControl;

			if (control == null || this.ProgressBar == null)
			{
				return;
			}

			double progress;
			try
			{
				// Scales the value linearly into percent. Example: min 10, max 30, value 25 gives
				// (25-10)/20*100 = 75. A value that cannot be converted leaves the bar unchanged.
				progress = (Convert.ToDouble(value) - control.Minimum) / (control.Maximum - control.Minimum) * 100;
			}
			catch
			{
				return;
			}

			// Equal minimum and maximum divide by zero, giving NaN or infinity; the bar is
			// disabled instead of showing a wrong value.
			if (double.IsNaN(progress) || double.IsInfinity(progress))
			{
				this.ProgressBar.Enabled = false;
				return;
			}
			this.ProgressBar.Enabled = true;

			// Values outside the range are clamped, since assigning ProgressBar.Value out of range
			// throws.
			if (progress < this.ProgressBar.Minimum)
			{
				this.ProgressBar.Value = this.ProgressBar.Minimum;
				return;
			}

			if (progress > this.ProgressBar.Maximum)
			{
				this.ProgressBar.Value = this.ProgressBar.Maximum;
				return;
			}
			// Convert.ToInt32 rounds to the nearest even number on a tie, so 62.5 shows as 62.
			this.ProgressBar.Value = Convert.ToInt32(progress);
		}
	}
}
