/*
 * Shows caller-supplied text in a read-only box, beside a label that names the license email
 * address. The user can copy that text to the clipboard or save it to a text file. SetEmailBody
 * fills the box, and both buttons read whatever it holds when clicked. The Close button and Escape
 * both end the dialog with DialogResult.Cancel.
 */
using System;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using K2config.Properties;

namespace K2config
{
    public class LicenseNoEmailForm : Form
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public LicenseNoEmailForm()
        {
            InitializeComponent();

            dialogSaveFile.Filter = Evrivik.Utils.CreateDialogFilter(Strings.TextFiles, Strings.AllFiles, true, true);

            // The label's resource text is used as a format string, with the license address as
            // argument 0. This must run after InitializeComponent has loaded that text.
            labelInfo.Text = string.Format(labelInfo.Text, Globals.LicenseEmailAddress);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void LicenseNoEmailForm_Shown(object sender, EventArgs e)
        {
            // Clears any selection the read-only box may have on first display, so the text does
            // not appear selected.
            textboxEmailBody.DeselectAll();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetEmailBody(string text)
        {
            // Null is stored as an empty string.
            textboxEmailBody.Text = text ?? string.Empty;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void buttonCopyToClipboard_Click(object sender, EventArgs e)
        {
            Clipboard.SetText(textboxEmailBody.Text);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void buttonSaveToFile_Click(object sender, EventArgs e)
        {
            if(dialogSaveFile.ShowDialog(this) == DialogResult.OK)
            {
                try
                {
                    // Any exception from the write, such as a bad path or denied access, is caught
                    // and reported with the chosen file name.
                    File.WriteAllText(dialogSaveFile.FileName, textboxEmailBody.Text);
                }
                catch
                {
                    string message = string.Format(Strings.ErrorFileSave, dialogSaveFile.FileName);
                    MessageBox.Show(this, message, Strings.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void buttonClose_Click(object sender, EventArgs e)
        {
            // Matches buttonClose.DialogResult and CancelButton set in InitializeComponent, so a
            // modal ShowDialog returns Cancel.
            DialogResult = DialogResult.Cancel;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void Dispose(bool disposing)
        {
            if(disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void InitializeComponent()
        {
            var resources = new ComponentResourceManager(typeof(LicenseNoEmailForm));
            pictureWarning = new PictureBox();
            labelInfo = new Label();
            textboxEmailBody = new TextBox();
            buttonCopyToClipboard = new Button();
            buttonSaveToFile = new Button();
            buttonClose = new Button();
            dialogSaveFile = new SaveFileDialog();
            ((ISupportInitialize)(pictureWarning)).BeginInit();
            SuspendLayout();
            // pictureWarning
            resources.ApplyResources(pictureWarning, "pictureWarning");
            pictureWarning.Image = Resources.ImageWarning32;
            pictureWarning.Name = "pictureWarning";
            pictureWarning.TabStop = false;
            // labelInfo
            resources.ApplyResources(labelInfo, "labelInfo");
            labelInfo.Name = "labelInfo";
            // textboxEmailBody
            resources.ApplyResources(textboxEmailBody, "textboxEmailBody");
            textboxEmailBody.BackColor = SystemColors.Window;
            textboxEmailBody.Name = "textboxEmailBody";
            textboxEmailBody.ReadOnly = true;
            // buttonCopyToClipboard
            resources.ApplyResources(buttonCopyToClipboard, "buttonCopyToClipboard");
            buttonCopyToClipboard.Image = Resources.ImageCopy;
            buttonCopyToClipboard.Name = "buttonCopyToClipboard";
            buttonCopyToClipboard.UseVisualStyleBackColor = true;
            buttonCopyToClipboard.Click += new EventHandler(buttonCopyToClipboard_Click);
            // buttonSaveToFile
            resources.ApplyResources(buttonSaveToFile, "buttonSaveToFile");
            buttonSaveToFile.Image = Resources.ImageSave;
            buttonSaveToFile.Name = "buttonSaveToFile";
            buttonSaveToFile.UseVisualStyleBackColor = true;
            buttonSaveToFile.Click += new EventHandler(buttonSaveToFile_Click);
            // buttonClose
            resources.ApplyResources(buttonClose, "buttonClose");
            buttonClose.DialogResult = DialogResult.Cancel;
            buttonClose.Name = "buttonClose";
            buttonClose.UseVisualStyleBackColor = true;
            buttonClose.Click += new EventHandler(buttonClose_Click);
            // dialogSaveFile
            dialogSaveFile.DefaultExt = "txt";
            resources.ApplyResources(dialogSaveFile, "dialogSaveFile");
            // LicenseNoEmailForm
            resources.ApplyResources(this, "$this");
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = buttonClose;
            Controls.Add(buttonClose);
            Controls.Add(buttonSaveToFile);
            Controls.Add(buttonCopyToClipboard);
            Controls.Add(textboxEmailBody);
            Controls.Add(labelInfo);
            Controls.Add(pictureWarning);
            DoubleBuffered = true;
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "LicenseNoEmailForm";
            Shown += new EventHandler(LicenseNoEmailForm_Shown);
            ((ISupportInitialize)(pictureWarning)).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }
        #endregion

        private IContainer components = null;
        private PictureBox pictureWarning;
        private Label labelInfo;
        private TextBox textboxEmailBody;
        private Button buttonCopyToClipboard;
        private Button buttonSaveToFile;
        private Button buttonClose;
        private SaveFileDialog dialogSaveFile;
    }
}
