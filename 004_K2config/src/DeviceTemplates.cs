using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Security.Cryptography;
using System.Windows.Forms;
using Evrivik.Classes;
using Evrivik.Config5;
using Evrivik.Config5.Templates;
using Evrivik.Protocols;

namespace K2config
{
    /// <summary>
    /// The template libraries and which of them a device uses. The libraries are the .templx files of the system
    /// folder beside K2config.exe and of the user's folder beside the settings. A device's configuration names its
    /// monitoring library (Configuration.MonitoringTemplateGuid) and its settings library (ConfigurationTemplateGuid)
    /// by their Guid, so changing or removing one writes the configuration to the device.
    /// </summary>
    public static class DeviceTemplates
    {
        /// <summary>The name of the libraries' folder, beside K2config.exe and in the settings folder.</summary>
        public const string FolderName = "templates";

        /// <summary>The libraries that come with K2config.</summary>
        public static string SystemFolder
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, FolderName); }
        }

        /// <summary>The user's own libraries.</summary>
        public static string PersonalFolder
        {
            get { return Path.Combine(MainForm.SettingsFolder, FolderName); }
        }

        /// <summary>The libraries of both folders.</summary>
        public static ConfigurationTemplatesManager GetLibraries()
        {
            ConfigurationTemplatesManager manager = new ConfigurationTemplatesManager();
            manager.AddDirectory(SystemFolder);
            manager.AddDirectory(PersonalFolder);
            return manager;
        }

        /// <summary>The Guid of the library that the configuration names for monitoring or for the settings; empty for none.</summary>
        public static Guid GetGuid(Configuration configuration, bool monitoring)
        {
            return monitoring ? configuration.MonitoringTemplateGuid : configuration.ConfigurationTemplateGuid;
        }

        private static void SetGuid(Configuration configuration, bool monitoring, Guid guid)
        {
            if (monitoring)
                configuration.MonitoringTemplateGuid = guid;
            else
                configuration.ConfigurationTemplateGuid = guid;
        }

        /// <summary>
        /// The library the device uses for monitoring or for its settings, with its file; null after telling the user
        /// why there is none: no right, no configuration read yet, none named, or none of that Guid here.
        /// </summary>
        public static ConfigurationTemplateList Load(IWin32Window owner, ConnectionUIData data, bool monitoring, out string fileName)
        {
            fileName = null;
            AccessRight right = ActiveConnectionsForm.Instance.GetAccessRight(data.Connection).AccessRight;
            if (!CanUse(owner, data, monitoring ? AccessRightsChecker.HasMonitoring(right) : AccessRightsChecker.HasConfigurationEdit(right)))
                return null;
            Guid guid = GetGuid(data.Configuration, monitoring);
            if (guid == Guid.Empty)
            {
                Tell(owner, Strings.Message_NoTemplate);
                return null;
            }
            ConfigurationTemplateListInformation information = GetLibraries().FindGuid(guid);
            if (information == null)
            {
                Tell(owner, string.Format(Strings.Message_TemplateNotFound_Format, guid));
                return null;
            }
            try
            {
                ConfigurationTemplateList list = ConfigurationTemplatesManager.Load(information.Filename);
                fileName = information.Filename;
                return list;
            }
            catch (Exception ex)
            {
                ExceptionForm.Show(owner, ex, false);
                return null;
            }
        }

        /// <summary>
        /// The device's template file (Eldarix.TemplateBinaryPath): a header naming the settings library by its Guid and
        /// the MD5 hash of its file, then the file.
        /// </summary>
        public static byte[] CreateTemplateFile(Guid guid, string libraryFile)
        {
            byte[] library = File.ReadAllBytes(libraryFile);
            TemplatesBinaryHeader header = new TemplatesBinaryHeader();
            header.ConfigurationTemplateGuid = guid;
            using (MD5 md5 = MD5.Create())
                header.ConfigurationTemplateHash = md5.ComputeHash(library);
            BinaryBuffer buffer = new BinaryBuffer();
            header.WriteToBuffer(buffer, 0);
            buffer.SetBlock(header.DataOffset, library);
            return buffer.ToArray();
        }

        /// <summary>
        /// Lets the user pick a library, a Monitoring one for monitoring and any other for the settings, and writes the
        /// device's configuration naming it.
        /// </summary>
        public static void Change(Control owner, ConnectionUIData data, bool monitoring)
        {
            if (!CanUse(owner, data, AccessRightsChecker.HasConfigurationWrite(ActiveConnectionsForm.Instance.GetAccessRight(data.Connection).AccessRight)))
                return;
            List<ConfigurationTemplateListInformation> libraries = new List<ConfigurationTemplateListInformation>();
            foreach (ConfigurationTemplateListInformation information in GetLibraries())
                if ((information.Type == ConfigurationTemplateListType.Monitoring) == monitoring)
                    libraries.Add(information);
            ConfigurationTemplateListInformation chosen = Choose(owner, libraries, GetGuid(data.Configuration, monitoring));
            if (chosen != null)
                Write(owner, data, monitoring, chosen.Guid, Strings.Message_TemplateChanged);
        }

        /// <summary>Asks, then writes the device's configuration naming no library for monitoring or for the settings.</summary>
        public static void Remove(Control owner, ConnectionUIData data, bool monitoring)
        {
            if (!CanUse(owner, data, AccessRightsChecker.HasConfigurationWrite(ActiveConnectionsForm.Instance.GetAccessRight(data.Connection).AccessRight)))
                return;
            if (GetGuid(data.Configuration, monitoring) == Guid.Empty)
                Tell(owner, Strings.Message_NoTemplate);
            else if (MessageBox.Show(owner, Strings.Question_RemoveTemplate, Strings.Question, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                Write(owner, data, monitoring, Guid.Empty, Strings.Message_TemplateRemoved);
        }

        /// <summary>
        /// Writes the configuration naming the library to the device; the menus of the connection take it once the
        /// device has it. The result is told on the owner's thread.
        /// </summary>
        private static void Write(Control owner, ConnectionUIData data, bool monitoring, Guid guid, string done)
        {
            Guid old = GetGuid(data.Configuration, monitoring);
            SetGuid(data.Configuration, monitoring, guid);
            byte[] binary = data.Configuration.ToBinary();
            SetGuid(data.Configuration, monitoring, old);
            EvrivikAction action = data.Connection.CreateSendConfigurationAction(binary);
            ActiveConnectionsForm.RunAction(owner, action, delegate(EvrivikAction completed)
            {
                if (completed.State != ActionState.CompletedOK)
                {
                    MessageBox.Show(owner, completed.ErrorMessage, Strings.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                ActiveConnectionsForm.Instance.KeepServiceBinary(data.Connection, PacketL7.IOA_Configuration, binary);
                MessageBox.Show(owner, done, Strings.Information, MessageBoxButtons.OK, MessageBoxIcon.Information);
            });
        }

        /// <summary>A dialog listing the libraries by caption, the current one selected; null when cancelled.</summary>
        private static ConfigurationTemplateListInformation Choose(IWin32Window owner, List<ConfigurationTemplateListInformation> libraries, Guid current)
        {
            ListBox listbox = new ListBox { DisplayMember = "Caption", Dock = DockStyle.Fill };
            listbox.Items.AddRange(libraries.ToArray());
            listbox.SelectedItem = libraries.Find(information => information.Guid == current);
            using (Form form = InputForm.CreateDialog(Strings.ChangeTemplate, listbox, 160))
            {
                if (form.ShowDialog(owner) != DialogResult.OK)
                    return null;
                return listbox.SelectedItem as ConfigurationTemplateListInformation;
            }
        }

        /// <summary>Whether the user has the right and the device's configuration is read; if not, tells the user which.</summary>
        public static bool CanUse(IWin32Window owner, ConnectionUIData data, bool allowed)
        {
            if (!allowed)
                Tell(owner, Strings.Message_AccessDenied);
            else if (data.Configuration == null)
                Tell(owner, Strings.Message_ConfigurationNotRead);
            return allowed && data.Configuration != null;
        }

        private static void Tell(IWin32Window owner, string text)
        {
            MessageBox.Show(owner, text, Strings.Warning, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
        }

        /// <summary>Shows a document in the main window that holds the owner (the connections window).</summary>
        public static void ShowDocument(Form owner, Form document)
        {
            ((MainForm)owner.MdiParent).ShowDocument(document);
        }

        /// <summary>A drop-down of the library's templates by name; choosing one shows it, and the first is chosen at once.</summary>
        public static ToolStripComboBox CreateTemplateChooser(ConfigurationTemplateList list, Action<ConfigurationTemplate> show)
        {
            ToolStripComboBox combobox = new ToolStripComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
            foreach (string name in list.TemplateNames)
                combobox.Items.Add(name);
            combobox.SelectedIndexChanged += delegate { show(list[(string)combobox.SelectedItem]); };
            if (combobox.Items.Count > 0)
                combobox.SelectedIndex = 0;
            return combobox;
        }
    }
}
