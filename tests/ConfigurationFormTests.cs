/*
 * Exercises the configuration window end to end. TestConfiguration builds a configuration binary
 * and WithDeviceWindow stores it on a Device, opens the window through the connections window's
 * Configuration > Edit, and hands the Device, the main window and the window to each test. Tests
 * reach the window's private controls by name through Field, drive them with clicks, typing and
 * reflection calls, and check the tree, grid, status labels, the Device's stored binaries and
 * files, and the files on disk. Every message box or dialog answer is registered with OnDialog
 * before the click that shows it, so the handler is in place when the box appears.
 */
using System;
using System.IO;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DeviceStandIn;
using Evrivik.Config5;
using Evrivik.Config5.Templates;
using Evrivik.Protocols;
using K2config;
using Xunit;
using static Evrivik.Tests.K2configUi;

namespace Evrivik.Tests
{
    /// <summary>The configuration window as the main window and the device menus open it, against the device stand-in.</summary>
    public class ConfigurationFormTests : ConnectionsWindowTests
    {
        /// <summary>
        /// Looks up the parameter by its name in the object's definition item and uses that
        /// parameter's Id to index the object's value table; a name the item lacks fails in
        /// GetParameter rather than here.
        /// </summary>
        static void Set(ConfObject obj, string parameter, object value)
        {
            obj.Values[obj.Item.GetParameter(parameter).Id].SetValue(value);
        }

        /// <summary>
        /// A configuration (type 2) of the model: the RTU, a transfer, two data points (the second
        /// inactive) and an obsolete one; then a users record, which this definition does not know.
        /// </summary>
        static byte[] TestConfiguration()
        {
            // Objects are added in this order, so Objects[0] is the RTU (110), Objects[1] the
            // transfer (310), and Objects[2] to Objects[4] the data points; later tests index
            // Objects by these positions.
            Configuration configuration = new Configuration(Globals.GetConfDefinition(2));
            configuration.AddObject(110);
            configuration.AddObject(310);
            for (int id = 1; id <= 3; id++)
            {
                // Ids 1 and 2 get type 210 and Id 3 gets type 220, the obsolete kind; only Id 2 is
                // made inactive, so the window shows "Input 2" as disabled and "Input 3" as
                // obsolete.
                ConfObject dataPoint = configuration.AddObject(id < 3 ? 210 : 220);
                Set(dataPoint, "Id", id.ToString());
                Set(dataPoint, "Caption", "Input " + id);
                dataPoint.IsActive = id != 2;
            }
            Configuration users = new Configuration(Globals.GetConfDefinition(18));
            users.AddObject(810);
            // Appends the users record's binary directly after the configuration's. Under
            // definition 2 that record is unknown, which is the source of the fourth tree node and
            // the count of one unknown object in the status bar.
            return configuration.ToBinary().Concat(users.ToBinary()).ToArray();
        }

        /// <summary>The stand-in holding the test configuration, and the window that the connections window's Configuration > Edit opens on it.</summary>
        void WithDeviceWindow(Action<Device, MainForm, ConfigurationForm> test)
        {
            // The Device is disposed when the test body and WithDevice return, so nothing it holds
            // outlives one test.
            using (Device device = new Device(null))
            {
                // The configuration must be in place before the window opens, because Edit reads
                // it from the Device at that moment.
                device.Binaries[PacketL7.IOA_Configuration] = TestConfiguration();
                WithDevice(device, () =>
                {
                    Item(Part("Configuration"), "menuitemConfigurationEdit").PerformClick();
                    // The window is created asynchronously after the click, so the test polls the
                    // connection's UI data until it is set; if that never happens, the assertion
                    // fails with the given text.
                    Assert.True(WaitFor(() => form.GetUIData(connection).ConfigurationForm != null), "Edit opened no window");
                    ConfigurationForm window = form.GetUIData(connection).ConfigurationForm;
                    // The window is an MDI child, so its parent is the main window that later
                    // tests use for File > Save and Save as.
                    test(device, (MainForm)form.MdiParent, window);
                    // A window left open with unsaved changes would ask whether to save when it
                    // closes later; registering the answer No beforehand keeps that question from
                    // waiting for a user.
                    if (!window.IsDisposed && window.IsModified)
                        AnswerNextMessageBox(DialogResult.No);
                });
            }
        }

        /// <summary>Answers the next message box that shows.</summary>
        static void AnswerNextMessageBox(DialogResult answer)
        {
            // Message boxes are recognised by their form's type name, and the answer is set
            // through DialogResult, which closes the box with that result.
            OnDialog<Form>(box => box.DialogResult = answer, box => box.GetType().Name == "MessageBoxForm");
        }

        static TreeView Tree(ConfigurationForm form)
        {
            return Field<TreeView>(form, "treeviewConfig");
        }

        static DataGridView Grid(ConfigurationForm form)
        {
            return Field<DataGridView>(form, "gridData");
        }

