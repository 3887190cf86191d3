/*
 * Runs the application's MDI main window: it builds its menus in code, shows the connections
 * window first and then reopens the documents saved at the last close. The Save items act on the
 * active child through ISaveableForm and IDeviceSaveableForm and are enabled afresh each time the
 * File menu opens. Open documents are written to documents.xml in SettingsFolder as persist
 * strings when the window closes, and rebuilt from them at the next load. The external tools list
 * is read from its settings file at construction, edited on a copy and written back on OK, and the
 * Tools menu is rebuilt from it after each change.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Evrivik.Classes;

namespace K2config
{
    /// <summary>
    /// K2config's main window: an MDI container that shows the connections window, opens the
    /// connection dialogs, opens and saves documents, runs the external tools, and reopens at start
    /// the documents that were open when it closed.
    /// </summary>
    public class MainForm : Form
    {
        /// <summary>
        /// Documents are stored in this file under section Documents, with a Count and one
        /// Document[i] string each: two open documents give Document[0], Document[1] and Count 2.
        /// </summary>
        private const string DocumentsFileName = "documents.xml";
        private const string SectionDocuments = "Documents";
        private const string ParamCount = "Count";
        private const string ParamDocument_Format = "Document[{0}]";

        /// <summary>Where the tools list and the open documents are kept.</summary>
        public static string SettingsFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "K2config");

        /// <summary>
        /// The live tools list behind the Tools menu; the editor only works on a copy of it.
        /// </summary>
        private readonly ExternalToolsList externalTools = new ExternalToolsList();
        private readonly MenuStrip menuMain = new MenuStrip();
        private readonly ToolStripMenuItem menuitemFile = new ToolStripMenuItem(Strings.Menu_File);
        /// <summary>
        /// These three items are kept in fields so that the File menu's DropDownOpening handler can
        /// enable them.
        /// </summary>
        private readonly ToolStripMenuItem menuitemSave;
        private readonly ToolStripMenuItem menuitemSaveAs;
        private readonly ToolStripMenuItem menuitemSaveToDevice;
        private readonly ToolStripMenuItem menuitemTools = new ToolStripMenuItem(Strings.Menu_Tools);
        private readonly OpenFileDialog dialogOpenFile = new OpenFileDialog();
        private readonly SaveFileDialog dialogSaveFile = new SaveFileDialog();

        public MainForm()
        {
            this.Text = Strings.MainForm_Text;
            this.IsMdiContainer = true;
            this.Size = new Size(1000, 700);

            this.menuitemFile.DropDownItems.Add(Strings.Menu_FileOpen, Properties.Resources.ImageOpen, menuitemOpen_Click);
            this.menuitemSave = (ToolStripMenuItem)this.menuitemFile.DropDownItems.Add(Strings.Menu_FileSave, Properties.Resources.ImageSave, menuitemSave_Click);
            this.menuitemSaveAs = (ToolStripMenuItem)this.menuitemFile.DropDownItems.Add(Strings.Menu_FileSaveAs, null, menuitemSaveAs_Click);
            this.menuitemSaveToDevice = (ToolStripMenuItem)this.menuitemFile.DropDownItems.Add(Strings.Menu_FileSaveToDevice, null, menuitemSaveToDevice_Click);
            this.menuitemFile.DropDownItems.Add(new ToolStripSeparator());
            // Exit goes through Close, so OnFormClosing still saves the open documents.
            this.menuitemFile.DropDownItems.Add(Strings.Menu_FileExit, null, delegate { Close(); });
            this.menuitemFile.DropDownOpening += menuitemFile_DropDownOpening;

            ToolStripMenuItem menuitemConnection = new ToolStripMenuItem(Strings.Menu_Connection);
            // Each click makes a fresh dialog and fresh settings; Connect disposes the dialog.
            menuitemConnection.DropDownItems.Add(Strings.Menu_ConnectionSerial, Properties.Resources.ImageSerialPort, delegate { Connect(new SerialSettingsForm(), new SerialCommSettings()); });
            menuitemConnection.DropDownItems.Add(Strings.Menu_ConnectionRFi, null, delegate { Connect(new RFiSettingsForm(), new RFiCommSettings()); });
            menuitemConnection.DropDownItems.Add(Strings.Menu_ConnectionRFiTelit, null, delegate { Connect(new RFiTelitSettingsForm(), new RFiTelitCommSettings()); });
            menuitemConnection.DropDownItems.Add(Strings.Menu_ConnectionTcp, null, delegate { Connect(new TcpSettingsForm(), new TcpCommSettings()); });

            ToolStripMenuItem menuitemView = new ToolStripMenuItem(Strings.Menu_View);
            menuitemView.DropDownItems.Add(Strings.Menu_ViewActiveConnections, null, delegate { ShowDocument(ActiveConnectionsForm.Instance); });

            ToolStripMenuItem menuitemWindow = new ToolStripMenuItem(Strings.Menu_Window);
            // Through MdiWindowListItem, the Window menu lists the open MDI children by itself.
            this.menuMain.MdiWindowListItem = menuitemWindow;

            this.menuMain.Items.AddRange(new ToolStripItem[] { this.menuitemFile, menuitemConnection, menuitemView, this.menuitemTools, menuitemWindow });
            this.Controls.Add(this.menuMain);
            this.MainMenuStrip = this.menuMain;

            this.dialogOpenFile.Filter = Evrivik.Utils.CreateDialogFilter(Strings.Configurations, "*" + ConfigurationForm.FileExtension, true, false)
                + "|" + Evrivik.Utils.CreateDialogFilter(Strings.SystemVariables, "*.atsat", true, true);
            // Tools are loaded in the constructor so the Tools menu is complete before the window
            // is first shown.
            LoadExternalTools();
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // The connections window opens first on every start; SaveDocuments leaves it out of
            // the saved list.
            ShowDocument(ActiveConnectionsForm.Instance);
            RestoreDocuments();
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Saving runs before the base call, while every MDI child is still open and can give
            // its persist string.
            SaveDocuments();
            base.OnFormClosing(e);
        }

        /// <summary>Shows a window inside the main window.</summary>
        public void ShowDocument(Form form)
        {
            // MdiParent is set before Show so the window appears inside the main window.
            form.MdiParent = this;
            form.Show();
            form.Activate();
        }

        #region Connections

        /// <summary>Shows a connection dialog for new settings; OK connects them.</summary>
        private void Connect(SerialSettingsForm dialog, SSPCommSettings settings)
        {
            // The dialog is disposed on OK and Cancel alike.
            using (dialog)
            {
                dialog.Settings = settings;
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    // The connections window is brought up before connecting, so the new
                    // connection appears in it.
                    ShowDocument(ActiveConnectionsForm.Instance);
                    ActiveConnectionsForm.Instance.Connect(dialog.Settings);
                }
            }
        }

        #endregion

        #region Documents

        private void menuitemFile_DropDownOpening(object sender, EventArgs e)
        {
            // This is worked out on each opening because the active child changes: Save needs
            // unsaved changes or AlwaysAllowSave, and Save As needs only a saveable child.
            ISaveableForm saveable = ActiveMdiChild as ISaveableForm;
            IDeviceSaveableForm deviceSaveable = ActiveMdiChild as IDeviceSaveableForm;
            this.menuitemSave.Enabled = saveable != null && (saveable.IsModified || saveable.AlwaysAllowSave);
            this.menuitemSaveAs.Enabled = saveable != null;
            this.menuitemSaveToDevice.Enabled = deviceSaveable != null && deviceSaveable.IsDeviceSaveable;
        }

        private void menuitemOpen_Click(object sender, EventArgs e)
        {
            if (this.dialogOpenFile.ShowDialog(this) == DialogResult.OK)
                OpenFile(this.dialogOpenFile.FileName);
        }

        /// <summary>Opens a configuration file (by its extension) or a saved system variables file in a new window.</summary>
        public BaseForm OpenFile(string fileName)
        {
            BaseForm form = null;
            try
            {
                // The extension is compared ignoring case, so any casing of
                // ConfigurationForm.FileExtension opens a configuration; every other extension
                // opens as a system variables file.
                if (string.Equals(Path.GetExtension(fileName), ConfigurationForm.FileExtension, StringComparison.OrdinalIgnoreCase))
                {
                    ConfigurationForm configurationForm = new ConfigurationForm();
                    // The form is assigned before LoadFile so the catch block can dispose a window
                    // whose file failed to load.
                    form = configurationForm;
                    configurationForm.LoadFile(fileName);
                }
                else
                {
                    SystemVariablesForm systemVariablesForm = new SystemVariablesForm();
                    form = systemVariablesForm;
                    systemVariablesForm.LoadFile(fileName);
                }
            }
            catch (Exception ex)
            {
                form.Dispose();
                MessageBox.Show(this, ex.Message, Strings.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                // A failed open shows the message and returns null instead of a window.
                return null;
            }
            ShowDocument(form);
            return form;
        }

        private void menuitemSave_Click(object sender, EventArgs e)
        {
            ISaveableForm saveable = ActiveMdiChild as ISaveableForm;
            if (saveable == null)
                return;
            // A document without a file name goes through Save As so the user can pick one.
            if (string.IsNullOrEmpty(saveable.FileName))
                menuitemSaveAs_Click(sender, e);
            else
                saveable.Save();
        }

        private void menuitemSaveAs_Click(object sender, EventArgs e)
        {
            ISaveableForm saveable = ActiveMdiChild as ISaveableForm;
            if (saveable == null)
                return;
            // The document fills in the shared dialog's title, filter and file name before the
            // dialog is shown.
            saveable.SetSaveDialog(this.dialogSaveFile);
            if (this.dialogSaveFile.ShowDialog(this) == DialogResult.OK)
                saveable.SaveAs(this.dialogSaveFile.FileName);
        }

        private void menuitemSaveToDevice_Click(object sender, EventArgs e)
        {
            IDeviceSaveableForm deviceSaveable = ActiveMdiChild as IDeviceSaveableForm;
            // Nothing happens when the active child can't save to the device.
            if (deviceSaveable != null && deviceSaveable.IsDeviceSaveable)
                deviceSaveable.DeviceSave();
        }

        /// <summary>Keeps the persist string of each open document (the connections window is always opened).</summary>
        private void SaveDocuments()
        {
            XmlSettings settings = new XmlSettings();
            int count = 0;
            foreach (Form child in MdiChildren)
            {
                BaseForm form = child as BaseForm;
                // The connections window is skipped because OnLoad always opens it; count grows
                // only for kept forms, so the indices stay contiguous: the connections window plus
                // two documents store Document[0] and Document[1].
                if (form != null && !(form is ActiveConnectionsForm))
                    settings.SetString(SectionDocuments, string.Format(ParamDocument_Format, count++), form.DockHandler.GetPersistStringCallback());
            }
            // Count is written after the loop so it matches the number of Document entries.
            settings.SetInteger(SectionDocuments, ParamCount, count);
            // The folder is created on the first save; CreateDirectory does nothing when the
            // folder already exists.
            Directory.CreateDirectory(SettingsFolder);
            settings.SaveAs(Path.Combine(SettingsFolder, DocumentsFileName));
        }

        /// <summary>Opens again the documents whose persist strings SaveDocuments kept.</summary>
        private void RestoreDocuments()
        {
            XmlSettings settings = new XmlSettings(Path.Combine(SettingsFolder, DocumentsFileName));
            // With no saved Count, the default of 0 restores nothing, as on a first start.
            int count = settings.GetInteger(SectionDocuments, ParamCount, 0);
            for (int i = 0; i < count; i++)
            {
                BaseForm form = BaseForm.FromPersistString(settings.GetString(SectionDocuments, string.Format(ParamDocument_Format, i), string.Empty));
                // Documents that BaseForm.FromPersistString can't rebuild come back as null and
                // are skipped.
                if (form != null)
                    ShowDocument(form);
            }
        }

        #endregion

        #region External tools

        private string ToolsFileName
        {
            get { return ExternalToolsList.GetPath(SettingsFolder); }
        }

        private void LoadExternalTools()
        {
            this.externalTools.LoadFrom(new XmlSettings(ToolsFileName), ExternalToolsList.DefaultSectionName);
            UpdateToolsMenu();
        }

        /// <summary>The Tools menu: the list editor, then one item per tool.</summary>
        private void UpdateToolsMenu()
        {
            // The menu is cleared and rebuilt on every call, so loading or editing leaves no
            // duplicate items; the separator appears only when there is at least one tool.
            this.menuitemTools.DropDownItems.Clear();
            this.menuitemTools.DropDownItems.Add(Strings.Menu_ToolsExternalTools, Properties.Resources.ImageTools, menuitemExternalTools_Click);
            if (this.externalTools.Count > 0)
                this.menuitemTools.DropDownItems.Add(new ToolStripSeparator());
            foreach (ExternalTool tool in this.externalTools)
                this.menuitemTools.DropDownItems.Add(tool.Title, null, delegate { RunExternalTool(tool); });
        }

        /// <summary>Edits a copy of the list; OK keeps it in tools.xml and in the menu.</summary>
        private void menuitemExternalTools_Click(object sender, EventArgs e)
        {
            ExternalToolsList list = new ExternalToolsList();
            // The editor works on this copy, so Cancel leaves the live list and the menu
            // untouched.
            list.LoadFrom(this.externalTools);
            using (ExternalToolsForm form = new ExternalToolsForm())
            {
                form.ExternalTools = list;
                if (form.ShowDialog(this) != DialogResult.OK)
                    return;
            }
            // On OK, the edited list replaces the live one, is written to fresh settings and saved
            // to the tools file, and the menu is rebuilt from it.
            this.externalTools.LoadFrom(list);
            XmlSettings settings = new XmlSettings();
            this.externalTools.SaveTo(settings, ExternalToolsList.DefaultSectionName);
            Directory.CreateDirectory(SettingsFolder);
            settings.SaveAs(ToolsFileName);
            UpdateToolsMenu();
        }

        /// <summary>Runs a tool's command with its arguments, asked for first where the tool says so.</summary>
        private void RunExternalTool(ExternalTool tool)
        {
            // A local copy: arguments typed at the prompt apply to this run only, and
            // tool.Arguments keeps its saved value.
            string arguments = tool.Arguments;
            if (tool.PromptForArguments && !InputForm.AskText(this, tool.Title, Strings.Label_Arguments, ref arguments, false))
                return;
            ProcessStartInfo info = new ProcessStartInfo(tool.Command, arguments);
            // An empty InitialDirectory leaves WorkingDirectory unset.
            if (!string.IsNullOrEmpty(tool.InitialDirectory))
                info.WorkingDirectory = tool.InitialDirectory;
            try
            {
                // A failure to start, such as a missing command, is reported with the command and
                // the error text instead of being thrown.
                Process.Start(info);
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, string.Format(Strings.ErrorToolStart_Format, tool.Command, ex.Message), Strings.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        #endregion
    }
}
