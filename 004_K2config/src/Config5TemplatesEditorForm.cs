using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Evrivik.Classes;
using Evrivik.Config5.Templates;
using WeifenLuo.WinFormsUI.Docking;

namespace K2config
{
    /// <summary>
    /// The template editor: a template of a library in a workspace in design mode, where each control of the template
    /// is a design panel that the mouse moves and resizes and whose double click opens the control's property dialog.
    /// The toolbar adds controls; File > Save writes the library to its file.
    /// </summary>
    public class Config5TemplatesEditorForm : BaseForm, ISaveableForm
    {
        private readonly ToolStrip toolstrip = new ToolStrip();
        private readonly ToolStripDropDownButton buttonAdd = new ToolStripDropDownButton(Strings.TemplateEditor_Add, Properties.Resources.ImageNew);
        private readonly Panel panelWorkspace = new Panel();
        private readonly ConfigurationTemplateWorkspace workspace = new ConfigurationTemplateWorkspace();
        private ConnectionUIData data;
        private ConfigurationTemplateList list;
        private ConfigurationTemplate template;

        public Config5TemplatesEditorForm()
        {
            this.DockAreas = DockAreas.Document;
            this.Size = new Size(700, 500);
            this.buttonAdd.Enabled = false;
            this.buttonAdd.DropDownItems.Add(Strings.TemplateEditor_AddGraphic, null, delegate { AddControl(new ConfigurationTemplateGraphicControl(this.template) { Width = 120, Height = 24 }); });
            this.buttonAdd.DropDownItems.Add(Strings.TemplateEditor_AddAppendFile, null, delegate { AddControl(new ConfigurationTemplateAppendFileControl(this.template) { Width = 120, Height = 24 }); });
            this.toolstrip.Items.Add(this.buttonAdd);
            this.panelWorkspace.Dock = DockStyle.Fill;
            this.panelWorkspace.AutoScroll = true;
            this.workspace.Parent = this.panelWorkspace;
            this.Controls.AddRange(new Control[] { this.panelWorkspace, this.toolstrip });
        }

        /// <summary>The editor of a library kept in fileName; it shows the library's first template.</summary>
        public Config5TemplatesEditorForm(ConnectionUIData data, ConfigurationTemplateList list, string fileName)
            : this()
        {
            this.data = data;
            this.list = list;
            this.FileName = fileName;
            this.Text = string.Format(Strings.FormTextWithConnection, Path.GetFileName(fileName), data.Connection.Text);
            this.toolstrip.Items.Insert(0, DeviceTemplates.CreateTemplateChooser(list, ShowTemplate));
        }

        /// <summary>Monitoring or Settings > Edit template: the editor of the library the device uses, in the owner's main window.</summary>
        public static void Open(Form owner, ConnectionUIData data, bool monitoring)
        {
            string fileName;
            ConfigurationTemplateList list = DeviceTemplates.Load(owner, data, monitoring, out fileName);
            if (list != null)
                DeviceTemplates.ShowDocument(owner, new Config5TemplatesEditorForm(data, list, fileName));
        }

        /// <summary>Nothing is restored at the next start: the editor opens from a device's menu.</summary>
        public override bool LoadSettings(Settings settings)
        {
            return false;
        }

        private void ShowTemplate(ConfigurationTemplate template)
        {
            this.template = template;
            for (int i = this.workspace.Controls.Count - 1; i >= 0; i--)
                this.workspace.Controls[i].Dispose();
            this.workspace.Size = new Size(template.Width, template.Height);
            // From the last control to the first, as the workspace lays them out.
            for (int i = template.Controls.Count - 1; i >= 0; i--)
                AddPanel(template.Controls[i]);
            UpdateBackground();
            this.buttonAdd.Enabled = true;
        }

        private ConfigurationTemplateDesignPanel AddPanel(ConfigurationTemplateBaseControl control)
        {
            ConfigurationTemplateDesignPanel panel = control.CreateControl(true);
            panel.ShowBorder = true;
            panel.Tag = control;
            panel.MouseOperationFinished += panel_MouseOperationFinished;
            panel.DoubleClick += panel_DoubleClick;
            panel.Parent = this.workspace;
            return panel;
        }

        private void AddControl(ConfigurationTemplateBaseControl control)
        {
            this.template.Controls.Add(control);
            AddPanel(control).BringToFront();
            Changed();
        }

        /// <summary>The background shows the template's image and its graphic controls where they are now.</summary>
        private void UpdateBackground()
        {
            Image old = this.workspace.BackgroundImage;
            this.workspace.BackgroundImage = this.template.CreateBackgroundImage();
            if (old != null)
                old.Dispose();
        }

        private void Changed()
        {
            this.IsModified = true;
            UpdateBackground();
        }

        /// <summary>A move or resize with the mouse gives the control the panel's new bounds.</summary>
        private void panel_MouseOperationFinished(object sender, MouseOperationFinishedEventArgs e)
        {
            if (!e.IsMoving && !e.IsResizing)
                return;
            ConfigurationTemplateDesignPanel panel = (ConfigurationTemplateDesignPanel)sender;
            ConfigurationTemplateBaseControl control = (ConfigurationTemplateBaseControl)panel.Tag;
            control.X = panel.Left;
            control.Y = panel.Top;
            control.Width = panel.Width;
            control.Height = panel.Height;
            Changed();
        }

        /// <summary>The property dialog of the control: the append-file one for append-file and link controls.</summary>
        private void panel_DoubleClick(object sender, EventArgs e)
        {
            ConfigurationTemplateDesignPanel panel = (ConfigurationTemplateDesignPanel)sender;
            ConfigurationTemplateBaseControl control = (ConfigurationTemplateBaseControl)panel.Tag;
            Config5TemplatesGraphicControlForm dialog = control is ConfigurationTemplateAppendFileControl
                ? new Config5TemplatesAppendFileControlForm { TemplateList = this.list }
                : new Config5TemplatesGraphicControlForm();
            using (dialog)
            {
                dialog.Control = control;
                if (dialog.ShowDialog(this) != DialogResult.OK)
                    return;
            }
            control.UpdateControl(panel);
            Changed();
        }

        #region ISaveableForm

        public string FileName { get; private set; }

        public bool IsModified { get; private set; }

        public bool AlwaysAllowSave
        {
            get { return false; }
        }

        public void Save()
        {
            SaveAs(this.FileName);
        }

        /// <summary>Writes the library; a universal library only where the user's right allows editing it.</summary>
        public void SaveAs(string filename)
        {
            if (this.list.Type == ConfigurationTemplateListType.Universal && !AccessRightsChecker.HasUniversalTemplateEdit(ActiveConnectionsForm.Instance.GetAccessRight(this.data.Connection).AccessRight))
            {
                MessageBox.Show(this, Strings.Message_AccessDenied, Strings.Warning, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }
            try
            {
                ConfigurationTemplatesManager.Save(filename, this.list);
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, string.Format(Strings.ErrorFileSave, filename) + " " + ex.Message, Strings.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            this.FileName = filename;
            this.IsModified = false;
        }

        public void SetSaveDialog(SaveFileDialog dialog)
        {
            dialog.FileName = this.FileName;
            dialog.Filter = Evrivik.Utils.CreateDialogFilter(Strings.TemplateLibraries, "*" + ConfigurationTemplatesManager.FileExtension, true, true);
        }

        #endregion
    }
}