        /// <summary>
        /// Each label name is prefixed with "statuslabel" to form the field name; for example
        /// "GlobalTotal" reads statuslabelGlobalTotal. The texts come back in the order the labels
        /// were given.
        /// </summary>
        static string[] Status(ConfigurationForm form, params string[] labels)
        {
            return labels.Select(l => Field<ToolStripStatusLabel>(form, "statuslabel" + l).Text).ToArray();
        }

        static void AssertTree(ConfigurationForm form)
        {
            TreeView tree = Tree(form);
            // The top-level nodes are the three sections of the definition followed by a node for
            // objects the definition does not know, which here holds the users record.
            Assert.Equal(new[] { "RTU", "Transfers", "Data points", K2configStrings("UnknownObjects") }, tree.Nodes.Cast<TreeNode>().Select(n => n.Text));
            Assert.Equal(new[] { "Input 1", "Input 2", "Input 3" }, tree.Nodes[2].Nodes.Cast<TreeNode>().Select(n => n.Text));
            // Selecting the section node fills the grid with one row per object of that section:
            // the three data points, the inactive and the obsolete one included.
            tree.SelectedNode = tree.Nodes[2];
            DataGridView grid = Grid(form);
            Assert.Equal(3, grid.Rows.Count);
            Assert.Equal(new[] { "Id", "Caption", "Name", "Data type", "Archiving", "Exponent", "Scale division", "Unit" },
                grid.Columns.Cast<DataGridViewColumn>().Where(c => c.Visible).Select(c => c.HeaderText));
            // Column 1 is Caption and row 1 is the second data point, which shows that the
            // inactive object keeps its place in the grid.
            Assert.Equal("Input 2", grid[1, 1].Value);
            // Traced from TestConfiguration: six objects in all (RTU, transfer, three data points,
            // users record), one disabled (Input 2), one obsolete (Input 3), one unknown (users
            // record); the selected section holds three, one disabled and one obsolete.
            Assert.Equal(new[] { "6", "1", "1", "1", "3", "1", "1" }, Status(form, "GlobalTotal", "GlobalDisabled", "GlobalObsoleted", "GlobalUnknown", "SectionTotal", "SectionDisabled", "SectionObsoleted"));
        }

        [Fact]
        public void ConfigurationFromTheDeviceAndFromAFileShowsItsTreeGridAndStatistics()
        {
            // The first pass checks the window opened on the Device; the second checks the same
            // content read from a file.
            WithDeviceWindow((device, main, form) => AssertTree(form));

            // The file name is built with the window's own extension so that MainForm.OpenFile
            // treats it as a configuration and returns a ConfigurationForm.
            string file = Path.Combine(dir, "plant" + ConfigurationForm.FileExtension);
            File.WriteAllBytes(file, TestConfiguration());
            RunSta(() =>
            {
                using (MainForm main = new MainForm())
                {
                    main.Show();
                    ConfigurationForm form = (ConfigurationForm)main.OpenFile(file);
                    // A window opened from a file takes the file's name, without its folder, as
                    // its title.
                    Assert.Equal("plant" + ConfigurationForm.FileExtension, form.Text);
                    AssertTree(form);
                    main.Close();
                }
                // A new main window, with nothing opened on it, brings back the configuration
                // window the closed main window had open, by its full file name.
                using (MainForm main = new MainForm())
                {
                    main.Show();
                    ConfigurationForm restored = main.MdiChildren.OfType<ConfigurationForm>().Single();
                    Assert.Equal(file, restored.FileName);
                    AssertTree(restored);
                    main.Close();
                }
            });
        }

        static void Click(ConfigurationForm form, string item)
        {
            Field<ToolStripItem>(form, item).PerformClick();
        }

        /// <summary>Clicks an item of the tree's menu, opened on the selected node as the user opens it.</summary>
        static void MenuClick(ConfigurationForm form, string item)
        {
            // Showing the menu on the tree first lets its items reflect the selected node, as when
            // the user opens it; the item is then clicked and the menu closed again.
            Field<ContextMenuStrip>(form, "menuConfig").Show(Tree(form), Point.Empty);
            Click(form, item);
            Field<ContextMenuStrip>(form, "menuConfig").Close();
        }

        /// <summary>Types the text into a cell as the user does: begin editing, type, end editing.</summary>
        static void Type(DataGridView grid, int column, int row, string text)
        {
            grid.CurrentCell = grid[column, row];
            // BeginEdit(true) selects all the cell's text; it returns false when the cell cannot
            // be edited, and that fails the test here.
            Assert.True(grid.BeginEdit(true));
            grid.EditingControl.Text = text;
            // Marking the cell dirty makes EndEdit treat the typed text as a change and commit it
            // through the grid's validation, as typing would.
            grid.NotifyCurrentCellDirty(true);
            grid.EndEdit();
        }

