using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Evrivik.Config5;
using Evrivik.Protocols;
using K2config;
using Xunit;
using static Evrivik.Tests.K2configUi;

namespace Evrivik.Tests
{
    /// <summary>The configuration window as the main window and the device menus open it, against the device stand-in.</summary>
    public class ConfigurationFormTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "k2config-configuration-" + Guid.NewGuid().ToString("N"));

        public ConfigurationFormTests()
        {
            Directory.CreateDirectory(dir);
            MainForm.SettingsFolder = dir;
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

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
            Configuration configuration = new Configuration(Globals.GetConfDefinition(2));
            configuration.AddObject(110);
            configuration.AddObject(310);
            for (int id = 1; id <= 3; id++)
            {
                ConfObject dataPoint = configuration.AddObject(id < 3 ? 210 : 220);
                Set(dataPoint, "Id", id.ToString());
                Set(dataPoint, "Caption", "Input " + id);
                dataPoint.IsActive = id != 2;
            }
            Configuration users = new Configuration(Globals.GetConfDefinition(18));
            users.AddObject(810);
            return configuration.ToBinary().Concat(users.ToBinary()).ToArray();
        }

        /// <summary>The stand-in holding the test configuration, and the window opened on what was read from it, as the device menus open it.</summary>
        static void WithDeviceWindow(Action<Link, MainForm, ConfigurationForm> test)
        {
            using (Link link = new Link())
            {
                link.Device.Binaries[PacketL7.IOA_Configuration] = TestConfiguration();
                link.WaitForLogin();
                byte[] binary = link.Run(link.Connection.CreateReadServiceBinaryAction(PacketL7.IOA_Configuration, null)).Data;
                RunSta(() =>
                {
                    using (MainForm main = new MainForm())
                    {
                        main.Show();
                        ConfigurationForm form = new ConfigurationForm(link.Connection, PacketL7.IOA_Configuration, Globals.GetConfDefinition(binary), binary, true);
                        main.ShowDocument(form);
                        test(link, main, form);
                        if (!form.IsDisposed && form.IsModified)
                            AnswerNextMessageBox(DialogResult.No);
                        main.Close();
                    }
                });
            }
        }

        /// <summary>Answers the next message box that shows.</summary>
        static void AnswerNextMessageBox(DialogResult answer)
        {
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

        static string[] Status(ConfigurationForm form, params string[] labels)
        {
            return labels.Select(l => Field<ToolStripStatusLabel>(form, "statuslabel" + l).Text).ToArray();
        }

        static void AssertTree(ConfigurationForm form)
        {
            TreeView tree = Tree(form);
            Assert.Equal(new[] { "RTU", "Transfers", "Data points", K2configStrings("UnknownObjects") }, tree.Nodes.Cast<TreeNode>().Select(n => n.Text));
            Assert.Equal(new[] { "Input 1", "Input 2", "Input 3" }, tree.Nodes[2].Nodes.Cast<TreeNode>().Select(n => n.Text));
            tree.SelectedNode = tree.Nodes[2];
            DataGridView grid = Grid(form);
            Assert.Equal(3, grid.Rows.Count);
            Assert.Equal(new[] { "Id", "Caption", "Name", "Data type", "Archiving", "Exponent", "Scale division", "Unit" },
                grid.Columns.Cast<DataGridViewColumn>().Where(c => c.Visible).Select(c => c.HeaderText));
            Assert.Equal("Input 2", grid[1, 1].Value);
            Assert.Equal(new[] { "6", "1", "1", "1", "3", "1", "1" }, Status(form, "GlobalTotal", "GlobalDisabled", "GlobalObsoleted", "GlobalUnknown", "SectionTotal", "SectionDisabled", "SectionObsoleted"));
        }

        [Fact]
        public void ConfigurationFromTheDeviceAndFromAFileShowsItsTreeGridAndStatistics()
        {
            WithDeviceWindow((link, main, form) => AssertTree(form));

            string file = Path.Combine(dir, "plant" + ConfigurationForm.FileExtension);
            File.WriteAllBytes(file, TestConfiguration());
            RunSta(() =>
            {
                using (MainForm main = new MainForm())
                {
                    main.Show();
                    ConfigurationForm form = (ConfigurationForm)main.OpenFile(file);
                    Assert.Equal("plant" + ConfigurationForm.FileExtension, form.Text);
                    AssertTree(form);
                    main.Close();
                }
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

        /// <summary>Types the text into a cell as the user does: begin editing, type, end editing.</summary>
        static void Type(DataGridView grid, int column, int row, string text)
        {
            grid.CurrentCell = grid[column, row];
            Assert.True(grid.BeginEdit(true));
            grid.EditingControl.Text = text;
            grid.NotifyCurrentCellDirty(true);
            grid.EndEdit();
        }

        /// <summary>The text of the next message box, once it is closed.</summary>
        static Func<string> CloseNextMessageBoxText()
        {
            string text = null;
            OnDialog<Form>(box => { text = Field<string>(box, "msgbox_text"); box.Close(); }, box => box.GetType().Name == "MessageBoxForm");
            return () => text;
        }

        static void SelectCells(DataGridView grid, params int[] columnRows)
        {
            grid.ClearSelection();
            for (int i = 0; i < columnRows.Length; i += 2)
                grid[columnRows[i], columnRows[i + 1]].Selected = true;
        }

        [Fact]
        public void GridEditsCopiesConvertsAndDeletesValuesAndRefusesWhatConfValueRefuses()
        {
            WithDeviceWindow((link, main, form) =>
            {
                TreeView tree = Tree(form);
                DataGridView grid = Grid(form);
                tree.SelectedNode = tree.Nodes[2];
                Func<string> message = CloseNextMessageBoxText();
                Type(grid, 0, 0, "70000");
                Assert.EndsWith(string.Format(K2configStrings("Validation_Range_Format"), 0, 65535) + ".", message());
                message = CloseNextMessageBoxText();
                Type(grid, 0, 0, "0");
                Assert.EndsWith(string.Format(K2configStrings("Validation_Range_Format"), 1, 65535) + ".", message());
                Assert.Equal("1", grid[0, 0].Value);
                Assert.False(form.IsModified);
                Type(grid, 0, 0, "7");
                Assert.Equal("7", grid[0, 0].Value);
                Assert.True(form.IsModified);
                Assert.Equal(7u, ((ConfObject)tree.Nodes[2].Nodes[0].Tag).Id);

                SelectCells(grid, 0, 0, 1, 0);
                Click(form, "menuitemCopySelected");
                Assert.Equal("7\tInput 1", Clipboard.GetText());
                Click(form, "menuitemCopySelectedHeaders");
                Assert.Contains("Id\tCaption", Clipboard.GetText());
                Assert.Contains("7\tInput 1", Clipboard.GetText());

                SelectCells(grid, 1, 0);
                Click(form, "deleteToolStripMenuItem");
                Assert.Equal("Input", grid[1, 0].Value);
                Assert.Equal("Input", tree.Nodes[2].Nodes[0].Text);

                tree.SelectedNode = tree.Nodes[0];
                SelectCells(grid, 3, 0);
                Click(form, "convertIPToolStripMenuItem");
                Assert.Equal("16777343", Clipboard.GetText());
            });
        }
    }
}
