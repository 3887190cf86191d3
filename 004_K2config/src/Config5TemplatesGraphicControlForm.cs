/*
 * Edits one template control in a fixed dialog. Assigning Control copies the control's values into
 * the fields, clamped to the spin boxes' ranges. OK runs UpdateControlProperties, which checks the
 * name and only then writes every field back and closes the dialog. The back colour waits in a
 * field between the colour dialog and OK, so Cancel leaves the control as it was. Text and image
 * fields are disabled for controls that are not graphic controls. Fields are protected and the
 * property and writer virtual, so a derived dialog can move, reuse and extend them.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Evrivik.Config5.Templates;

namespace K2config
{
    /// <summary>
    /// Property dialog of a template control: its name, back colour, location, size and metadata and, for a graphic
    /// control, its text and its image (one of the library's images). OK writes them to the control. The append-file
    /// dialog derives from it, adds its own fields to the form and to the toolbar, and lays the form out anew.
    /// </summary>
    public class Config5TemplatesGraphicControlForm : Form
    {
        /// <summary>
        /// Protected so a derived dialog can reposition these controls when it lays the form out
        /// again.
        /// </summary>
        protected Label labelName;
        protected TextBox textboxName;
        protected Button buttonColor;
        protected ColorDialog dialogColor;
        protected GroupBox groupboxLocation;
        protected NumericUpDown numericX;
        protected NumericUpDown numericY;
        protected GroupBox groupboxSize;
        protected NumericUpDown numericWidth;
        protected NumericUpDown numericHeight;
        protected Panel panelToolstrip;
        protected ToolStrip toolstrip;
        protected TextBox textboxText;
        protected Label labelImageName;
        protected TextBox textboxImageName;
        protected Button buttonImageList;
        protected Button buttonImageListClear;
        protected Label labelMetadata;
        protected TextBox textboxMetadata;
        protected Button buttonOK;
        protected Button buttonCancel;
        private ConfigurationTemplateBaseControl control;
        /// <summary>
        /// The colour picked so far; it reaches the control only through UpdateControlProperties.
        /// </summary>
        private Color backColor;

        public Config5TemplatesGraphicControlForm()
        {
            this.labelName = new Label { Text = Strings.Label_Name, Location = new Point(8, 11), AutoSize = true };
            this.textboxName = new TextBox { Location = new Point(80, 8), Width = 200 };
            this.buttonColor = new Button { Text = Strings.Button_BackColor, Location = new Point(288, 7), Size = new Size(104, 23) };
            this.buttonColor.Click += buttonColor_Click;
            this.dialogColor = new ColorDialog();
            // Location allows down to -9999, so a control may sit partly outside the template's
            // top or left edge.
            this.numericX = NewNumeric(8, -9999);
            this.numericY = NewNumeric(100, -9999);
            this.groupboxLocation = NewGroupBox(Strings.Group_Location, 8, this.numericX, this.numericY);
            // Size needs at least 1 in each direction.
            this.numericWidth = NewNumeric(8, 1);
            this.numericHeight = NewNumeric(100, 1);
            // Side by side: the location group spans x 8 to 196 (188 wide), and the size group
            // starts at 204, leaving an 8-pixel gap.
            this.groupboxSize = NewGroupBox(Strings.Group_Size, 204, this.numericWidth, this.numericHeight);
            this.toolstrip = new ToolStrip { Dock = DockStyle.Fill, GripStyle = ToolStripGripStyle.Hidden };
            // The toolbar is empty here; docked to fill this panel, it stays in a fixed place
            // where a derived dialog can add its buttons.
            this.panelToolstrip = new Panel { Location = new Point(8, 96), Size = new Size(384, 25) };
            this.panelToolstrip.Controls.Add(this.toolstrip);
            this.textboxText = new TextBox { Location = new Point(8, 121), Size = new Size(384, 48), Multiline = true };
            this.labelImageName = new Label { Text = Strings.Label_Image, Location = new Point(8, 180), AutoSize = true };
            this.textboxImageName = new TextBox { Location = new Point(80, 177), Width = 200, ReadOnly = true };
            this.buttonImageList = new Button { Text = "...", Location = new Point(284, 176), Size = new Size(50, 23) };
            this.buttonImageList.Click += buttonImageList_Click;
            this.buttonImageListClear = new Button { Text = Strings.Button_Clear, Location = new Point(338, 176), Size = new Size(54, 23) };
            // Clear only empties the field; the empty image name is written to the control on OK.
            this.buttonImageListClear.Click += delegate { this.textboxImageName.Text = string.Empty; };
            this.labelMetadata = new Label { Text = Strings.Label_Metadata, Location = new Point(8, 210), AutoSize = true };
            this.textboxMetadata = new TextBox { Location = new Point(80, 207), Size = new Size(312, 48), Multiline = true };
            // OK has no DialogResult of its own, so the dialog stays open until the name check
            // passes.
            this.buttonOK = new Button { Text = Strings.OK, Location = new Point(236, 266) };
            this.buttonOK.Click += buttonOK_Click;
            // Cancel closes the dialog directly and writes nothing.
            this.buttonCancel = new Button { Text = Strings.Cancel, Location = new Point(317, 266), DialogResult = DialogResult.Cancel };
            this.Controls.AddRange(new Control[]
            {
                this.labelName, this.textboxName, this.buttonColor, this.groupboxLocation, this.groupboxSize, this.panelToolstrip, this.textboxText,
                this.labelImageName, this.textboxImageName, this.buttonImageList, this.buttonImageListClear, this.labelMetadata, this.textboxMetadata,
                this.buttonOK, this.buttonCancel
            });
            this.Text = Strings.Config5TemplatesGraphicControlForm_Text;
            this.ClientSize = new Size(400, 297);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            // A fixed dialog: no maximize, minimize or taskbar entry.
            this.MaximizeBox = this.MinimizeBox = this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.AcceptButton = this.buttonOK;
            this.CancelButton = this.buttonCancel;
        }

        /// <summary>
        /// Every spin box sits at y 20 inside its group, is 80 wide and goes up to 9999; only the
        /// minimum differs per call.
        /// </summary>
        private static NumericUpDown NewNumeric(int x, int minimum)
        {
            return new NumericUpDown { Location = new Point(x, 20), Width = 80, Minimum = minimum, Maximum = 9999 };
        }

        private static GroupBox NewGroupBox(string text, int x, params Control[] controls)
        {
            // Each group sits at y 36 and holds its two spin boxes at x 8 and 100.
            GroupBox groupbox = new GroupBox { Text = text, Location = new Point(x, 36), Size = new Size(188, 52) };
            groupbox.Controls.AddRange(controls);
            return groupbox;
        }

        /// <summary>The control whose properties the dialog shows; OK writes them to it.</summary>
        public virtual ConfigurationTemplateBaseControl Control
        {
            get { return this.control; }
            set
            {
                this.control = value;
                this.textboxName.Text = value.Name;
                this.backColor = value.BackColor;
                // Clamped, because assigning an out-of-range Value to a NumericUpDown throws.
                SetValue(this.numericX, value.X);
                SetValue(this.numericY, value.Y);
                SetValue(this.numericWidth, value.Width);
                SetValue(this.numericHeight, value.Height);
                this.textboxMetadata.Text = value.MetaData;
                ConfigurationTemplateGraphicControl graphic = value as ConfigurationTemplateGraphicControl;
                // Non-graphic controls show empty text and image fields.
                this.textboxText.Text = graphic != null ? graphic.Text : string.Empty;
                this.textboxImageName.Text = graphic != null ? graphic.ImageName : string.Empty;
                // Text and image editing is enabled only for graphic controls.
                this.textboxText.Enabled = this.buttonImageList.Enabled = this.buttonImageListClear.Enabled = graphic != null;
            }
        }

        private static void SetValue(NumericUpDown numeric, int value)
        {
            // The int converts to decimal implicitly. For example, width 12000 gives Min(9999,
            // 12000) = 9999; width 0 gives Max(1, 0) = 1.
            numeric.Value = Math.Max(numeric.Minimum, Math.Min(numeric.Maximum, value));
        }

        /// <summary>
        /// Writes the dialog's fields to the control; false, with the name field focused, for a name that is empty or
        /// that another control of the template has (a library does not load a control without a name).
        /// </summary>
        protected virtual bool UpdateControlProperties()
        {
            // The uniqueness check is asked of the control itself, against the other controls of
            // its template.
            if (this.textboxName.Text.Length == 0 || !this.control.CheckUniqueName(this.textboxName.Text))
            {
                // Focus goes to the name field first, so the user lands on it when the message box
                // closes.
                this.textboxName.Focus();
                MessageBox.Show(this, Strings.Message_ControlNameInvalid, Strings.Warning, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return false;
            }
            // Nothing is written before the name check passes, so a refused name leaves the
            // control unchanged.
            this.control.Name = this.textboxName.Text;
            this.control.BackColor = this.backColor;
            // The casts are exact: the spin boxes hold whole numbers.
            this.control.X = (int)this.numericX.Value;
            this.control.Y = (int)this.numericY.Value;
            this.control.Width = (int)this.numericWidth.Value;
            this.control.Height = (int)this.numericHeight.Value;
            this.control.MetaData = this.textboxMetadata.Text;
            ConfigurationTemplateGraphicControl graphic = this.control as ConfigurationTemplateGraphicControl;
            if (graphic != null)
            {
                graphic.Text = this.textboxText.Text;
                graphic.ImageName = this.textboxImageName.Text;
            }
            return true;
        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            // Setting DialogResult closes the modal dialog; a failed check keeps it open.
            if (UpdateControlProperties())
                this.DialogResult = DialogResult.OK;
        }

        private void buttonColor_Click(object sender, EventArgs e)
        {
            // The colour dialog opens on the current colour, and the choice is kept only on OK.
            this.dialogColor.Color = this.backColor;
            if (this.dialogColor.ShowDialog(this) == DialogResult.OK)
                this.backColor = this.dialogColor.Color;
        }

        /// <summary>Picks one of the images of the library that holds the control's template.</summary>
        private void buttonImageList_Click(object sender, EventArgs e)
        {
            // The image picker needs the library the control's template belongs to, reached
            // through Parent twice; without it, the button does nothing.
            if (this.control.Parent == null || this.control.Parent.Parent == null)
                return;
            // One shared images window is used, switched to selection mode so it shows its OK
            // button.
            Config5TemplatesImagesForm.Instance.SelectionMode = true;
            Config5TemplatesImagesForm.Instance.SetTemplateList(this.control.Parent.Parent);
            if (Config5TemplatesImagesForm.Instance.ShowDialog(this) == DialogResult.OK)
                this.textboxImageName.Text = Config5TemplatesImagesForm.Instance.SelectedImageName ?? string.Empty;
        }

        protected override void Dispose(bool disposing)
        {
            // The colour dialog is a component, not a child control, so disposing the form does
            // not dispose it.
            if (disposing)
                this.dialogColor.Dispose();
            base.Dispose(disposing);
        }
    }
}