        /// <summary>The text of the next message box, once it is closed.</summary>
        static Func<string> CloseNextMessageBoxText()
        {
            string text = null;
            // The handler copies the box's text before closing it. The returned function gives
            // null until a box has been handled, which the asynchronous tests poll on.
            OnDialog<Form>(box => { text = Field<string>(box, "msgbox_text"); box.Close(); }, box => box.GetType().Name == "MessageBoxForm");
            return () => text;
        }

        /// <summary>
        /// Arguments come in column-row pairs; for example (0, 0, 1, 0) selects the Id and Caption
        /// cells of the first row.
        /// </summary>
        static void SelectCells(DataGridView grid, params int[] columnRows)
        {
            grid.ClearSelection();
            for (int i = 0; i < columnRows.Length; i += 2)
                grid[columnRows[i], columnRows[i + 1]].Selected = true;
        }

        [Fact]
        public void GridEditsCopiesConvertsAndDeletesValuesAndRefusesWhatConfValueRefuses()
        {
            WithDeviceWindow((device, main, form) =>
            {
                TreeView tree = Tree(form);
                DataGridView grid = Grid(form);
                tree.SelectedNode = tree.Nodes[2];
                // Two checks are seen in turn: 70000 is outside 0 to 65535, and 0 passes that
                // range but not the 1 to 65535 the Id allows.
                Func<string> message = CloseNextMessageBoxText();
                Type(grid, 0, 0, "70000");
                Assert.EndsWith(string.Format(K2configStrings("Validation_Range_Format"), 0, 65535) + ".", message());
                message = CloseNextMessageBoxText();
                Type(grid, 0, 0, "0");
                Assert.EndsWith(string.Format(K2configStrings("Validation_Range_Format"), 1, 65535) + ".", message());
                // Both refused values leave the cell at its previous "1" and the window
                // unmodified.
                Assert.Equal("1", grid[0, 0].Value);
                Assert.False(form.IsModified);
                Type(grid, 0, 0, "7");
                Assert.Equal("7", grid[0, 0].Value);
                Assert.True(form.IsModified);
                // The accepted text reaches the object itself, as its Id read from the tree node's
                // Tag shows.
                Assert.Equal(7u, ((ConfObject)tree.Nodes[2].Nodes[0].Tag).Id);

                // Id and Caption of the first row are copied as tab-separated text without and
                // then with the header line.
                SelectCells(grid, 0, 0, 1, 0);
                Click(form, "menuitemCopySelected");
                Assert.Equal("7\tInput 1", Clipboard.GetText());
                Click(form, "menuitemCopySelectedHeaders");
                Assert.Contains("Id\tCaption", Clipboard.GetText());
                Assert.Contains("7\tInput 1", Clipboard.GetText());

                SelectCells(grid, 1, 0);
                Click(form, "deleteToolStripMenuItem");
                // Deleting a caption puts the cell back to "Input" and renames the tree node to
                // match.
                Assert.Equal("Input", grid[1, 0].Value);
                Assert.Equal("Input", tree.Nodes[2].Nodes[0].Text);

                // The RTU section's cell in column 3 is converted, and the clipboard receives the
                // result as decimal text.
                tree.SelectedNode = tree.Nodes[0];
                SelectCells(grid, 3, 0);
                Click(form, "convertIPToolStripMenuItem");
                Assert.Equal("16777343", Clipboard.GetText());
            });
        }

        /// <summary>Chooses the files in the next file dialog as the user types them (several in quotes).</summary>
        static void OnFileDialog(FileDialog dialog, string names)
        {
            OnDialog<Form>(f =>
            {
                // The names are typed into the dialog's file name box and its open or save button
                // is clicked; the handler is matched to this dialog by the identity of the
                // dialog's own form.
                Field<ComboBox>(dialog, "fileNameComboBox").Text = names;
                Field<Button>(dialog, "openSaveButton").PerformClick();
            }, f => f == Field<Form>(dialog, "form"));
        }

        static string[] Children(TreeNode node)
        {
            return node.Nodes.Cast<TreeNode>().Select(n => n.Text).ToArray();
        }

