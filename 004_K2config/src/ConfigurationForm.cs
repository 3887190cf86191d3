/*
 * Keeps one configuration in memory, parsed from a device's service binary or a file, and keeps
 * three views of it in step: a tree of section nodes with object nodes under them, a grid with a
 * column per parameter of the selected section, and a template workspace that replaces the grid
 * when the chosen library has a template for the selected item. Edits from any view, menu or
 * device read change the configuration, then go through RefreshObject or ObjectsChanged to redraw
 * and set IsModified. Saving writes ToBinary to a file or, through asynchronous actions, to the
 * connection's service binary.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Net;
using System.Text;
using System.Windows.Forms;
using Evrivik;
using Evrivik.Classes;
using Evrivik.Config5;
using Evrivik.Config5.Templates;
using Evrivik.Devices;
using Evrivik.Protocols;

namespace K2config
{
    /// <summary>
    /// The logic half of the configuration window: a configuration read from a device or a file,
    /// its tree of sections and items, the grid of their parameters and the template workspace.
    /// </summary>
    public partial class ConfigurationForm
    {
        /// <summary>
        /// The extension of configuration files, the binary Configuration.ToBinary writes (the
        /// template tests name the file an append-file control links to "*.cfg").
        /// </summary>
        public const string FileExtension = ".cfg";
        /// <summary>The parameters of a data point whose bits name its transfers: bit n, the transfer with Id n + 1.</summary>
        private const string TransferMaskPrefix = "TransferMask";
        /// <summary>
        /// Key, under the "Source" group of the dock settings, of the file name that
        /// GetPersistString writes and LoadSettings reads back.
        /// </summary>
        private const string DockSettingsParamFileName = "FileName";

        /// <summary>
        /// The window text InitializeComponent sets, kept so that UpdateCaption builds every later
        /// title from it.
        /// </summary>
        private readonly string caption;
        /// <summary>The connection the configuration is written to: the one it was read from, or the one chosen.</summary>
        private Connection connection;
        /// <summary>The IOA of the service binary (configuration, users, calibration or EEPROM); 0 for a file.</summary>
        private uint ioa;
        /// <summary>
        /// When false, the templates button is disabled and the library the configuration names is
        /// not picked on load.
        /// </summary>
        private bool useTemplates = true;
        private Configuration configuration;
        /// <summary>
        /// Empty for a configuration read from a device; UpdateCaption and the close prompt treat
        /// empty as having no file yet.
        /// </summary>
        private string fileName = string.Empty;
        private bool isModified;
        /// <summary>
        /// Scans the system and personal template folders when FillTemplatesMenu runs.
        /// templateInformation and templateList hold the library chosen from it, both null for
        /// none.
        /// </summary>
        private readonly ConfigurationTemplatesManager templatesManager = new ConfigurationTemplatesManager();
        private ConfigurationTemplateListInformation templateInformation;
        private ConfigurationTemplateList templateList;

        /// <summary>An empty window, filled by LoadFile or LoadSettings.</summary>
        public ConfigurationForm()
        {
            // Must come first: it creates the controls and sets the text that caption copies.
            InitializeComponent();
            this.caption = this.Text;
            // Hooked here, so the list of connections is rebuilt each time the drop-down opens.
            this.buttonConnectionWrite.DropDownOpening += buttonConnectionWrite_DropDownOpening;
        }

        /// <summary>
        /// A configuration read from the device: ioa names its service binary (configuration, users,
        /// calibration or EEPROM), which is where it is written back; the definition is the one the
        /// binary names.
        /// </summary>
        public ConfigurationForm(Connection connection, uint ioa, ConfDefinition definition, byte[] binary, bool useTemplates)
            : this()
        {
            // Connection and ioa are set before Open, so the first caption already names the
            // connection.
            this.connection = connection;
            this.ioa = ioa;
            this.useTemplates = useTemplates;
            Open(definition, binary);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>Opens a configuration file (the binary Configuration.ToBinary writes).</summary>
        public void LoadFile(string fileName)
        {
            // Reads the whole file. An unreadable file throws out to the caller, as does a binary
            // that names no known definition.
            byte[] binary = File.ReadAllBytes(fileName);
            ConfDefinition definition = Globals.GetConfDefinition(binary);
            if (definition == null)
                throw new InvalidDataException(string.Format(Strings.ErrorNoConfiguration_Format, fileName));
            Open(definition, binary);
            // Set after Open, so the caption shows the file name instead of the connection.
            FileName = fileName;
        }

        private void Open(ConfDefinition definition, byte[] binary)
        {
            // A new Configuration replaces any earlier one and parses the binary from offset 0 to
            // its end. The tree and caption are then rebuilt from it.
            this.configuration = new Configuration(definition);
            this.configuration.FromBinary(binary, 0, binary.Length);
            FillTree();
            UpdateCaption();
        }

        #region Tree, grid and status bar

        private ConfObject SelectedObject
        {
            // Null when nothing is selected, or when a section node or the unknown-objects node is
            // selected.
            get { return this.treeviewConfig.SelectedNode != null ? this.treeviewConfig.SelectedNode.Tag as ConfObject : null; }
        }

        /// <summary>The section of the selected node or object; null for unknown objects.</summary>
        private ConfSection SelectedSection
        {
            get
            {
                // An object of an unknown item has no section and gives null, as does the
                // unknown-objects node, whose Tag is null.
                ConfObject obj = SelectedObject;
                if (obj != null)
                    return obj.IsOK ? obj.Item.Section : null;
                return this.treeviewConfig.SelectedNode != null ? this.treeviewConfig.SelectedNode.Tag as ConfSection : null;
            }
        }

        /// <summary>A node per section with a node per object under it, and one node for the unknown objects.</summary>
        private void FillTree()
        {
            // BeginUpdate holds off redrawing until EndUpdate below, while every node is replaced.
            this.treeviewConfig.BeginUpdate();
            // Nothing stays selected: Mono keeps a removed node as the selected one.
            this.treeviewConfig.SelectedNode = null;
            this.treeviewConfig.Nodes.Clear();
            this.treeviewConfig.ImageList = Globals.ImlData.Images;
            // Section nodes come first, so AddObjectNode can find each object's parent by its Tag.
            foreach (ConfSection section in this.configuration.Definition.Sections)
            {
                TreeNode node = this.treeviewConfig.Nodes.Add(section.Caption);
                node.Tag = section;
                node.ImageIndex = node.SelectedImageIndex = section.IconId;
            }
            // Objects are added in the configuration's order; the sorter set below then orders
            // them.
            foreach (ConfObject obj in this.configuration.Objects)
                AddObjectNode(obj);
            // The sorter orders object nodes by their index; ObjectMoved sorts again with it after
            // a move.
            this.treeviewConfig.TreeViewNodeSorter = new SortHelpers.ConfigurationTreeViewNodeSorter(node => false, node => false, ConfObjectSortMode.ByIndex);
            this.treeviewConfig.ExpandAll();
            this.treeviewConfig.EndUpdate();
            // The status bar counts follow the refilled tree.
            UpdateStatistics();
        }

        private TreeNode FindNode(TreeNodeCollection nodes, object tag)
        {
            // Compares by reference. A null tag matches the unknown-objects node, whose Tag is
            // never set.
            foreach (TreeNode node in nodes)
                if (node.Tag == tag)
                    return node;
            return null;
        }

        private TreeNode AddObjectNode(ConfObject obj)
        {
            // For an object of an unknown item, the tag searched is null. The first such object
            // creates the unknown-objects node with its Tag left null, and later ones find that
            // node by the null Tag.
            TreeNode parent = FindNode(this.treeviewConfig.Nodes, obj.IsOK ? obj.Item.Section : null);
            if (parent == null)
                parent = this.treeviewConfig.Nodes.Add(Strings.UnknownObjects);
            TreeNode node = new TreeNode();
            // The Tag must be set before UpdateObjectNode, which reads the object from it.
            node.Tag = obj;
            UpdateObjectNode(node);
            parent.Nodes.Add(node);
            return node;
        }

        private void UpdateObjectNode(TreeNode node)
        {
            ConfObject obj = (ConfObject)node.Tag;
            node.Text = obj.Caption;
            // Inactive objects are greyed; Color.Empty lets the tree's own colour show.
            node.ForeColor = obj.IsActive ? Color.Empty : SystemColors.GrayText;
            // Icon 0 for an object without an item.
            node.ImageIndex = node.SelectedImageIndex = obj.Item != null ? obj.Item.IconId : 0;
        }

        private TreeNode FindObjectNode(ConfObject obj)
        {
            // Searches one level below each root node; object nodes are never deeper.
            foreach (TreeNode parent in this.treeviewConfig.Nodes)
            {
                TreeNode node = FindNode(parent.Nodes, obj);
                if (node != null)
                    return node;
            }
            return null;
        }

        private void SelectObject(ConfObject obj)
        {
            // A null result clears the selection.
            this.treeviewConfig.SelectedNode = FindObjectNode(obj);
        }

        /// <summary>The grid: a column per parameter of the selected section, a row per object (the selected one, or all of the section).</summary>
        private void FillGrid()
        {
            // The grid is emptied first, so a selection without a section, or a section without
            // parameters, leaves it blank.
            this.gridData.Rows.Clear();
            this.gridData.Columns.Clear();
            ConfSection section = SelectedSection;
            if (section == null || section.OrderedParameters.Count == 0)
                return;
            foreach (ConfParameter parameter in section.OrderedParameters)
            {
                DataGridViewTextBoxColumn column = new DataGridViewTextBoxColumn();
                column.Name = parameter.Name;
                column.HeaderText = parameter.Caption;
                // The column's Tag carries the parameter, which ColumnParameter, UpdateColumns and
                // UpdateRow read back.
                column.Tag = parameter;
                // Not sortable: row order is the section's object order, which the move buttons
                // change.
                column.SortMode = DataGridViewColumnSortMode.NotSortable;
                this.gridData.Columns.Add(column);
            }
            // Visibility is set once the columns exist, from the hidden-parameters button.
            UpdateColumns();
            ConfObject selected = SelectedObject;
            // A selected object gets a single row; a section node gets a row per object of the
            // section. ObjectsBySection may give null, which leaves no rows.
            List<ConfObject> objects = selected != null ? new List<ConfObject> { selected } : this.configuration.ObjectsBySection(section.Id);
            if (objects == null)
                return;
            foreach (ConfObject obj in objects)
            {
                // Rows.Add returns the new index, which is used to fetch the row and tag it with
                // its object.
                DataGridViewRow row = this.gridData.Rows[this.gridData.Rows.Add()];
                row.Tag = obj;
                UpdateRow(row);
            }
        }

        /// <summary>Hidden parameters show only while the toolbar says so.</summary>
        private void UpdateColumns()
        {
            foreach (DataGridViewColumn column in this.gridData.Columns)
                column.Visible = this.toolbuttonShowHiddenParameters.Checked || ((ConfParameter)column.Tag).IsVisible;
        }

        private void UpdateRow(DataGridViewRow row)
        {
            foreach (DataGridViewCell cell in row.Cells)
                cell.Value = DisplayText((ConfObject)row.Tag, (ConfParameter)cell.OwningColumn.Tag);
        }

        /// <summary>The text of a value as the grid shows it (empty where the object's item lacks the parameter).</summary>
        private static string DisplayText(ConfObject obj, ConfParameter parameter)
        {
            // IP and MAC values are shown from their raw value through Convert.ToString; every
            // other type uses the object's own text form.
            if (parameter.Type == ConfParameterType.IP || parameter.Type == ConfParameterType.Mac)
                return Convert.ToString(obj.Values[parameter.Id].GetValue());
            return obj.GetTextValue(parameter.Id);
        }

        private ConfObject RowObject(int row)
        {
            return (ConfObject)this.gridData.Rows[row].Tag;
        }

        private ConfParameter ColumnParameter(int column)
        {
            return (ConfParameter)this.gridData.Columns[column].Tag;
        }

        /// <summary>Whether the object's item has the parameter and the parameter may be edited.</summary>
        private static bool IsEditable(ConfObject obj, ConfParameter parameter)
        {
            // An object of an unknown item (Item null) is never editable. Neither is a parameter
            // its item lacks, which DisplayText shows empty.
            return obj.Item != null && obj.Item.Parameters[parameter.Id] != null && parameter.IsEditable;
        }

        /// <summary>Shows an object again wherever it is shown: its node, its grid row, the workspace.</summary>
        private void RefreshObject(ConfObject obj)
        {
            // Each view is updated in place; the tree is not refilled, so selection and expansion
            // stay.
            TreeNode node = FindObjectNode(obj);
            if (node != null)
                UpdateObjectNode(node);
            // Only the selected object's name shows in the toolbar.
            if (obj == SelectedObject)
                this.toolbuttonItem.Text = obj.Caption;
            foreach (DataGridViewRow row in this.gridData.Rows)
                if (row.Tag == obj)
                    UpdateRow(row);
            // Passing the same template and object again makes the workspace draw the new values.
            if (this.panelWorkspace.Template != null && this.panelWorkspace.Object == obj)
                this.panelWorkspace.SetTemplate(this.panelWorkspace.Template, obj);
            UpdateStatistics();
        }

        /// <summary>The status bar: the configuration's counts and those of the selected section.</summary>
        private void UpdateStatistics()
        {
            // Configuration-wide counts first, then the selected section's counts in the section
            // labels; unknown objects get only a global label.
            Configuration.StatisticsInfo statistics = this.configuration.Statistics;
            this.statuslabelGlobalTotal.Text = statistics.TotalObjectsCount.ToString();
            this.statuslabelGlobalDisabled.Text = statistics.TotalDisabledCount.ToString();
            this.statuslabelGlobalObsoleted.Text = statistics.TotalObsoletedCount.ToString();
            this.statuslabelGlobalUnknown.Text = statistics.TotalUnknownCount.ToString();
            statistics = this.configuration.GetSectionStatistics(SelectedSection);
            this.statuslabelSectionTotal.Text = statistics.TotalObjectsCount.ToString();
            this.statuslabelSectionDisabled.Text = statistics.TotalDisabledCount.ToString();
            this.statuslabelSectionObsoleted.Text = statistics.TotalObsoletedCount.ToString();
        }

        private void UpdateCaption()
        {
            string text;
            // For example, a modified file a.cfg gives "a.cfg*". With no file but a connection,
            // the caption is formatted with the connection text; with neither, the bare caption is
            // used.
            if (!string.IsNullOrEmpty(this.fileName))
                text = Path.GetFileName(this.fileName);
            else if (this.connection != null)
                text = string.Format(Strings.FormTextWithConnection, this.caption, this.connection.Text);
            else
                text = this.caption;
            this.Text = this.isModified ? text + "*" : text;
            // The tooltip shows the full path; it is empty for a device configuration.
            this.ToolTipText = this.fileName;
        }

        private void SetModified()
        {
            // Goes through the property setter, so the caption gains its asterisk.
            this.IsModified = true;
        }

        #endregion

        #region Values

        /// <summary>The reason ConfValue refuses the text for the object's parameter; null when it takes it.</summary>
        private static string CheckValue(ConfObject obj, ConfParameter parameter, string text)
        {
            // A separate ConfValue for the same object and parameter takes the text, so the
            // object's stored value stays untouched during the check.
            ConfValue value = new ConfValue(obj, parameter);
            ConfigurationValidationInfo info = new ConfigurationValidationInfo();
            try
            {
                // A text SetValue cannot parse throws, and any exception counts as invalid.
                value.SetValue(text);
            }
            catch (Exception)
            {
                return Strings.Validation_Invalid;
            }
            // A parsed value can still fail validation, whose state gives the reason.
            return value.Validate(info) ? null : ValidationText(info);
        }

        /// <summary>What a validation found, in words.</summary>
        private static string ValidationText(ConfigurationValidationInfo info)
        {
            switch (info.State)
            {
                case ConfigurationValidationInfo.StateKeyViolation:
                    return Strings.Validation_Key;
                case ConfigurationValidationInfo.StateRangeViolation:
                    // For example, with arguments 0 and 100 the range message is formatted with
                    // those two bounds; with fewer than two, the plain range message is used.
                    if (info.Arguments != null && info.Arguments.Length >= 2)
                        return string.Format(Strings.Validation_Range_Format, info.Arguments[0], info.Arguments[1]);
                    return Strings.Validation_Range;
                case ConfigurationValidationInfo.StateRequired:
                    return Strings.Validation_Required;
                default:
                    return Strings.Validation_Invalid;
            }
        }

        /// <summary>Sets a value as the user typed it; a value ConfValue refuses is kept out and the user told why.</summary>
        private bool SetValue(ConfObject obj, ConfParameter parameter, string text)
        {
            // The check runs on the trial value, so a refused text never reaches the object.
            string error = CheckValue(obj, parameter, text);
            if (error != null)
            {
                MessageBox.Show(this, string.Format(Strings.ValueRefused_Format, parameter.Caption, text, error), Strings.Error, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            // The text the check accepted is now set on the stored value. The window is then
            // marked modified and every view redrawn.
            obj.Values[parameter.Id].SetValue(text);
            SetModified();
            RefreshObject(obj);
            return true;
        }

        /// <summary>Asks for the text of a custom value.</summary>
        private void EditCustomValue(ConfObject obj, ConfParameter parameter)
        {
            // Opens on the value's current text; the new text replaces it only on OK, and only
            // when SetValue accepts it.
            TextBox textbox = new TextBox { Multiline = true, ScrollBars = ScrollBars.Both, Text = obj.Values[parameter.Id].TextValue };
            if (ShowEditor(parameter.Caption, textbox))
                SetValue(obj, parameter, textbox.Text);
        }

        /// <summary>A dialog with the editor above OK and Cancel; true on OK.</summary>
        private bool ShowEditor(string title, Control editor)
        {
            // The form and the editor added to it are disposed on leaving the block.
            using (Form form = new Form())
            {
                Button buttonOK = new Button { Text = Strings.OK, DialogResult = DialogResult.OK };
                Button buttonCancel = new Button { Text = Strings.Cancel, DialogResult = DialogResult.Cancel };
                FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, AutoSize = true };
                // In a right-to-left flow the first control sits rightmost, so Cancel ends up
                // right of OK.
                buttons.Controls.AddRange(new Control[] { buttonCancel, buttonOK });
                editor.Dock = DockStyle.Fill;
                // The editor is added before the buttons. Docking lays out the last added control
                // first, so the bottom panel takes its height and the filled editor gets the rest.
                form.Controls.Add(editor);
                form.Controls.Add(buttons);
                form.Text = title;
                form.ClientSize = new Size(360, 240);
                form.MinimizeBox = form.MaximizeBox = form.ShowInTaskbar = false;
                form.StartPosition = FormStartPosition.CenterParent;
                form.AcceptButton = buttonOK;
                form.CancelButton = buttonCancel;
                return form.ShowDialog(this) == DialogResult.OK;
            }
        }

        private void ShowErrors(string title, List<string> errors)
        {
            // One line per error, all in a single message box.
            MessageBox.Show(this, string.Join(Environment.NewLine, errors.ToArray()), title, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        #endregion

        #region Objects

        /// <summary>The section's first item (by address) for new objects; null for a section without items.</summary>
        private static ConfItem FirstItem(ConfSection section)
        {
            // Returns on the first item of the enumeration, the lowest address. A section without
            // items gives null, which disables Add.
            foreach (ConfItem item in section.ItemsByAddress)
                return item;
            return null;
        }

        /// <summary>Objects came or went: the tree is filled again with the given object selected.</summary>
        private void ObjectsChanged(ConfObject selected)
        {
            // Refilling the tree drops the selection. The given object is selected again; without
            // one, ShowSelection resets the toolbar, grid and status bar.
            SetModified();
            FillTree();
            if (selected != null)
                SelectObject(selected);
            else
                ShowSelection();
        }

        /// <summary>An object moved within its section: the tree takes its new order.</summary>
        private void ObjectMoved(ConfObject obj)
        {
            SetModified();
            // The sorter orders object nodes by index, so Sort moves the node into its new place
            // without refilling the tree.
            this.treeviewConfig.Sort();
            SelectObject(obj);
            FillGrid();
        }

        /// <summary>Moves an object within its section to where another one is.</summary>
        private void MoveObject(ConfObject obj, ConfObject target)
        {
            // Objects of an unknown item are listed under the unknown section id.
            List<ConfObject> objects = this.configuration.ObjectsBySection(obj.IsOK ? obj.Item.Section.Id : Configuration.UnknownSectionId);
            int to = objects.IndexOf(target);
            // Moves one step at a time towards the target's index; Math.Sign gives -1 upwards and
            // 1 downwards. For example, an object at index 4 dropped on one at index 1 moves up
            // three times. The loop also ends as soon as the configuration refuses a move.
            while (objects.IndexOf(obj) != to && this.configuration.MoveSectionObject(obj, Math.Sign(to - objects.IndexOf(obj))))
            {
            }
            ObjectMoved(obj);
        }

        /// <summary>Appends the objects of configuration files (of this definition) chosen in the dialog, opened in the given folder where there is one.</summary>
        private void AppendFiles(string initialDirectory)
        {
            // Only configuration files are offered, or all files.
            this.dialogOpenFile.Filter = Evrivik.Utils.CreateDialogFilter(Strings.Configurations, "*" + FileExtension, true, true);
            // A folder that does not exist, or null from plain Append, leaves the dialog where it
            // was.
            if (Directory.Exists(initialDirectory))
                this.dialogOpenFile.InitialDirectory = initialDirectory;
            if (this.dialogOpenFile.ShowDialog(this) != DialogResult.OK)
                return;
            try
            {
                // Each chosen file is appended under this window's definition. An exception stops
                // at that file, and files appended before it stay.
                foreach (string name in this.dialogOpenFile.FileNames)
                    this.configuration.Append(new BinaryBuffer(File.ReadAllBytes(name)), this.configuration.Definition, true);
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, Strings.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            // The tree is refilled after an error too, so it shows whatever was appended.
            ObjectsChanged(null);
        }

        /// <summary>Where an object of the device's configuration is the same as one of this: by Id, or else by its place in the section.</summary>
        private ConfObject FindSameObject(Configuration device, ConfObject obj)
        {
            // Needs an object with an item: the read-from-device menu is enabled only for such
            // objects.
            int sectionId = obj.Item.Section.Id;
            if (obj.HasId)
                return device.FindObject(sectionId, obj.Id);
            List<ConfObject> objects = device.ObjectsBySection(sectionId);
            // Without an Id, position decides. For example, the third object of the section here
            // (index 2) is matched with the device's third object of that section, or with null if
            // the device has two or fewer.
            int index = this.configuration.ObjectsBySection(sectionId).IndexOf(obj);
            return objects != null && index < objects.Count ? objects[index] : null;
        }

        /// <summary>The value holding the bit of a transfer among a data point's transfer masks; null past the last mask.</summary>
        private static ConfValue TransferMask(ConfObject dataPoint, uint transferId, out int bit)
        {
            // Transfer Ids start at 1, so bits start at 0.
            bit = (int)transferId - 1;
            // Masks are walked in the order the section returns them, each covering AlignedSize *
            // 8 bits. For example, with 2-byte masks, transfer Id 20 gives bit 19. The first mask
            // covers bits 0 to 15, so 16 is taken off, and the second mask comes back with bit 3.
            foreach (ConfParameter parameter in dataPoint.Item.Section.GetParametersByNamePrefix(TransferMaskPrefix))
            {
                if (bit < parameter.AlignedSize * 8)
                    return dataPoint.Values[parameter.Id];
                bit -= parameter.AlignedSize * 8;
            }
            // A transfer Id beyond every mask's bits has no place in this data point.
            return null;
        }

        private bool IsDataPoint(ConfObject obj)
        {
            // A data point is an object of a known item in the section at the data points address.
            return obj != null && obj.IsOK && obj.Item.Section.Address == Eldarix.SectionDatapointsAddress;
        }

        #endregion

        #region Templates

        /// <summary>
        /// The template libraries of items (system ones before the personal separator, personal
        /// ones at the end); the one the configuration names is chosen.
        /// </summary>
        private void FillTemplatesMenu()
        {
            // The menu is still filled when templates are off, but the button stays disabled.
            this.buttonTemplates.Enabled = this.useTemplates;
            this.menuitemTemplateNone.Checked = true;
            // Libraries from the system folder are tagged with the personal separator, personal
            // ones with null; the loop below reads that Tag back as the place to insert.
            this.templatesManager.AddDirectory(DeviceTemplates.SystemFolder, this.toolseparatorPersonalTemplates);
            this.templatesManager.AddDirectory(DeviceTemplates.PersonalFolder, null);
            foreach (ConfigurationTemplateListInformation information in this.templatesManager[ConfigurationTemplateListType.Items])
            {
                ToolStripMenuItem item = new ToolStripMenuItem(information.Caption, null, ConfigurationTemplate_Click);
                item.Tag = information;
                ToolStripItem before = (ToolStripItem)information.Tag;
                // Inserted before the separator when there is one, else appended after all items.
                this.buttonTemplates.DropDownItems.Insert(before != null ? this.buttonTemplates.DropDownItems.IndexOf(before) : this.buttonTemplates.DropDownItems.Count, item);
                // PerformClick runs ConfigurationTemplate_Click, which loads the library and ticks
                // it; None stays ticked when no Guid matches.
                if (this.useTemplates && information.Guid == this.configuration.ConfigurationTemplateGuid)
                    item.PerformClick();
            }
        }

        /// <summary>The workspace shows the selected object where the chosen library has a template for its item, else the grid shows.</summary>
        private void ShowTemplate()
        {
            ConfObject obj = SelectedObject;
            ConfigurationTemplate template = null;
            // Templates are looked up by the definition's type, the section address and the item
            // address; unknown objects get none.
            if (this.templateList != null && obj != null && obj.IsOK)
                template = this.templateList[this.configuration.Definition.Type, obj.Item.Section.Address, obj.Item.Address];
            // The workspace is handed this configuration only when it does not hold it already.
            if (this.panelWorkspace.Configuration != this.configuration)
                this.panelWorkspace.SetConfigurations(this.configuration);
            // With no template, the workspace is cleared of its object as well.
            this.panelWorkspace.SetTemplate(template, template != null ? obj : null);
            // Exactly one of the template panel and the grid is visible.
            this.panelConfiguration.Visible = template != null;
            this.gridData.Visible = template == null;
        }

        #endregion

        #region Device

        private bool IsOnline
        {
            // Online means a connection is chosen and in the Connected state.
            get { return this.connection != null && this.connection.State == ConnectionState.Connected; }
        }

        /// <summary>The IOA the configuration is written to: the one it was read from, or for a file the one its definition's kind names.</summary>
        private uint ServiceIOA
        {
            get
            {
                // A configuration read from a device writes back to the same IOA. The EEPROM IOA
                // can only come this way: for a file, the switch gives users, calibration or
                // configuration.
                if (this.ioa != 0)
                    return this.ioa;
                switch (this.configuration.Definition.ConfType)
                {
                    case ConfDefinition.TypeUsers:
                        return PacketL7.IOA_Users;
                    case ConfDefinition.TypeCalibration:
                        return PacketL7.IOA_Calibration;
                    default:
                        return PacketL7.IOA_Configuration;
                }
            }
        }

        /// <summary>Whether the access right lets this binary be written (users and calibration need more than a configuration, EEPROM most).</summary>
        private bool HasWriteRight(AccessRight right)
        {
            // For example, a users binary needs HasUsersWrite; any IOA not listed falls back to
            // the configuration write right.
            switch (ServiceIOA)
            {
                case PacketL7.IOA_Users:
                    return AccessRightsChecker.HasUsersWrite(right);
                case PacketL7.IOA_Calibration:
                    return AccessRightsChecker.HasCalibrationWrite(right);
                case PacketL7.IOA_EEPROMBinary:
                    return AccessRightsChecker.HasEEPROMEdit(right);
                default:
                    return AccessRightsChecker.HasConfigurationWrite(right);
            }
        }

        /// <summary>Whether there is an online connection that may be written to; the user is told otherwise.</summary>
        private bool CheckWriteConnection()
        {
            // A missing connection is reported before a missing right.
            string message = null;
            if (!IsOnline)
                message = Strings.MessageNoConnection;
            else if (!HasWriteRight(ActiveConnectionsForm.Instance.GetAccessRight(this.connection).AccessRight))
                message = Strings.MessageNoAccessRight;
            if (message != null)
                MessageBox.Show(this, message, Strings.Warning, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return message == null;
        }

        /// <summary>Runs an action on the connection; completed runs on the window's thread (the connection's events come from its own).</summary>
        private void RunDeviceAction(EvrivikAction action, MethodInvoker<EvrivikAction> completed)
        {
            // Every device operation of this window goes through here.
            ActiveConnectionsForm.RunAction(this, action, completed);
        }

        private void ShowActionResult(EvrivikAction action)
        {
            // The action's caption names it in both the success and the failure message.
            if (action.State == ActionState.CompletedOK)
                MessageBox.Show(this, string.Format(Strings.ActionDone_Format, action.Caption), Strings.OK, MessageBoxButtons.OK, MessageBoxIcon.Information);
            else
                MessageBox.Show(this, string.Format(Strings.ActionFailed_Format, action.Caption, action.ErrorMessage), Strings.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>A command about the selected object (its Id) to the device.</summary>
        private void RunCommand(uint commandIOA, string caption)
        {
            // Sends the selected object's Id; the menu enables this only for a transfer object
            // with an Id while online.
            EvrivikAction action = this.connection.SetCounterData(true, commandIOA, SelectedObject.Id);
            action.Caption = caption;
            RunDeviceAction(action, ShowActionResult);
        }

        /// <summary>The device's configuration came: the object takes the values of the same object there.</summary>
        private void ReadObjectCompleted(EvrivikAction action, ConfObject obj)
        {
            // A failed read only reports the failure and changes nothing.
            if (action.State != ActionState.CompletedOK)
            {
                ShowActionResult(action);
                return;
            }
            // The device's binary is parsed into a fresh Configuration of this definition, leaving
            // this one as it is until a match is found.
            Configuration device = new Configuration(this.configuration.Definition);
            byte[] binary = action.Data;
            device.FromBinary(binary, 0, binary.Length);
            ConfObject read = FindSameObject(device, obj);
            // Refused when no matching object exists or it is of another item, since the values
            // would not line up.
            if (read == null || read.Item != obj.Item)
            {
                MessageBox.Show(this, string.Format(Strings.MessageObjectNotOnDevice_Format, obj.Caption), Strings.Warning, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            // Only the parameters of the object's item are copied, by Id, as raw values.
            foreach (ConfParameter parameter in obj.Item.OrderedParameters)
                obj.Values[parameter.Id].SetValue(read.Values[parameter.Id].GetValue());
            // Activity changes the counts, so statistics are recomputed before the redraw.
            obj.IsActive = read.IsActive;
            this.configuration.RefreshStatistics();
            SetModified();
            RefreshObject(obj);
        }

        #endregion

        #region ISaveableForm, IDeviceSaveableForm

        public string FileName
        {
            get { return this.fileName; }
            // Each change of the name or the flag rebuilds the caption.
            private set
            {
                this.fileName = value;
                UpdateCaption();
            }
        }

        public bool IsModified
        {
            get { return this.isModified; }
            private set
            {
                this.isModified = value;
                UpdateCaption();
            }
        }

        public bool AlwaysAllowSave
        {
            get { return false; }
        }

        public void Save()
        {
            SaveAs(this.fileName);
        }

        public void SaveAs(string filename)
        {
            try
            {
                // Written before any state changes. A failed write leaves the file name and the
                // modified flag as they were, which the close handler relies on to keep the window
                // open.
                File.WriteAllBytes(filename, this.configuration.ToBinary());
            }
            catch (Exception)
            {
                MessageBox.Show(this, string.Format(Strings.ErrorFileSave, filename), Strings.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            // The field is cleared directly and the FileName setter then updates the caption once,
            // without the asterisk.
            this.isModified = false;
            FileName = filename;
        }

        public void SetSaveDialog(SaveFileDialog dialog)
        {
            dialog.Title = Strings.SaveConfiguration;
            dialog.OverwritePrompt = true;
            dialog.FileName = this.fileName;
            dialog.Filter = Evrivik.Utils.CreateDialogFilter(Strings.Configurations, "*" + FileExtension, true, true);
        }

        /// <summary>Whether File > Save to device can write: an online connection with the right to write this binary.</summary>
        public bool IsDeviceSaveable
        {
            // Asked of the window; the same checks run again when DeviceSave writes.
            get { return IsOnline && HasWriteRight(ActiveConnectionsForm.Instance.GetAccessRight(this.connection).AccessRight); }
        }

        public void DeviceSave()
        {
            // Same path as the toolbar's write button, with its checks.
            toolbuttonWriteConfiguration_Click(this, EventArgs.Empty);
        }

        #endregion

        #region Dock settings

        protected override string GetPersistString()
        {
            // Stored before the base builds the persist string from DockSettings; empty for a
            // device configuration.
            this.DockSettings.SetString("Source", DockSettingsParamFileName, this.FileName);
            return base.GetPersistString();
        }

        /// <summary>Opens the file again; a configuration read from a device has nothing to restore.</summary>
        public override bool LoadSettings(Settings settings)
        {
            string name = settings.GetString("Source", DockSettingsParamFileName, string.Empty);
            // A device configuration (no name) or a file that no longer exists gives false, so the
            // window is not reopened.
            if (string.IsNullOrEmpty(name) || !File.Exists(name))
                return false;
            try
            {
                // Any load error also gives false.
                LoadFile(name);
            }
            catch (Exception)
            {
                return false;
            }
            return base.LoadSettings(settings);
        }

        #endregion

        #region Form

        private void ConfigurationForm_Load(object sender, EventArgs e)
        {
            // The menu is filled before the first node is selected, so that first selection
            // already shows the library's template.
            FillTemplatesMenu();
            if (this.treeviewConfig.Nodes.Count > 0)
                this.treeviewConfig.SelectedNode = this.treeviewConfig.Nodes[0];
        }

        /// <summary>A modified configuration is saved (to a file), dropped or kept open, as the user says.</summary>
        private void ConfigurationForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (!this.IsModified)
                return;
            // The trailing asterisk is trimmed from the title used in the question.
            DialogResult answer = MessageBox.Show(this, string.Format(Strings.QuestionSaveConfiguration_Format, this.Text.TrimEnd('*')), Strings.Question, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
            if (answer == DialogResult.Yes)
            {
                // Without a file name the user picks one; cancelling that dialog leaves IsModified
                // set.
                if (string.IsNullOrEmpty(this.fileName))
                {
                    SetSaveDialog(this.dialogSaveFile);
                    if (this.dialogSaveFile.ShowDialog(this) == DialogResult.OK)
                        SaveAs(this.dialogSaveFile.FileName);
                }
                else
                    Save();
            }
            // The window stays open on Cancel, and on Yes while still modified, that is when the
            // save dialog was cancelled or writing failed.
            e.Cancel = answer == DialogResult.Cancel || (answer == DialogResult.Yes && this.IsModified);
        }

        #endregion

        #region Tree menu

        private void menuConfig_Opening(object sender, CancelEventArgs e)
        {
            ConfObject obj = SelectedObject;
            ConfSection section = SelectedSection;
            // Transfer commands need an online transfer object with an Id.
            bool transfer = obj != null && obj.IsOK && obj.Item.Section.Address == Eldarix.SectionTransfersAddress && obj.HasId;
            // Add needs a selected section that has at least one item.
            this.menuitemAdd.Enabled = section != null && FirstItem(section) != null;
            this.menuitemClone.Enabled = this.menuitemDelete.Enabled = obj != null;
            this.menuitemExport.Enabled = obj != null || section != null;
            // inporMenuItem needs a data points section in the definition.
            this.inporMenuItem.Enabled = this.configuration.Definition.SectionsByAddress[Eldarix.SectionDatapointsAddress] != null;
            this.menuitemReadDevice.Enabled = obj != null && obj.IsOK && this.IsOnline;
            this.menuitemActivateTransfer.Enabled = this.menuitemCancelTransfer.Enabled = transfer && this.IsOnline;
            // Editing transfers needs a data point whose section has at least one transfer-mask
            // parameter.
            this.menuitemEditTransfers.Enabled = IsDataPoint(obj) && obj.Item.Section.GetParametersByNamePrefix(TransferMaskPrefix).Count > 0;
            this.activateDeactivateDP.Enabled = IsDataPoint(obj);
            // Converting an object to another item is none of this window's jobs.
            this.menuitemConvert.Enabled = false;
        }

        /// <summary>A new object of the selected object's item, or of the selected section's first item, with the item's defaults.</summary>
        private void menuitemAdd_Click(object sender, EventArgs e)
        {
            ConfObject selected = SelectedObject;
            ConfSection section = SelectedSection;
            // A selected object with an item gives that item. Otherwise a selected section gives
            // its first item. An unknown object or the unknown node gives nothing.
            ConfItem item = selected != null && selected.IsOK ? selected.Item : section != null ? FirstItem(section) : null;
            // AddObject returns the new object, which ObjectsChanged selects.
            if (item != null)
                ObjectsChanged(this.configuration.AddObject(item.Id));
        }

        /// <summary>Appends a configuration file from the system templates folder.</summary>
        private void menuitemAppendTemplate_Click(object sender, EventArgs e)
        {
            // Opens the dialog in the system templates folder.
            AppendFiles(DeviceTemplates.SystemFolder);
        }

        private void menuitemAppend_Click(object sender, EventArgs e)
        {
            AppendFiles(null);
        }

        private void menuitemClone_Click(object sender, EventArgs e)
        {
            // Clone returns the copy, which becomes the selection.
            ObjectsChanged(SelectedObject.Clone());
        }

        /// <summary>Saves the selected object, or the objects of the selected section, as a configuration file.</summary>
        private void menuitemExport_Click(object sender, EventArgs e)
        {
            ConfObject selected = SelectedObject;
            // With a section node selected, every object of the section is exported.
            // ObjectsBySection may give null, which writes an export with no objects.
            List<ConfObject> objects = selected != null ? new List<ConfObject> { selected } : this.configuration.ObjectsBySection(SelectedSection.Id);
            SetSaveDialog(this.dialogSaveFile);
            // Cleared so the dialog does not suggest this window's own file.
            this.dialogSaveFile.FileName = string.Empty;
            if (this.dialogSaveFile.ShowDialog(this) != DialogResult.OK)
                return;
            // A new configuration of the same definition receives clones of the objects, so the
            // export carries nothing else.
            Configuration export = new Configuration(this.configuration.Definition);
            if (objects != null)
                foreach (ConfObject obj in objects)
                    obj.Clone(export, false);
            try
            {
                File.WriteAllBytes(this.dialogSaveFile.FileName, export.ToBinary());
            }
            catch (Exception)
            {
                MessageBox.Show(this, string.Format(Strings.ErrorFileSave, this.dialogSaveFile.FileName), Strings.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// New data points from a text file: tab-separated, the first line the parameters (captions
        /// or names, as the grid copies them with headers), each further line one data point.
        /// </summary>
        private void inportToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.ImportDataPoints_OpenFileDialog.Filter = Evrivik.Utils.CreateDialogFilter(Strings.TextFiles, "*.txt", true, true);
            this.ImportDataPoints_OpenFileDialog.FileName = string.Empty;
            if (this.ImportDataPoints_OpenFileDialog.ShowDialog(this) != DialogResult.OK)
                return;
            // Every new object takes the first item of the data points section.
            ConfItem item = FirstItem(this.configuration.Definition.SectionsByAddress[Eldarix.SectionDatapointsAddress]);
            string[] lines = File.ReadAllLines(this.ImportDataPoints_OpenFileDialog.FileName);
            // An empty file gives no headers and no lines to add.
            string[] headers = lines.Length > 0 ? lines[0].Split('\t') : new string[0];
            List<string> errors = new List<string>();
            ConfObject last = null;
            for (int i = 1; i < lines.Length; i++)
            {
                if (lines[i].Trim().Length == 0)
                    continue;
                string[] cells = lines[i].Split('\t');
                // Each non-blank line adds an object, even when some of its cells are refused;
                // those parameters keep the value the new object was created with.
                last = this.configuration.AddObject(item.Id);
                // Cells past the last header are ignored. A header matches a parameter by exact
                // caption or by name ignoring case; a header that matches several parameters sets
                // each of them.
                for (int c = 0; c < cells.Length && c < headers.Length; c++)
                    foreach (ConfParameter parameter in item.OrderedParameters)
                        if (parameter.Caption == headers[c] || string.Equals(parameter.Name, headers[c], StringComparison.OrdinalIgnoreCase))
                        {
                            string error = CheckValue(last, parameter, cells[c]);
                            if (error == null)
                                last.Values[parameter.Id].SetValue(cells[c]);
                            else
                                errors.Add(string.Format(Strings.ImportError_Format, i + 1, parameter.Caption, error));
                        }
            }
            // The last added object is selected; when none was added, ObjectsChanged gets null.
            ObjectsChanged(last);
            if (errors.Count > 0)
                ShowErrors(this.inporMenuItem.Text, errors);
        }

        private void menuitemDelete_Click(object sender, EventArgs e)
        {
            // Enabled only with an object selected.
            this.configuration.RemoveObject(SelectedObject);
            ObjectsChanged(null);
        }

        /// <summary>Validates every active object and lists what is wrong.</summary>
        private void menuitemValidate_Click(object sender, EventArgs e)
        {
            List<string> errors = new List<string>();
            foreach (ConfObject obj in this.configuration.Objects)
            {
                ConfigurationValidationInfo info = new ConfigurationValidationInfo();
                // Inactive objects are skipped; the info names the failing parameter where it has
                // one.
                if (obj.IsActive && !obj.Validate(info))
                    errors.Add(string.Format(Strings.ValidationError_Format, obj.Caption, info.Parameter != null ? info.Parameter.Caption : string.Empty, ValidationText(info)));
            }
            if (errors.Count > 0)
                ShowErrors(this.menuitemValidate.Text, errors);
            else
                MessageBox.Show(this, Strings.MessageConfigurationValid, this.menuitemValidate.Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>Reads the configuration from the device and takes the selected object's values from it.</summary>
        private void menuitemReadDevice_Click(object sender, EventArgs e)
        {
            // The object is captured now, so a selection change during the read does not redirect
            // the values.
            ConfObject obj = SelectedObject;
            // Reads the whole service binary this window writes to.
            EvrivikAction action = this.connection.CreateReadServiceBinaryAction(ServiceIOA, null);
            action.Caption = this.menuitemReadDevice.Text;
            RunDeviceAction(action, delegate(EvrivikAction done) { ReadObjectCompleted(done, obj); });
        }

        private void menuitemActivateTransfer_Click(object sender, EventArgs e)
        {
            RunCommand(PacketL7.IOA_ActivateTransfer, this.menuitemActivateTransfer.Text);
        }

        private void menuitemCancelTransfer_Click(object sender, EventArgs e)
        {
            RunCommand(PacketL7.IOA_CancelTransfer, this.menuitemCancelTransfer.Text);
        }

        /// <summary>Chooses the transfers of the selected data point (the bits of its transfer masks).</summary>
        private void menuitemEditTransfers_Click(object sender, EventArgs e)
        {
            ConfObject dataPoint = SelectedObject;
            // Without transfers the list is empty, and so is the dialog.
            List<ConfObject> transfers = this.configuration.ObjectsBySectionAddress(Eldarix.SectionTransfersAddress) ?? new List<ConfObject>();
            CheckedListBox list = new CheckedListBox { CheckOnClick = true, IntegralHeight = false };
            int bit = 0;
            foreach (ConfObject transfer in transfers)
            {
                // Each transfer's box starts checked when its bit is set in the data point's
                // masks. A transfer without an Id, or beyond the last mask, starts unchecked. For
                // example, bit 3 is set when the mask AND 8 is non-zero.
                ConfValue mask = transfer.HasId ? TransferMask(dataPoint, transfer.Id, out bit) : null;
                list.Items.Add(transfer.Caption, mask != null && (mask.ULongValue & (1UL << bit)) != 0);
            }
            if (!ShowEditor(this.menuitemEditTransfers.Text, list))
                return;
            // List index i is transfers[i], since items were added in that order. Only transfers
            // with a mask are written: their bit is set when checked and cleared otherwise, and
            // other bits stay.
            for (int i = 0; i < transfers.Count; i++)
            {
                ConfValue mask = transfers[i].HasId ? TransferMask(dataPoint, transfers[i].Id, out bit) : null;
                if (mask != null)
                    mask.ULongValue = list.GetItemChecked(i) ? mask.ULongValue | (1UL << bit) : mask.ULongValue & ~(1UL << bit);
            }
            // The masks are values of the data point, so its node and row are redrawn.
            SetModified();
            RefreshObject(dataPoint);
        }

        private void activateDeactivateDP_Click(object sender, EventArgs e)
        {
            ConfObject dataPoint = SelectedObject;
            // Flips the data point between active and inactive, which changes the counts.
            dataPoint.IsActive = !dataPoint.IsActive;
            this.configuration.RefreshStatistics();
            SetModified();
            RefreshObject(dataPoint);
        }

        #endregion

        #region Grid menu

        /// <summary>Puts the selected cells on the clipboard.</summary>
        private void CopyCells(DataGridViewClipboardCopyMode mode)
        {
            // The mode decides whether header texts are copied; it is set again for each copy.
            this.gridData.ClipboardCopyMode = mode;
            DataObject data = this.gridData.GetClipboardContent();
            // Null when no cells are selected; true keeps the data after the program exits.
            if (data != null)
                Clipboard.SetDataObject(data, true);
        }

        private void menuitemCopySelected_Click(object sender, EventArgs e)
        {
            CopyCells(DataGridViewClipboardCopyMode.EnableWithoutHeaderText);
        }

        private void menuitemCopySelectedHeaders_Click(object sender, EventArgs e)
        {
            CopyCells(DataGridViewClipboardCopyMode.EnableAlwaysIncludeHeaderText);
        }

        /// <summary>Copies the selected cells with each IPv4 address turned into its number and each number into its address.</summary>
        private void convertIPToolStripMenuItem_Click(object sender, EventArgs e)
        {
            List<DataGridViewCell> cells = new List<DataGridViewCell>();
            foreach (DataGridViewCell cell in this.gridData.SelectedCells)
                cells.Add(cell);
            // SelectedCells has no set order, so cells are sorted by row, then by column.
            cells.Sort((a, b) => a.RowIndex != b.RowIndex ? a.RowIndex.CompareTo(b.RowIndex) : a.ColumnIndex.CompareTo(b.ColumnIndex));
            StringBuilder text = new StringBuilder();
            for (int i = 0; i < cells.Count; i++)
            {
                // A tab separates cells of one row and a line break starts each new row, so the
                // text pastes as a table.
                if (i > 0)
                    text.Append(cells[i].RowIndex != cells[i - 1].RowIndex ? Environment.NewLine : "\t");
                string value = Convert.ToString(cells[i].Value);
                uint number;
                IPAddress address;
                // A whole number that fits a uint becomes an address text, and an IPv4 address
                // text becomes its number. IPv6 and any other text is copied unchanged.
                if (uint.TryParse(value, out number))
                    value = Evrivik.Utils.IPv4ToString(number);
                else if (IPAddress.TryParse(value, out address) && address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                    value = Evrivik.Utils.StringToIPv4UInt(value).ToString();
                text.Append(value);
            }
            // Nothing selected leaves the clipboard as it was.
            if (text.Length > 0)
                Clipboard.SetDataObject(text.ToString(), true);
        }

        /// <summary>The selected cells take their item's default values again.</summary>
        private void menuitemDeleteCells_Click(object sender, EventArgs e)
        {
            foreach (DataGridViewCell cell in this.gridData.SelectedCells)
            {
                ConfObject obj = RowObject(cell.RowIndex);
                ConfParameter parameter = ColumnParameter(cell.ColumnIndex);
                // Uneditable cells are skipped. The loop stops at the first default the check
                // refuses, so at most one message shows.
                if (IsEditable(obj, parameter) && !SetValue(obj, parameter, obj.Item.DefaultValues[parameter.Id]))
                    break;
            }
        }

        #endregion

        #region Workspace

        private void panelWorkspace_CustomValueNeeded(object sender, CustomValueEventArgs e)
        {
            // The workspace draws a custom value from its stored text.
            e.Value = e.Object.Values[e.Parameter.Id].TextValue;
        }

        private void panelWorkspace_CustomValueEdit(object sender, CustomValueEventArgs e)
        {
            // Custom values use the same dialog as a double click in the grid.
            EditCustomValue(e.Object, e.Parameter);
        }

        /// <summary>The workspace set a value: the grid and the tree show it.</summary>
        private void panelWorkspace_ValueChanged(object sender, ConfValueEventArgs e)
        {
            // The workspace has already set the value; counts, flag and views follow.
            this.configuration.RefreshStatistics();
            SetModified();
            RefreshObject(e.Object);
        }

        private void panelWorkspace_ImageNeeded(object sender, ImageNeededEventArgs e)
        {
            // Images come from the same list the tree's icons use.
            e.Image = Globals.ImlData.GetImage(e.ImageId);
        }

        #endregion

        #region Grid

        private void gridData_CellBeginEdit(object sender, DataGridViewCellCancelEventArgs e)
        {
            // Editing starts only where IsEditable holds.
            e.Cancel = !IsEditable(RowObject(e.RowIndex), ColumnParameter(e.ColumnIndex));
        }

        /// <summary>The typed text goes to the value; a text ConfValue refuses leaves the value as it was.</summary>
        private void gridData_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            ConfObject obj = RowObject(e.RowIndex);
            ConfParameter parameter = ColumnParameter(e.ColumnIndex);
            string text = Convert.ToString(this.gridData[e.ColumnIndex, e.RowIndex].Value);
            // An unchanged text is not set, so the window is not marked modified. In that case, or
            // when SetValue refuses, the row is rewritten from the stored values, which drops the
            // typed text.
            if (text == DisplayText(obj, parameter) || !SetValue(obj, parameter, text))
                UpdateRow(this.gridData.Rows[e.RowIndex]);
        }

        /// <summary>Values that cannot be edited, and those of inactive objects, are grey.</summary>
        private void gridData_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            // Header cells have index -1.
            if (e.RowIndex < 0 || e.ColumnIndex < 0)
                return;
            ConfObject obj = RowObject(e.RowIndex);
            if (!obj.IsActive || !IsEditable(obj, ColumnParameter(e.ColumnIndex)))
                e.CellStyle.ForeColor = SystemColors.GrayText;
        }

        /// <summary>A custom value is edited in a dialog of its own.</summary>
        private void gridData_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex < 0 || e.ColumnIndex < 0)
                return;
            ConfObject obj = RowObject(e.RowIndex);
            ConfParameter parameter = ColumnParameter(e.ColumnIndex);
            // Only custom parameters open the dialog; others are edited in the cell.
            if (parameter.Type == ConfParameterType.Custom && IsEditable(obj, parameter))
                EditCustomValue(obj, parameter);
        }

        /// <summary>A right click selects the cell under the mouse (unless it is selected), so the grid menu acts on it.</summary>
        private void gridData_CellMouseDown(object sender, DataGridViewCellMouseEventArgs e)
        {
            // A click on a cell that is already selected keeps a multi-cell selection for the
            // menu.
            if (e.Button == MouseButtons.Right && e.RowIndex >= 0 && e.ColumnIndex >= 0 && !this.gridData[e.ColumnIndex, e.RowIndex].Selected)
                this.gridData.CurrentCell = this.gridData[e.ColumnIndex, e.RowIndex];
        }

        // The grid's own text cells serve the rest: nothing to add on a click, in painting, on a
        // width change or when its text box shows.
        private void gridData_CellContentClick(object sender, DataGridViewCellEventArgs e) { }
        private void gridData_CellMouseClick(object sender, DataGridViewCellMouseEventArgs e) { }
        private void gridData_CellPainting(object sender, DataGridViewCellPaintingEventArgs e) { }
        private void gridData_ColumnWidthChanged(object sender, DataGridViewColumnEventArgs e) { }
        private void gridData_EditingControlShowing(object sender, DataGridViewEditingControlShowingEventArgs e) { }

        /// <summary>The cells hold text only: a formatting error is not worth a dialog.</summary>
        private void gridData_DataError(object sender, DataGridViewDataErrorEventArgs e)
        {
            // Keeps the grid from raising the error.
            e.ThrowException = false;
        }

        #endregion

        #region Tree

        /// <summary>Only an object named by one parameter can be renamed.</summary>
        private void treeviewConfig_BeforeLabelEdit(object sender, NodeLabelEditEventArgs e)
        {
            ConfObject obj = e.Node.Tag as ConfObject;
            // Labels can be edited only on object nodes whose CaptionEdit holds.
            e.CancelEdit = obj == null || !obj.CaptionEdit;
        }

        /// <summary>The new name goes to the caption parameter; the node shows what the object took.</summary>
        private void treeviewConfig_AfterLabelEdit(object sender, NodeLabelEditEventArgs e)
        {
            // The tree never keeps the typed label itself. SetValue's RefreshObject rewrites the
            // node text from the object's caption, and a refused name leaves the old one.
            e.CancelEdit = true;
            // Label is null when the edit was cancelled.
            if (e.Label != null)
            {
                ConfObject obj = (ConfObject)e.Node.Tag;
                // The first caption parameter takes the new name.
                SetValue(obj, obj.Item.CaptionParameters[0], e.Label);
            }
        }

        private void treeviewConfig_ItemDrag(object sender, ItemDragEventArgs e)
        {
            TreeNode node = (TreeNode)e.Item;
            // Only object nodes can be dragged, and only with the left button.
            if (e.Button == MouseButtons.Left && node.Tag is ConfObject)
                this.treeviewConfig.DoDragDrop(node, DragDropEffects.Move);
        }

        /// <summary>The object node dragged, where it is dropped on another object of its section; null otherwise.</summary>
        private TreeNode DropTarget(DragEventArgs e, out TreeNode dragged)
        {
            dragged = e.Data.GetData(typeof(TreeNode)) as TreeNode;
            // The drag position comes in screen coordinates.
            TreeNode target = this.treeviewConfig.GetNodeAt(this.treeviewConfig.PointToClient(new Point(e.X, e.Y)));
            // Refused when nothing is dragged or nothing is under the mouse, when the node is
            // dropped on itself or on a node of another parent, or on a node that is not an
            // object. A shared parent means a shared section.
            if (dragged == null || target == null || target == dragged || target.Parent != dragged.Parent || !(target.Tag is ConfObject))
                return null;
            return target;
        }

        private void treeviewConfig_DragOver(object sender, DragEventArgs e)
        {
            TreeNode dragged;
            // The cursor shows Move only over a valid target.
            e.Effect = DropTarget(e, out dragged) != null ? DragDropEffects.Move : DragDropEffects.None;
        }

        /// <summary>An object dropped on another of its section takes its place.</summary>
        private void treeviewConfig_DragDrop(object sender, DragEventArgs e)
        {
            TreeNode dragged;
            TreeNode target = DropTarget(e, out dragged);
            // The drop is checked again, as DragOver's answer may be stale.
            if (target != null)
                MoveObject((ConfObject)dragged.Tag, (ConfObject)target.Tag);
        }

        private void treeviewConfig_AfterSelect(object sender, TreeViewEventArgs e)
        {
            ShowSelection();
        }

        /// <summary>The toolbar, the grid, the template view and the status bar show the selected node.</summary>
        private void ShowSelection()
        {
            ConfSection section = SelectedSection;
            ConfObject obj = SelectedObject;
            // An unknown object shows no section.
            this.toolbuttonSection.Text = section != null ? section.Caption : string.Empty;
            this.toolbuttonItem.Text = obj != null ? obj.Caption : string.Empty;
            // The grid is filled first, then ShowTemplate chooses between the grid and the
            // workspace.
            FillGrid();
            ShowTemplate();
            UpdateStatistics();
        }

        // A double click only opens or closes a node, as the tree does by itself.
        private void treeviewConfig_MouseDoubleClick(object sender, MouseEventArgs e) { }

        /// <summary>A right click selects the node under the mouse, so the tree menu acts on it.</summary>
        private void treeviewConfig_MouseDown(object sender, MouseEventArgs e)
        {
            TreeNode node = this.treeviewConfig.GetNodeAt(e.Location);
            // Any node under the mouse, section or object, is selected.
            if (e.Button == MouseButtons.Right && node != null)
                this.treeviewConfig.SelectedNode = node;
        }

        #endregion

        #region Toolbar

        /// <summary>Writes the configuration to the chosen connection, where it was read from (its service binary).</summary>
        private void toolbuttonWriteConfiguration_Click(object sender, EventArgs e)
        {
            // Stops with a message when offline or without the right for this binary.
            if (!CheckWriteConnection())
                return;
            // The connection and binary are captured, so the completion keeps the binary for the
            // connection actually written, even if another connection is chosen meanwhile.
            Connection connection = this.connection;
            byte[] binary = this.configuration.ToBinary();
            // The empty string passes no file path; the template write below passes one.
            EvrivikAction action = connection.CreateWriteServiceBinaryAction(ServiceIOA, string.Empty, binary);
            action.Caption = this.toolmenuitemWriteConfiguration.Text;
            RunDeviceAction(action, delegate(EvrivikAction written)
            {
                // The connection's menus take what the device holds now.
                if (written.State == ActionState.CompletedOK)
                    ActiveConnectionsForm.Instance.KeepServiceBinary(connection, ServiceIOA, binary);
                // The result is shown whether the write succeeded or not.
                ShowActionResult(written);
            });
        }

        /// <summary>
        /// Writes the chosen template library to the device's template file, after a header that
        /// names it (its Guid and the MD5 hash of the library file).
        /// </summary>
        private void toolmenuitemWriteConfigurationTemplate_Click(object sender, EventArgs e)
        {
            // A library must be chosen first.
            if (this.templateList == null)
            {
                MessageBox.Show(this, Strings.MessageTemplateNotSelected, Strings.Warning, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            if (!CheckWriteConnection())
                return;
            // Sent as a file transfer to a fixed path on the device, built from the library's Guid
            // and its file.
            EvrivikAction action = this.connection.CreateWriteServiceBinaryAction(PacketL7.IOA_FileTransfer, Eldarix.TemplateBinaryPath, DeviceTemplates.CreateTemplateFile(this.templateList.Guid, this.templateInformation.Filename));
            action.Caption = this.toolmenuitemWriteConfigurationTemplate.Text;
            RunDeviceAction(action, ShowActionResult);
        }

        /// <summary>The connections to write to; the checked one is chosen.</summary>
        private void buttonConnectionWrite_DropDownOpening(object sender, EventArgs e)
        {
            // Rebuilt on each opening, so it lists the connections as they are now.
            this.buttonConnectionWrite.DropDownItems.Clear();
            foreach (Connection connection in ActiveConnectionsForm.Instance.Connections)
            {
                ToolStripMenuItem item = new ToolStripMenuItem(connection.Text);
                item.Checked = connection == this.connection;
                // A copy per iteration, so each item's handler captures its own connection and not
                // the shared loop variable.
                Connection chosen = connection;
                item.Click += delegate
                {
                    // Only the target changes; ioa stays, so the write goes to the same service
                    // binary.
                    this.connection = chosen;
                    UpdateCaption();
                };
                this.buttonConnectionWrite.DropDownItems.Add(item);
            }
        }

        /// <summary>Chooses the template library (or none) the workspace shows items with.</summary>
        private void ConfigurationTemplate_Click(object sender, EventArgs e)
        {
            ToolStripMenuItem chosen = (ToolStripMenuItem)sender;
            // An item without a ConfigurationTemplateListInformation tag gives null, which means
            // no library.
            this.templateInformation = chosen.Tag as ConfigurationTemplateListInformation;
            try
            {
                // A failed load resets both to no library and reports the error.
                this.templateList = this.templateInformation != null ? ConfigurationTemplatesManager.Load(this.templateInformation.Filename) : null;
            }
            catch (Exception ex)
            {
                this.templateInformation = null;
                this.templateList = null;
                MessageBox.Show(this, ex.Message, Strings.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            // The check mark moves to the item whose Tag is the chosen information.
            foreach (ToolStripItem item in this.buttonTemplates.DropDownItems)
                if (item is ToolStripMenuItem)
                    ((ToolStripMenuItem)item).Checked = item.Tag == this.templateInformation;
            ShowTemplate();
        }

        private void toolbuttonShowTree_CheckedChanged(object sender, EventArgs e)
        {
            // The splitter is hidden along with the tree.
            this.treeviewConfig.Visible = this.splitter.Visible = this.toolbuttonShowTree.Checked;
        }

        private void toolbuttonShowHiddenParameters_Click(object sender, EventArgs e)
        {
            // Toggled here by hand, then the columns are shown again.
            this.toolbuttonShowHiddenParameters.Checked = !this.toolbuttonShowHiddenParameters.Checked;
            UpdateColumns();
        }

        private void MoveSelectedObject(int direction)
        {
            ConfObject obj = SelectedObject;
            // -1 moves up and 1 down; a refused move, at an end of the section, does nothing.
            if (obj != null && this.configuration.MoveSectionObject(obj, direction))
                ObjectMoved(obj);
        }

        private void toolbuttonMoveItemUp_Click(object sender, EventArgs e)
        {
            MoveSelectedObject(-1);
        }

        private void toolbuttonMoveItemDown_Click(object sender, EventArgs e)
        {
            MoveSelectedObject(1);
        }

        private void toolbuttonMovePrevious_Click(object sender, EventArgs e)
        {
            // Moves among siblings only, within the same parent.
            if (this.treeviewConfig.SelectedNode != null && this.treeviewConfig.SelectedNode.PrevNode != null)
                this.treeviewConfig.SelectedNode = this.treeviewConfig.SelectedNode.PrevNode;
        }

        private void toolbuttonMoveNext_Click(object sender, EventArgs e)
        {
            if (this.treeviewConfig.SelectedNode != null && this.treeviewConfig.SelectedNode.NextNode != null)
                this.treeviewConfig.SelectedNode = this.treeviewConfig.SelectedNode.NextNode;
        }

        #endregion

        #region Fields (the controls InitializeComponent creates)

        /// <summary>
        /// Disposed in Dispose along with the components it holds.
        /// </summary>
        private IContainer components;
        private ContextMenuStrip menuConfig;
        private ToolStripSeparator menuitemSeparatorAdd;
        private ToolStripMenuItem menuitemAdd;
        private ToolStripMenuItem menuitemAppendTemplate;
        private ToolStripMenuItem menuitemAppend;
        private ToolStripMenuItem menuitemClone;
        private ToolStripMenuItem menuitemExport;
        /// <summary>
        /// Enabled by menuConfig_Opening when the definition has a data points section;
        /// inportToolStripMenuItem_Click uses its Text as the title of the error list.
        /// </summary>
        private ToolStripMenuItem inporMenuItem;
        private ToolStripSeparator menuitemSeparatorDelete;
        private ToolStripMenuItem menuitemDelete;
        private ToolStripSeparator menuitemSeparatorValidate;
        private ToolStripMenuItem menuitemValidate;
        private ToolStripMenuItem menuitemReadDevice;
        private ToolStripMenuItem menuitemActivateTransfer;
        private ToolStripMenuItem menuitemCancelTransfer;
        private ToolStripMenuItem menuitemEditTransfers;
        private ToolStripMenuItem menuitemConvert;
        private ToolStripMenuItem activateDeactivateDP;
        private ContextMenuStrip menuGrid;
        private ToolStripMenuItem menuitemCopySelected;
        private ToolStripMenuItem convertIPToolStripMenuItem;
        private ToolStripMenuItem menuitemCopySelectedHeaders;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripMenuItem deleteToolStripMenuItem;
        private OpenFileDialog dialogOpenFile;
        private ToolTip tooltipTemplateControls;
        private Panel panelConfiguration;
        /// <summary>
        /// Shows the selected object through a template; ShowTemplate swaps it with the grid.
        /// </summary>
        private Evrivik.Config5.Templates.ConfigurationTemplateWorkspace panelWorkspace;
        private DataGridView gridData;
        private Splitter splitter;
        /// <summary>
        /// Section nodes are roots with object nodes one level below; FindObjectNode relies on that
        /// depth.
        /// </summary>
        private Evrivik.Controls.TreeView treeviewConfig;
        private StatusStrip statusGlobalStatistics;
        private ToolStripStatusLabel statuslabelGlobalTotalName;
        private ToolStripStatusLabel statuslabelGlobalTotal;
        private ToolStripStatusLabel statuslabelGlobalDisabledName;
        private ToolStripStatusLabel statuslabelGlobalDisabled;
        private ToolStripStatusLabel statuslabelGlobalObsoletedName;
        private ToolStripStatusLabel statuslabelGlobalObsoleted;
        private ToolStripStatusLabel statuslabelGlobalUnknownName;
        private ToolStripStatusLabel statuslabelGlobalUnknown;
        private ToolStripStatusLabel statuslabelSectionTotalName;
        private ToolStripStatusLabel statuslabelSectionTotal;
        private ToolStripStatusLabel statuslabelSectionDisabledName;
        private ToolStripStatusLabel statuslabelSectionDisabled;
        private ToolStripStatusLabel statuslabelSectionObsoletedName;
        private ToolStripStatusLabel statuslabelSectionObsoleted;
        private ToolStrip toolstripMain;
        private ToolStripSplitButton toolbuttonWriteConfiguration;
        private ToolStripMenuItem toolmenuitemWriteConfiguration;
        private ToolStripMenuItem toolmenuitemWriteConfigurationTemplate;
        private ToolStripDropDownButton buttonConnectionWrite;
        private ToolStripSeparator toolseparatorConfigurationTemplate;
        private ToolStripDropDownButton buttonTemplates;
        /// <summary>
        /// Ticked at the start of FillTemplatesMenu, before any library is picked.
        /// </summary>
        private ToolStripMenuItem menuitemTemplateNone;
        private ToolStripSeparator toolseparatorSystemTemplates;
        /// <summary>
        /// The insert point for libraries from the system folder.
        /// </summary>
        private ToolStripSeparator toolseparatorPersonalTemplates;
        private ToolStripSeparator toolseparatorShowTree;
        private ToolStripButton toolbuttonShowTree;
        private ToolStripButton toolbuttonAdd;
        private ToolStripSeparator toolseparatorMove;
        private ToolStripButton toolbuttonShowHiddenParameters;
        private ToolStripButton toolbuttonMoveItemUp;
        private ToolStripButton toolbuttonMoveItemDown;
        private ToolStripButton toolbuttonMovePrevious;
        private ToolStripButton toolbuttonMoveNext;
        private ToolStripSeparator toolseparatorSection;
        private ToolStripDropDownButton toolbuttonSection;
        private ToolStripDropDownButton toolbuttonItem;
        /// <summary>
        /// Shared by Save as, the close prompt and export; each caller sets it up through
        /// SetSaveDialog.
        /// </summary>
        private SaveFileDialog dialogSaveFile;
        private OpenFileDialog ImportDataPoints_OpenFileDialog;

        #endregion
    }
}
