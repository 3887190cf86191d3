/*
 * Builds a three-page connection dialog whose pages edit one SSPCommSettings object. It is also
 * the base for dialogs that add pages and override Defaults, SetData, GetData and CheckData.
 * OnLoad fills the preset list, selects its first entry and then shows Settings; choosing a preset
 * later refills the pages from that preset's settings. On OK, CheckData must pass before GetData
 * writes the pages into Settings and the dialog closes with OK, while Cancel leaves Settings
 * untouched. Settings has to be set before the dialog loads, because the pages are filled only
 * then.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Evrivik.Classes;
using Evrivik.Controls;
using Evrivik.Devices;

namespace K2config
{
    /// <summary>
    /// The settings dialog of a serial connection, and the base of the other connection dialogs: a
    /// port page (preset, port, login), a layers page and an actions page. A preset fills the pages
    /// from ConnectionTemplateDefaults; OK checks the pages and writes them into Settings.
    /// </summary>
    public class SerialSettingsForm : Form
    {
        /// <summary>
        /// These fields are protected so derived dialogs can add or reorder pages, as the RFi
        /// dialog does around pageActions.
        /// </summary>
        protected TabControl tabControl;
        protected TabPage pagePort;
        protected TabPage pageLayers;
        protected TabPage pageActions;
        protected SerialCommSettingsControl serialCommSettingsControl;
        protected SSPCommSettingsControl sspCommSettingsControl;
        protected LoginControl loginControl;
        protected Button buttonOK;
        protected Button buttonCancel;
        protected ComboBox comboboxDefaults;
        private CheckBox checkboxUseStandardActions;
        private CheckBox checkboxUseExtendedIOA;
        private CheckedListBox listActions;

        /// <summary>
        /// The object behind Settings. The preset handler swaps it for the length of one SetData
        /// call, so code that reads Settings during SetData may see a preset's object.
        /// </summary>
        private SSPCommSettings settings;

        public SerialSettingsForm()
        {
            this.tabControl = new TabControl { Dock = DockStyle.Fill };
            this.pagePort = new TabPage(Strings.Page_Port) { UseVisualStyleBackColor = true };
            this.pageLayers = new TabPage(Strings.Page_Layers) { UseVisualStyleBackColor = true };
            this.pageActions = new TabPage(Strings.Page_Actions) { UseVisualStyleBackColor = true };
            this.serialCommSettingsControl = new SerialCommSettingsControl { Dock = DockStyle.Top };
            this.sspCommSettingsControl = new SSPCommSettingsControl { Dock = DockStyle.Fill };
            this.loginControl = new LoginControl { Dock = DockStyle.Top };
            this.buttonOK = new Button { Text = Strings.OK };
            // Cancel closes the dialog through its DialogResult alone. OK has no DialogResult and
            // sets one in buttonOK_Click only after CheckData passes, so a failed check keeps the
            // dialog open.
            this.buttonCancel = new Button { Text = Strings.Cancel, DialogResult = DialogResult.Cancel };
            this.comboboxDefaults = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(120, 4), Width = 200 };
            this.checkboxUseStandardActions = new CheckBox { Text = Strings.Actions_UseStandard, Dock = DockStyle.Top };
            this.checkboxUseExtendedIOA = new CheckBox { Text = Strings.Actions_UseExtendedIOA, Dock = DockStyle.Top };
            this.listActions = new CheckedListBox { Dock = DockStyle.Fill, CheckOnClick = true };

            Panel panelDefaults = new Panel { Dock = DockStyle.Top, Height = 30 };
            panelDefaults.Controls.Add(new Label { Text = Strings.Label_Preset, Location = new Point(4, 7), AutoSize = true });
            panelDefaults.Controls.Add(this.comboboxDefaults);
            // Docked controls stack from the last added: the preset row is on top.
            this.pagePort.Controls.Add(this.loginControl);
            this.pagePort.Controls.Add(this.serialCommSettingsControl);
            this.pagePort.Controls.Add(panelDefaults);
            this.pageLayers.Controls.Add(this.sspCommSettingsControl);
            this.pageActions.Controls.Add(this.listActions);
            this.pageActions.Controls.Add(this.checkboxUseExtendedIOA);
            this.pageActions.Controls.Add(this.checkboxUseStandardActions);
            // Every DeviceActionType value becomes a list item boxed as object, so SetData and
            // GetData can cast the items straight back to the enum.
            this.listActions.Items.AddRange(Array.ConvertAll((DeviceActionType[])System.Enum.GetValues(typeof(DeviceActionType)), a => (object)a));
            this.tabControl.Controls.Add(this.pagePort);
            this.tabControl.Controls.Add(this.pageLayers);
            this.tabControl.Controls.Add(this.pageActions);

            // In a right-to-left flow the first control added sits at the right edge, so Cancel is
            // rightmost with OK to its left.
            FlowLayoutPanel panelButtons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 36, FlowDirection = FlowDirection.RightToLeft, Padding = new Padding(4) };
            panelButtons.Controls.Add(this.buttonCancel);
            panelButtons.Controls.Add(this.buttonOK);
            this.Controls.Add(this.tabControl);
            this.Controls.Add(panelButtons);

            this.Text = Strings.SerialSettingsForm_Text;
            this.ClientSize = new Size(430, 520);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = this.MinimizeBox = this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.AcceptButton = this.buttonOK;
            this.CancelButton = this.buttonCancel;
            this.buttonOK.Click += buttonOK_Click;
            this.comboboxDefaults.SelectedIndexChanged += comboboxDefaults_SelectedIndexChanged;
        }

        /// <summary>The settings the dialog shows and, on OK, writes back.</summary>
        public SSPCommSettings Settings
        {
            get { return this.settings; }
            set { this.settings = value; }
        }

        /// <summary>The presets offered on the port page; the first is the custom choice without settings.</summary>
        protected virtual List<ConnectionTemplateRecord> Defaults
        {
            get { return ConnectionTemplateDefaults.SerialDefaults; }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Defaults is read here rather than in the constructor, so a derived override runs
            // after the derived constructor has finished.
            this.comboboxDefaults.Items.AddRange(Defaults.ToArray());
            // Selecting index 0 raises SelectedIndexChanged. When the first preset has no
            // settings, the handler returns and the SetData that follows shows Settings itself. If
            // it had settings, they would be shown and then overwritten by that SetData.
            this.comboboxDefaults.SelectedIndex = 0;
            SetData();
        }

        /// <summary>Shows Settings in the pages.</summary>
        protected virtual void SetData()
        {
            // The as-cast passes null when the settings are not serial settings, and the control's
            // SetData is called with that null.
            this.serialCommSettingsControl.SetData(Settings as SerialCommSettings);
            this.sspCommSettingsControl.SetData(Settings);
            this.loginControl.SetData(Settings);
            if (Settings != null)
            {
                this.checkboxUseStandardActions.Checked = Settings.UseStandardActions;
                this.checkboxUseExtendedIOA.Checked = Settings.UseExtendedIOA;
                for (int i = 0; i < this.listActions.Items.Count; i++)
                    this.listActions.SetItemChecked(i, Settings.Actions.Contains((DeviceActionType)this.listActions.Items[i]));
            }
        }

        /// <summary>Writes the pages into Settings.</summary>
        protected virtual void GetData()
        {
            this.serialCommSettingsControl.GetData(Settings as SerialCommSettings);
            this.sspCommSettingsControl.GetData(Settings);
            this.loginControl.GetData(Settings);
            if (Settings != null)
            {
                Settings.UseStandardActions = this.checkboxUseStandardActions.Checked;
                Settings.UseExtendedIOA = this.checkboxUseExtendedIOA.Checked;
                // A new list replaces Actions, so any other reference to the old list keeps its
                // contents. The new order follows the list box, not the order in which items were
                // checked.
                Settings.Actions = new List<DeviceActionType>();
                foreach (object item in this.listActions.CheckedItems)
                    Settings.Actions.Add((DeviceActionType)item);
            }
        }

        /// <summary>Whether the pages hold settings that can be used; a derived dialog tells the user what is wrong.</summary>
        protected virtual bool CheckData()
        {
            // The base accepts everything. An override that returns false keeps the dialog open
            // with nothing written.
            return true;
        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            if (!CheckData())
                return;
            GetData();
            this.DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// A preset is shown, not taken: its settings object is shared by several models, so the
        /// pages are filled from it and OK writes them into this dialog's own Settings.
        /// </summary>
        private void comboboxDefaults_SelectedIndexChanged(object sender, EventArgs e)
        {
            ConnectionTemplateRecord record = this.comboboxDefaults.SelectedItem as ConnectionTemplateRecord;
            // A null selection, an item that is not a record, or a record without settings leaves
            // the pages as they are.
            if (record == null || record.Settings == null)
                return;
            // SetData reads Settings, so the preset is put in place only for that call. The
            // dialog's own object is restored in finally, even if a control throws.
            SSPCommSettings own = this.settings;
            this.settings = record.Settings;
            try
            {
                SetData();
            }
            finally
            {
                this.settings = own;
            }
        }
    }
}