        [Fact]
        public void ObjectsAreAddedAppendedClonedExportedImportedDeletedRenamedAndReordered()
        {
            WithDeviceWindow((device, main, form) =>
            {
                TreeView tree = Tree(form);
                // A function rather than a variable, because edits rebuild the tree and a stored
                // node could go stale.
                Func<TreeNode> points = () => tree.Nodes[2];
                tree.SelectedNode = points();
                // Add on a section node appends a new data point with the caption "Input" and
                // selects it; Clone copies the selected object and selects the copy, which Delete
                // then removes.
                Click(form, "toolbuttonAdd");
                Assert.Equal(new[] { "Input 1", "Input 2", "Input 3", "Input" }, Children(points()));
                Assert.Same(points().Nodes[3], tree.SelectedNode);
                Click(form, "menuitemClone");
                Assert.Equal(5, points().Nodes.Count);
                ConfObject clone = (ConfObject)tree.SelectedNode.Tag;
                Click(form, "menuitemDelete");
                Assert.Equal(new[] { "Input 1", "Input 2", "Input 3", "Input" }, Children(points()));
                // The grid and the toolbar show what is selected now, not the deleted object.
                ConfObject selected = tree.SelectedNode != null ? tree.SelectedNode.Tag as ConfObject : null;
                // The deleted clone must not survive as a row's Tag, and the toolbar item's text
                // follows the newly selected object, or is empty when none is.
                Assert.DoesNotContain(Grid(form).Rows.Cast<DataGridViewRow>(), row => row.Tag == clone);
                Assert.Equal(selected != null ? selected.Caption : string.Empty, Field<ToolStripItem>(form, "toolbuttonItem").Text);

                // Rename in the tree, then move up and down, drag, previous and next.
                tree.SelectedNode = points().Nodes[3];
                // The label edit goes through the tree's own edit box; EndEdit(false) commits
                // rather than cancels, and the new caption reaches the toolbar item as well.
                points().Nodes[3].BeginEdit();
                Field<TextBox>(tree, "edit_text_box").Text = "Pump";
                points().Nodes[3].EndEdit(false);
                Assert.Equal("Pump", points().Nodes[3].Text);
                Assert.Equal("Pump", Field<ToolStripItem>(form, "toolbuttonItem").Text);
                tree.SelectedNode = points().Nodes[3];
                // Traced: [Input 1, Input 2, Input 3, Pump] becomes [Input 1, Input 2, Pump, Input
                // 3] and then [Input 1, Pump, Input 2, Input 3]; one move down gives [Input 1,
                // Input 2, Pump, Input 3].
                Click(form, "toolbuttonMoveItemUp");
                Click(form, "toolbuttonMoveItemUp");
                Assert.Equal(new[] { "Input 1", "Pump", "Input 2", "Input 3" }, Children(points()));
                Click(form, "toolbuttonMoveItemDown");
                Assert.Equal(new[] { "Input 1", "Input 2", "Pump", "Input 3" }, Children(points()));
                // The drop point is 5 pixels into the first node, halfway down it, converted to
                // screen coordinates as DragEventArgs carries them.
                Rectangle target = points().Nodes[0].Bounds;
                Point drop = tree.PointToScreen(new Point(target.X + 5, target.Y + target.Height / 2));
                // The drop handler is called directly with the node Pump as data, which moves Pump
                // in front of Input 1.
                typeof(ConfigurationForm).GetMethod("treeviewConfig_DragDrop", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                    .Invoke(form, new object[] { tree, new DragEventArgs(new DataObject(points().Nodes[2]), 0, drop.X, drop.Y, DragDropEffects.Move, DragDropEffects.Move) });
                Assert.Equal(new[] { "Pump", "Input 1", "Input 2", "Input 3" }, Children(points()));
                // The move changes the order of the objects in the configuration, not only in the
                // tree.
                Assert.Equal(new[] { "Pump", "Input 1", "Input 2", "Input 3" }, Field<Configuration>(form, "configuration").ObjectsBySection(200).Select(o => o.Caption));
                tree.SelectedNode = points().Nodes[1];
                // Next and Previous move only the selection: from node 1 to node 2 and back.
                Click(form, "toolbuttonMoveNext");
                Assert.Same(points().Nodes[2], tree.SelectedNode);
                Click(form, "toolbuttonMovePrevious");
                Assert.Same(points().Nodes[1], tree.SelectedNode);

                // Export the data points to a file, append it, and append it again from the template dialog.
                string file = Path.Combine(dir, "points" + ConfigurationForm.FileExtension);
                // With the section node selected, Export writes all of the section's objects to
                // the chosen file.
                tree.SelectedNode = points();
                SaveFileDialog save = Field<SaveFileDialog>(form, "dialogSaveFile");
                save.InitialDirectory = dir;
                OnFileDialog(save, file);
                Click(form, "menuitemExport");
                Configuration exported = new Configuration(Globals.GetConfDefinition(2));
                byte[] binary = File.ReadAllBytes(file);
                // The exported file is read back with definition 2 and holds the four data points
                // in their new order.
                exported.FromBinary(binary, 0, binary.Length);
                Assert.Equal(new[] { "Pump", "Input 1", "Input 2", "Input 3" }, exported.Objects.Select(o => o.Caption));
                OpenFileDialog open = Field<OpenFileDialog>(form, "dialogOpenFile");
                open.InitialDirectory = dir;
                OnFileDialog(open, file);
                // Appending the exported four data points gives 4 + 4 = 8.
                Click(form, "menuitemAppend");
                Assert.Equal(8, tree.Nodes[2].Nodes.Count);
                string templates = DeviceTemplates.SystemFolder;
                // The system templates folder is removed again only if this test created it.
                bool made = !Directory.Exists(templates);
                Directory.CreateDirectory(templates);
                try
                {
                    File.Copy(file, Path.Combine(templates, "cfgtest-points" + ConfigurationForm.FileExtension), true);
                    OnFileDialog(open, Path.Combine(templates, "cfgtest-points" + ConfigurationForm.FileExtension));
                    Click(form, "menuitemAppendTemplate");
                    // The template dialog starts in the system templates folder; appending from it
                    // adds four more, 8 + 4 = 12.
                    Assert.Equal(templates, open.InitialDirectory);
                }
                finally
                {
                    File.Delete(Path.Combine(templates, "cfgtest-points" + ConfigurationForm.FileExtension));
                    if (made)
                        Directory.Delete(templates);
                }
                Assert.Equal(12, tree.Nodes[2].Nodes.Count);

                // Import data points from text as the grid copies it with headers; a refused value is listed.
                string text = Path.Combine(dir, "points.txt");
                File.WriteAllLines(text, new[] { "\tId\tCaption\tName", "\t20\tFan\tF1", "\t0\tValve\tV1" });
                OpenFileDialog import = Field<OpenFileDialog>(form, "ImportDataPoints_OpenFileDialog");
                import.InitialDirectory = dir;
                OnFileDialog(import, text);
                Func<string> message = CloseNextMessageBoxText();
                Click(form, "inporMenuItem");
                Assert.Equal(string.Format(K2configStrings("ImportError_Format"), 3, "Id", string.Format(K2configStrings("Validation_Range_Format"), 1, 65535)), message());
                // Both imported rows are appended after the twelve, Valve included; Fan keeps Id
                // 20.
                Assert.Equal(new[] { "Fan", "Valve" }, Children(tree.Nodes[2]).Skip(12));
                Assert.Equal(20u, ((ConfObject)tree.Nodes[2].Nodes[12].Tag).Id);
                Assert.Equal("1", Grid(form)[0, 0].Value);
            });
        }

        [Fact]
        public void ValidationListsTheErrorsOfTheActiveObjects()
        {
            WithDeviceWindow((device, main, form) =>
            {
                // The unchanged configuration validates with no errors.
                Func<string> message = CloseNextMessageBoxText();
                Click(form, "menuitemValidate");
                Assert.Equal(K2configStrings("MessageConfigurationValid"), message());

                // Values out of range as a file from elsewhere may hold them; the inactive data point is not validated.
                Configuration configuration = Field<Configuration>(form, "configuration");
                // Objects[1] is the transfer, whose Id allows 1 to 32, so 40 is refused;
                // Objects[2] is Input 1, and 0 is below its minimum of 1.
                Set(configuration.Objects[1], "Id", "40");
                Set(configuration.Objects[2], "Id", "0");
                // Objects[3] is the inactive Input 2, so its Id 0 does not appear among the
                // errors.
                Set(configuration.Objects[3], "Id", "0");
                message = CloseNextMessageBoxText();
                Click(form, "menuitemValidate");
                // One line per error, joined with Environment.NewLine, in object order: the
                // transfer first, then Input 1.
                Assert.Equal(string.Join(Environment.NewLine,
                    string.Format(K2configStrings("ValidationError_Format"), "Transfer", "Id", string.Format(K2configStrings("Validation_Range_Format"), 1, 32)),
                    string.Format(K2configStrings("ValidationError_Format"), "Input 1", "Id", string.Format(K2configStrings("Validation_Range_Format"), 1, 65535))), message());
            });
        }

        /// <summary>A library of item templates: a text box for the data point's caption and its activation check box, and a link for the RTU's notes.</summary>
        static void SaveLibrary(string file, string caption)
        {
            ConfigurationTemplateList list = new ConfigurationTemplateList { Type = ConfigurationTemplateListType.Items, Caption = caption, Name = caption };
            // Templates are keyed by definition type, section address and item, here 2, 4 and 1,
            // and the list is indexed by the same three numbers.
            ConfigurationTemplate dataPoint = new ConfigurationTemplate(list, 2, 4, 1) { Width = 300, Height = 200 };
            dataPoint.Controls.Add(new ConfigurationTemplateParameterControl(dataPoint) { ParameterName = "Caption", X = 10, Y = 10, Width = 150, Height = 24 });
            // The item control points at item 1 of section 4 of definition 2, the same key as the
            // template that holds it.
            dataPoint.Controls.Add(new ConfigurationTemplateItemControl(dataPoint) { DefinitionType = 2, SectionAddress = 4, ItemId = 1, X = 10, Y = 50, Width = 150, Height = 24 });
            list[2, 4, 1] = dataPoint;
            ConfigurationTemplate rtu = new ConfigurationTemplate(list, 2, 0, 1) { Width = 300, Height = 200 };
            rtu.Controls.Add(new ConfigurationTemplateParameterControl(rtu) { ParameterName = "Notes", X = 10, Y = 10, Width = 150, Height = 24 });
            list[2, 0, 1] = rtu;
            // The folder is created first so that saving does not depend on whether it already
            // exists.
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            ConfigurationTemplatesManager.Save(file, list);
        }

        [Fact]
        public void TemplateViewShowsTheItemWithASystemOrPersonalLibraryAndItsEditsReachTheGrid()
        {
            string system = DeviceTemplates.SystemFolder;
            // The system folder is deleted at the end only if this test created it; the library
            // file is deleted either way.
            bool made = !Directory.Exists(system);
            string systemFile = Path.Combine(system, "cfgtest-system" + ConfigurationTemplatesManager.FileExtension);
            try
            {
                SaveLibrary(systemFile, "System");
                SaveLibrary(Path.Combine(DeviceTemplates.PersonalFolder, "personal" + ConfigurationTemplatesManager.FileExtension), "Personal");
                WithDeviceWindow((device, main, form) =>
                {
                    TreeView tree = Tree(form);
                    ToolStripDropDownButton templates = Field<ToolStripDropDownButton>(form, "buttonTemplates");
                    // Separators are shown as "-"; index 2 is the system library and index 4 the
                    // personal one.
                    Assert.Equal(new[] { "None", "-", "System", "-", "Personal" }, templates.DropDownItems.Cast<ToolStripItem>().Select(i => i is ToolStripSeparator ? "-" : i.Text));
                    ConfigurationTemplateWorkspace workspace = Field<ConfigurationTemplateWorkspace>(form, "panelWorkspace");

                    templates.DropDownItems[4].PerformClick();
                    tree.SelectedNode = tree.Nodes[2].Nodes[0];
                    // With a template chosen, selecting a data point shows the template panel in
                    // place of the grid.
                    Assert.True(Field<Panel>(form, "panelConfiguration").Visible);
                    Assert.False(Grid(form).Visible);
                    ConfigurationTemplateTextBoxPanel caption = workspace.Controls.OfType<ConfigurationTemplateTextBoxPanel>().Single();
                    Assert.Equal("Input 1", caption.TextBox.Text);
                    // Text typed into the template's box reaches the tree, the grid and the
                    // window's modified state at once.
                    caption.TextBox.Text = "Pump";
                    Assert.Equal("Pump", tree.Nodes[2].Nodes[0].Text);
                    Assert.Equal("Pump", Grid(form)[1, 0].Value);
                    Assert.True(form.IsModified);
                    ConfigurationTemplateCheckBoxPanel active = workspace.Controls.OfType<ConfigurationTemplateCheckBoxPanel>().Single();
                    Assert.NotNull(active.CheckBox.OnIcon);
                    Assert.True(active.CheckBox.Checked);
                    // Clearing the activation check box makes Input 1 inactive as well, so both
                    // disabled counts go from 1 to 2.
                    active.CheckBox.Checked = false;
                    Assert.Equal(new[] { "2", "2" }, Status(form, "GlobalDisabled", "SectionDisabled"));

                    // The system library's RTU template: the notes are a custom value, edited in a dialog of the window.
                    templates.DropDownItems[2].PerformClick();
                    // The RTU's first object is selected with the system library's template, which
                    // holds only the notes link.
                    tree.SelectedNode = tree.Nodes[0].Nodes[0];
                    ConfigurationTemplateLinkLabelPanel notes = workspace.Controls.OfType<ConfigurationTemplateLinkLabelPanel>().Single();
                    Assert.Equal(string.Empty, notes.Value);
                    OnDialog<Form>(dialog =>
                    {
                        dialog.Controls.OfType<TextBox>().Single().Text = "north side";
                        ((Button)dialog.AcceptButton).PerformClick();
                    }, dialog => dialog.Text == "Notes");
                    // The protected link click handler is invoked directly, with the first link,
                    // to open the dialog whose answer was registered above.
                    typeof(LinkLabel).GetMethod("OnLinkClicked", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                        .Invoke(notes.LinkLabel, new object[] { new LinkLabelLinkClickedEventArgs(notes.LinkLabel.Links[0]) });
                    Assert.Equal("north side", notes.Value);
                    // The text set in the dialog is stored on the RTU object itself, in its value
                    // with index 105.
                    Assert.Equal("north side", ((ConfObject)tree.Nodes[0].Nodes[0].Tag).Values[105].TextValue);

                    // Index 0 is None, which brings back the grid and leaves the workspace with no
                    // template.
                    templates.DropDownItems[0].PerformClick();
                    Assert.True(Grid(form).Visible);
                    Assert.Null(workspace.Template);
                });
            }
            finally
            {
                File.Delete(systemFile);
                if (made)
                    Directory.Delete(system);
            }
        }

        [Fact]
        public void TreeAndHiddenParametersShowOnDemand()
        {
            WithDeviceWindow((device, main, form) =>
            {
                TreeView tree = Tree(form);
                tree.SelectedNode = tree.Nodes[2];
                // Hiding the tree also hides the splitter next to it; a second click shows the
                // tree again.
                Click(form, "toolbuttonShowTree");
                Assert.False(tree.Visible);
                Assert.False(Field<Splitter>(form, "splitter").Visible);
                Click(form, "toolbuttonShowTree");
                Assert.True(tree.Visible);

                // The TransferMask column exists on the section's grid but stays hidden until
                // hidden parameters are shown.
                DataGridViewColumn mask = Grid(form).Columns["TransferMask"];
                Assert.False(mask.Visible);
                Click(form, "toolbuttonShowHiddenParameters");
                Assert.True(mask.Visible);
                // Selecting a single data point rebuilds the grid, and the column stays visible
                // there while the setting is on.
                tree.SelectedNode = tree.Nodes[2].Nodes[0];
                Assert.True(Grid(form).Columns["TransferMask"].Visible);
                Click(form, "toolbuttonShowHiddenParameters");
                Assert.False(Grid(form).Columns["TransferMask"].Visible);
            });
        }

        [Fact]
        public void DeviceReadsAnObjectActivatesAndCancelsATransferAndDataPointsAndTransfersAreEdited()
        {
            WithDeviceWindow((device, main, form) =>
            {
                TreeView tree = Tree(form);
                ContextMenuStrip menu = Field<ContextMenuStrip>(form, "menuConfig");
                // The device's copy of the first data point changes; reading it brings the change.
                Configuration changed = new Configuration(Globals.GetConfDefinition(2));
                // The Device's stored binary is parsed, changed and stored back, so only the
                // Device's copy has the new caption.
                byte[] binary = device.Binaries[PacketL7.IOA_Configuration];
                changed.FromBinary(binary, 0, binary.Length);
                Set(changed.Objects[2], "Caption", "Boiler");
                device.Binaries[PacketL7.IOA_Configuration] = changed.ToBinary();
                tree.SelectedNode = tree.Nodes[2].Nodes[0];
                // The menu is opened on a data point to read its items' state: reading is offered,
                // transfer activation is not.
                menu.Show(tree, Point.Empty);
                Assert.True(Field<ToolStripMenuItem>(form, "menuitemReadDevice").Enabled);
                Assert.False(Field<ToolStripMenuItem>(form, "menuitemActivateTransfer").Enabled);
                menu.Close();
                MenuClick(form, "menuitemReadDevice");
                // Reading from the Device is asynchronous, so the test polls for the new caption,
                // and the read counts as a change to the window.
                Assert.True(WaitFor(() => tree.Nodes[2].Nodes[0].Text == "Boiler"), "read: " + tree.Nodes[2].Nodes[0].Text);
                Assert.True(form.IsModified);

                // Transfers: activation and cancelling go to the device with the transfer's Id.
                tree.SelectedNode = tree.Nodes[1].Nodes[0];
                Func<string> message = CloseNextMessageBoxText();
                MenuClick(form, "menuitemActivateTransfer");
                Assert.True(WaitFor(() => message() != null));
                Assert.Equal(string.Format(K2configStrings("ActionDone_Format"), Field<ToolStripMenuItem>(form, "menuitemActivateTransfer").Text), message());
                // The Device records the transfer's Id, 1, as the counter value of the activation
                // request; cancelling is recorded the same way.
                Assert.Equal(1u, device.ServiceValues[PacketL7.IOA_ActivateTransfer].CounterValue);
                message = CloseNextMessageBoxText();
                MenuClick(form, "menuitemCancelTransfer");
                Assert.True(WaitFor(() => message() != null));
                Assert.Equal(1u, device.ServiceValues[PacketL7.IOA_CancelTransfer].CounterValue);

                // A data point's transfers are the bits of its mask; a data point is activated and deactivated.
                tree.SelectedNode = tree.Nodes[2].Nodes[0];
                // The dialog lists one entry per transfer; checking the first sets bit 0 of the
                // data point's mask.
                OnDialog<Form>(dialog =>
                {
                    CheckedListBox list = dialog.Controls.OfType<CheckedListBox>().Single();
                    Assert.Equal(new object[] { "Transfer" }, list.Items.Cast<object>());
                    list.SetItemChecked(0, true);
                    ((Button)dialog.AcceptButton).PerformClick();
                }, dialog => dialog.Text == Field<ToolStripMenuItem>(form, "menuitemEditTransfers").Text);
                MenuClick(form, "menuitemEditTransfers");
                // With bit 0 set, the mask value 209 reads 1.
                Assert.Equal(1ul, ((ConfObject)tree.Nodes[2].Nodes[0].Tag).Values[209].ULongValue);
                // Each click toggles the data point's activation: disabled counts go to 2, and
                // back to 1 on the second click.
                MenuClick(form, "activateDeactivateDP");
                Assert.False(((ConfObject)tree.Nodes[2].Nodes[0].Tag).IsActive);
                Assert.Equal(new[] { "2", "2" }, Status(form, "GlobalDisabled", "SectionDisabled"));
                MenuClick(form, "activateDeactivateDP");
                Assert.Equal(new[] { "1", "1" }, Status(form, "GlobalDisabled", "SectionDisabled"));
            });
        }

        static Configuration Parse(byte[] binary)
        {
            // The definition is chosen from the binary itself, not given as a type number.
            Configuration configuration = new Configuration(Globals.GetConfDefinition(binary));
            configuration.FromBinary(binary, 0, binary.Length);
            return configuration;
        }

        [Fact]
        public void ConfigurationAndTemplateAreWrittenToTheChosenConnectionSavedAndAskedForOnClosing()
        {
            string library = Path.Combine(DeviceTemplates.PersonalFolder, "personal" + ConfigurationTemplatesManager.FileExtension);
            SaveLibrary(library, "Personal");
            WithDeviceWindow((device, main, form) =>
            {
                DataGridView grid = Grid(form);
                Tree(form).SelectedNode = Tree(form).Nodes[2];
                Type(grid, 1, 0, "Pump");

                // The write goes to the connection chosen in the toolbar, here a second one to the same device.
                Connection second = ActiveConnectionsForm.Instance.Connect(connection.InitializationSettings);
                // The second connection reuses the first one's settings and must be connected and
                // authenticated before the window can write to it.
                Assert.True(WaitFor(() => second.State == ConnectionState.Connected && second.IsAuthenticated));
                ToolStripDropDownButton connections = Field<ToolStripDropDownButton>(form, "buttonConnectionWrite");
                connections.ShowDropDown();
                // The last drop-down item is the newest connection; choosing it makes the window's
                // connection the second one.
                connections.DropDownItems.Cast<ToolStripItem>().Last().PerformClick();
                Assert.Same(second, Field<Connection>(form, "connection"));
                Func<string> message = CloseNextMessageBoxText();
                // PerformButtonClick runs the split button's main action, a configuration write,
                // which finishes asynchronously.
                Field<ToolStripSplitButton>(form, "toolbuttonWriteConfiguration").PerformButtonClick();
                Assert.True(WaitFor(() => message() != null));
                Assert.Equal(string.Format(K2configStrings("ActionDone_Format"), Field<ToolStripMenuItem>(form, "toolmenuitemWriteConfiguration").Text), message());
                // Objects[2] is Input 1, whose caption was typed as "Pump" before the write.
                Assert.Equal("Pump", Parse(device.Binaries[PacketL7.IOA_Configuration]).Objects[2].Caption);

                // The template: none is chosen, then the personal library goes to the device's template file after its header.
                message = CloseNextMessageBoxText();
                // With no template chosen, writing the template fails at once with a message,
                // without contacting the Device.
                Click(form, "toolmenuitemWriteConfigurationTemplate");
                Assert.Equal(K2configStrings("MessageTemplateNotSelected"), message());
                Field<ToolStripDropDownButton>(form, "buttonTemplates").DropDownItems[3].PerformClick();
                message = CloseNextMessageBoxText();
                Click(form, "toolmenuitemWriteConfigurationTemplate");
                Assert.True(WaitFor(() => message() != null));
                byte[] written = device.Files[Evrivik.Devices.Eldarix.TemplateBinaryPath];
                // The template file starts with a header read from offset 0; its GUID must match
                // the library's.
                TemplatesBinaryHeader header = TemplatesBinaryHeader.FromBuffer(new Evrivik.Classes.BinaryBuffer(written), 0);
                Assert.Equal(ConfigurationTemplatesManager.Load(library).Guid, header.ConfigurationTemplateGuid);
                // Everything from the header's data offset onward must be the library file, byte
                // for byte.
                Assert.Equal(File.ReadAllBytes(library), written.Skip((int)header.DataOffset));

                // File > Save as, then File > Save of a change; closing asks first.
                string file = Path.Combine(dir, "saved" + ConfigurationForm.FileExtension);
                // Save as and Save belong to the main window and act on its active configuration
                // window.
                SaveFileDialog save = Field<SaveFileDialog>(main, "dialogSaveFile");
                save.InitialDirectory = dir;
                OnFileDialog(save, file);
                Field<ToolStripMenuItem>(main, "menuitemSaveAs").PerformClick();
                Assert.Equal(file, form.FileName);
                Assert.False(form.IsModified);
                Assert.Equal("Pump", Parse(File.ReadAllBytes(file)).Objects[2].Caption);
                Type(grid, 1, 0, "Fan");
                // A change after saving shows as an asterisk after the file name in the title.
                Assert.Equal("saved" + ConfigurationForm.FileExtension + "*", form.Text);
                Field<ToolStripMenuItem>(main, "menuitemSave").PerformClick();
                Assert.Equal("Fan", Parse(File.ReadAllBytes(file)).Objects[2].Caption);

                Type(grid, 1, 0, "Valve");
                // Cancel on the save question keeps the window open; Yes saves and closes it, and
                // the file then holds "Valve".
                AnswerNextMessageBox(DialogResult.Cancel);
                form.Close();
                Assert.False(form.IsDisposed);
                AnswerNextMessageBox(DialogResult.Yes);
                form.Close();
                Assert.True(form.IsDisposed);
                Assert.Equal("Valve", Parse(File.ReadAllBytes(file)).Objects[2].Caption);
            });
        }
    }
}
