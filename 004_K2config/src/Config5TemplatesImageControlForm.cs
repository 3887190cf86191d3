/*
 * Edits the image-specific part of a template control. Setting Control shows the control's image
 * name in a read-only box. The Image List button picks a name from the shared images dialog and
 * sizes the control to that image. UpdateControlProperties writes the name back, but only after
 * the base form's own checks succeed.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace K2config 
{
	public partial class Config5TemplatesImageControlForm : K2config.Config5TemplatesControlForm 
	{
		public Config5TemplatesImageControlForm() 
		{
			InitializeComponent();
		}

		public override ConfigurationTemplateControl Control
		{
			set
			{
				base.Control = value;
				// The cast is checked after base.Control is set because any template control can
				// be assigned; a control of another kind clears the image box.
				if(this.Control is ConfigurationTemplateImageControl)
				{
					this.textboxImageName.Text = ((ConfigurationTemplateImageControl)this.Control).ImageName;
				}
				else
				{
					this.textboxImageName.Text = string.Empty;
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
			// If the base properties fail, the image name is not written.
			if(!base.UpdateControlProperties())
			{
				return false;
			}
			else if(this.Control is ConfigurationTemplateImageControl)
			{
				try
				{
					((ConfigurationTemplateImageControl)this.Control).ImageName = 
						this.textboxImageName.Text;
					return true;
				}
				catch(Exception ex)
				{
					// An exception from the ImageName setter is shown to the user, and false
					// reports that the update failed.
					K2config.ExceptionForm.Show(this, ex, true);
					return false;
				}
			}

			return true;
		}

		#endregion

		private void UpdateDimensions(Image image) 
		{
			if(image != null) 
			{
				this.numericWidth.Value = image.Width;
				this.numericHeight.Value = image.Height;
			}
		}

		private void buttonImageList_Click(object sender, EventArgs e) 
		{
			K2config.Config5TemplatesImagesForm.Instance.SelectionMode = true;
			// The image list comes from the control's parent's parent. If any link in that chain
			// is null, the method returns without opening the dialog.
			if(this.Control != null && this.Control.Parent != null && this.Control.Parent.Parent != null) 
			{
				K2config.Config5TemplatesImagesForm.Instance.SetTemplateList(this.Control.Parent.Parent);
			}
			else 
				return;

			if(K2config.Config5TemplatesImagesForm.Instance.ShowDialog(this) == DialogResult.OK) 
			{
				string imageName = K2config.Config5TemplatesImagesForm.Instance.SelectedImageName;
				// A null selection after OK clears the name; otherwise the width and height are
				// taken from the image stored under that name.
				if(imageName != null) 
				{
					this.textboxImageName.Text = imageName;
					this.UpdateDimensions(this.Control.Parent.Parent.Images[imageName]);
				} 
				else 
					this.textboxImageName.Text = string.Empty;
			}
		}


	}
}
