using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Evrivik.Config5.Templates;

namespace K2config
{
    /// <summary>The images of a template library; in selection mode the user picks one of them with OK.</summary>
    public class Config5TemplatesImagesForm : Form
    {
        private static Config5TemplatesImagesForm instance;

        private readonly ImageList imagelistImages = new ImageList { ImageSize = new Size(48, 48), ColorDepth = ColorDepth.Depth32Bit };
        private readonly ListView listviewImages = new ListView { Dock = DockStyle.Fill, MultiSelect = false, HideSelection = false };
        private readonly Panel panelButtons = new Panel { Dock = DockStyle.Bottom, Height = 36 };
        private readonly Button buttonOK = new Button { Text = Strings.OK, Location = new Point(228, 7), DialogResult = DialogResult.OK };
        private readonly Button buttonCancel = new Button { Text = Strings.Cancel, Location = new Point(309, 7), DialogResult = DialogResult.Cancel };
        private bool selectionMode;

        public Config5TemplatesImagesForm()
        {
            this.listviewImages.LargeImageList = this.imagelistImages;
            this.panelButtons.Controls.AddRange(new Control[] { this.buttonOK, this.buttonCancel });
            this.Controls.AddRange(new Control[] { this.listviewImages, this.panelButtons });
            this.Text = Strings.Config5TemplatesImagesForm_Text;
            this.ClientSize = new Size(392, 300);
            this.MaximizeBox = this.MinimizeBox = this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.AcceptButton = this.buttonOK;
            this.CancelButton = this.buttonCancel;
        }

        /// <summary>The one images window; a new one after the last was disposed.</summary>
        public static Config5TemplatesImagesForm Instance
        {
            get
            {
                if (instance == null || instance.IsDisposed)
                    instance = new Config5TemplatesImagesForm();
                return instance;
            }
        }

        /// <summary>Whether the window is shown to pick an image: only then it has an OK button.</summary>
        public bool SelectionMode
        {
            get { return this.selectionMode; }
            set
            {
                this.selectionMode = value;
                this.buttonOK.Visible = value;
            }
        }

        /// <summary>Shows the images of the library, by name.</summary>
        public void SetTemplateList(ConfigurationTemplateList list)
        {
            this.listviewImages.Items.Clear();
            this.imagelistImages.Images.Clear();
            foreach (KeyValuePair<string, Image> image in list.Images)
            {
                this.imagelistImages.Images.Add(image.Key, image.Value);
                this.listviewImages.Items.Add(image.Key, image.Key);
            }
        }

        /// <summary>The name of the selected image; null when none is selected.</summary>
        public string SelectedImageName
        {
            get { return this.listviewImages.SelectedItems.Count > 0 ? this.listviewImages.SelectedItems[0].Text : null; }
        }
    }
}
