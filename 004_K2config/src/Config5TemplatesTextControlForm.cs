/*
 * Edits the text-specific part of a template control. The text box is the working copy: the
 * Control setter loads the control's text, font, color and alignment into it. The toolbar buttons
 * and the font and color dialogs change only the text box. UpdateControlProperties copies those
 * four values back to the control, but only after the base form's checks pass. The three alignment
 * buttons work as a group: each click handler sets the alignment and unchecks the other two.
 */
using System;
using System.Windows.Forms;
using Evrivik;
using Evrivik.Controls;

namespace K2config 
{
	public partial class Config5TemplatesTextControlForm :  K2config.Config5TemplatesControlForm 
	{
		public Config5TemplatesTextControlForm() 
		{
			InitializeComponent();
			// The renderer is set after InitializeComponent, because the toolstrip is only created
			// there.
			this.toolstrip.Renderer = ToolStripBorderSystemRenderer.NoBorderRenderer;
		}

		public override ConfigurationTemplateControl Control
		{
			set
			{
				base.Control = value;
				if(this.Control is ConfigurationTemplateTextControl)
				{
					this.textboxText.Text = ((ConfigurationTemplateTextControl)this.Control).Text;
					this.textboxText.Font = ((ConfigurationTemplateTextControl)this.Control).Font;
					this.textboxText.ForeColor = ((ConfigurationTemplateTextControl)this.Control).ForeColor;
					this.textboxText.TextAlign = ((ConfigurationTemplateTextControl)this.Control).TextAlign;
					// Exactly one alignment button is checked, matching the control's TextAlign.
					this.buttonAlignLeft.Checked = (((ConfigurationTemplateTextControl)this.Control).TextAlign == System.Windows.Forms.HorizontalAlignment.Left);
					this.buttonAlignCenter.Checked = (((ConfigurationTemplateTextControl)this.Control).TextAlign == System.Windows.Forms.HorizontalAlignment.Center);
					this.buttonAlignRight.Checked = (((ConfigurationTemplateTextControl)this.Control).TextAlign == System.Windows.Forms.HorizontalAlignment.Right);
				}
				else
				{
					// A control that is not a text control gets defaults that match the designer's
					// starting state: empty text, window text color and centered alignment.
					this.textboxText.Text = string.Empty;
					this.textboxText.ForeColor = System.Drawing.SystemColors.WindowText;
					this.textboxText.TextAlign = HorizontalAlignment.Center;
					this.buttonAlignLeft.Checked = false;
					this.buttonAlignCenter.Checked = true;
					this.buttonAlignRight.Checked = false;
				}
			}
			get
			{
				return base.Control;
			}
		}

		#region protected overridden methods

		protected override bool UpdateControlProperties()
		{
			// The base properties are validated and written first; a failure there stops the text
			// values from being written.
			if(!base.UpdateControlProperties())
			{
				return false;
			}
			else if(this.Control is ConfigurationTemplateTextControl)
			{
				// The values are taken from the text box, so only edits made through this form's
				// toolbar and dialogs are committed.
				try
				{
					((ConfigurationTemplateTextControl)this.Control).Text = this.textboxText.Text;
					((ConfigurationTemplateTextControl)this.Control).Font = this.textboxText.Font;
					((ConfigurationTemplateTextControl)this.Control).ForeColor = this.textboxText.ForeColor;
					((ConfigurationTemplateTextControl)this.Control).TextAlign = this.textboxText.TextAlign;
					return true;
				}
				catch(Exception ex)
				{
					// An exception from any setter is shown to the user and reported as a failed
					// update. Setters that ran before it keep their new values.
					K2config.ExceptionForm.Show(this, ex, true);
					return false;
				}
			}
			return true;
		}

		#endregion

		private void buttonFont_Click(object sender, EventArgs e) 
		{
			// Seeding the dialog with the current font makes it open on that font.
			this.dialogFont.Font = this.textboxText.Font;
			System.Windows.Forms.DialogResult result = this.dialogFont.ShowDialog(this);
			// Any result other than OK, such as Cancel, leaves the font unchanged.
			if(result != DialogResult.OK)
			{
				return;
			}

			this.textboxText.Font = this.dialogFont.Font;
		}

		private void buttonAlignLeft_Click(object sender, EventArgs e) 
		{
			// Only the text box alignment changes here; the control receives it when
			// UpdateControlProperties runs.
			this.textboxText.TextAlign = System.Windows.Forms.HorizontalAlignment.Left;
			this.buttonAlignCenter.Checked = false;
			this.buttonAlignRight.Checked = false;
		}

		private void buttonAlignCenter_Click(object sender, EventArgs e) 
		{
			this.textboxText.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.buttonAlignLeft.Checked = false;
			this.buttonAlignRight.Checked = false;
		}

		private void buttonAlignRight_Click(object sender, EventArgs e) 
		{
			this.textboxText.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.buttonAlignLeft.Checked = false;
			this.buttonAlignCenter.Checked = false;
		}

		private void buttonForeColor_Click(object sender, EventArgs e) 
		{
			// The color dialog opens on the current text color, and the color is applied only when
			// the user confirms with OK.
			this.dialogColor.Color = this.textboxText.ForeColor;
			System.Windows.Forms.DialogResult result = this.dialogColor.ShowDialog(this);
			if(result == DialogResult.OK)
			{
				this.textboxText.ForeColor = this.dialogColor.Color;
			}
		}
	}
}
