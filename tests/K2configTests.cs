/*
 * Drives the K2config windows on a separate STA window thread through xunit facts. Each fact gets
 * its own temporary settings folder, which the constructor hands to MainForm and Dispose deletes.
 * The facts reach the windows' private controls through Field, and they answer modal dialogs with
 * timers that OnDialog sets before the click that opens the dialog. One fact starts the whole
 * program and counts the free slots of its named semaphore before, during and after the run. Two
 * facts close one MainForm and open another on the same folder, to check what the first one saved.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using DeviceStandIn;
using Evrivik.Classes;
using Evrivik.Controls;
using Evrivik.Protocols;
using K2config;
using Xunit;
using static Evrivik.Tests.K2configUi;

// The K2config tests open windows in this process and count the Updater's semaphore: no test runs beside them.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Evrivik.Tests
{
    public class K2configTests : IDisposable
    {
        /// <summary>
        /// xunit makes a new instance for each fact, so every fact gets a new, empty folder with a
        /// unique name.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "k2config-test-" + Guid.NewGuid().ToString("N"));

        public K2configTests()
        {
            Directory.CreateDirectory(dir);
            // The folder is static on MainForm and is set before any window is created, so
            // tools.xml and the remembered documents are written to the temporary folder.
            MainForm.SettingsFolder = dir;
        }

        public void Dispose()
        {
            // The deletion is recursive because the facts leave files such as tools.xml, ran.txt
            // and variables.atsat behind.
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Takes one slot without waiting and gives it back; Release returns the count from before
        /// the release, so adding one gives the free count before WaitOne. For example, with 3
        /// slots free, WaitOne leaves 2, Release returns 2, and the method gives 3. With no free
        /// slot, the assertion fails.
        /// </summary>
        static int FreeSlots(Semaphore semaphore)
        {
            Assert.True(semaphore.WaitOne(0));
            return semaphore.Release() + 1;
        }

        [Fact]
        public void MainWindowShowsConnectionsAndReleasesTheSemaphoreSlot()
        {
            RunSta(() =>
            {
                // Uses the same name and counts as Program, so when the program's semaphore
                // already exists this opens that one and its current count is what gets measured.
                using (Semaphore semaphore = new Semaphore(Program.MaxInstanceCount, Program.MaxInstanceCount, Program.InstanceGuid.ToString()))
                {
                    int before = FreeSlots(semaphore), during = -1;
                    bool shown = false;
                    EventHandler idle = null;
                    // Runs once the message loop started by Program.Run goes idle, which is after
                    // the main window and its children have shown.
                    idle = delegate
                    {
                        // Unsubscribes first, so the checks run only once even though the loop
                        // goes idle many times.
                        Application.Idle -= idle;
                        MainForm main = Application.OpenForms.OfType<MainForm>().Single();
                        shown = main.MdiChildren.Contains(ActiveConnectionsForm.Instance) && ActiveConnectionsForm.Instance.Visible;
                        during = FreeSlots(semaphore);
                        // Closing the main window ends Program.Run, so control returns to the
                        // assertions below.
                        main.Close();
                    };
                    Application.Idle += idle;
                    Program.Run();
                    Assert.True(shown);
                    // The running program holds one slot, and after it ends that slot is free
                    // again.
                    Assert.Equal(before - 1, during);
                    Assert.Equal(before, FreeSlots(semaphore));
                }
            });
        }

        [Fact]
        public void TcpConnectionFromTheDialogShowsTheDeviceOnlineWithItsAccessRightThenDisconnectsAndLogsOut()
        {
            using (Device device = new Device(null) { AccessRight = AccessRight.System })
            {
                // The port is read back later from device.Port.
                device.Start(0);
                RunSta(() =>
                {
                    using (MainForm main = new MainForm())
                    {
                        main.Show();
                        bool refused = false;
                        // Must be set up before the menu click: the click shows the dialog modally
                        // and returns only after it closes, and the timer ticks inside that modal
                        // loop.
                        OnDialog<TcpSettingsForm>(dialog =>
                        {
                            // Set up before the first OK, so the message box that the refused
                            // empty address may show is closed and PerformClick returns.
                            CloseNextMessageBox();
                            Field<Button>(dialog, "buttonOK").PerformClick();
                            // A refused OK leaves the dialog open with no result.
                            refused = dialog.Visible && dialog.DialogResult == DialogResult.None;
                            Field<TextBox>(dialog, "textboxAddress").Text = "127.0.0.1";
                            Field<NumericUpDown>(dialog, "numericPort").Value = device.Port;
                            LoginControl login = Field<LoginControl>(dialog, "loginControl");
                            Field<TextBox>(login, "textboxUserName").Text = "1";
                            Field<TextBox>(login, "textboxPassword").Text = "1234";
                            Field<Button>(dialog, "buttonOK").PerformClick();
                        });
                        // Menu texts come from the localized Strings resource, so they are looked
                        // up the same way rather than written out.
                        ToolStripMenuItem menu = main.MainMenuStrip.Items.OfType<ToolStripMenuItem>().Single(i => i.Text == K2configStrings("Menu_Connection"));
                        menu.DropDownItems.Cast<ToolStripItem>().Single(i => i.Text == K2configStrings("Menu_ConnectionTcp")).PerformClick();
                        Assert.True(refused, "an empty address was taken");

                        ActiveConnectionsForm connections = ActiveConnectionsForm.Instance;
                        System.Windows.Forms.TreeView tree = Field<System.Windows.Forms.TreeView>(connections, "treeviewConnections");
                        // The node text is expected to end with the state and the right the device
                        // granted, for example "(Connected, System)".
                        string online = "(" + ConnectionState.Connected + ", " + AccessRight.System + ")";
                        // The connection is made after the dialog closes, so messages are pumped
                        // until the node shows online.
                        Assert.True(WaitFor(() => tree.Nodes.Count == 1 && tree.Nodes[0].Text.EndsWith(online)), "not online: " + (tree.Nodes.Count > 0 ? tree.Nodes[0].Text : "no node"));
                        Connection connection = (Connection)tree.Nodes[0].Tag;
                        Field<ToolStripButton>(connections, "toolbuttonDisconnect").PerformClick();
                        Assert.Empty(tree.Nodes);
                        Assert.Equal(ConnectionState.Disconnected, connection.State);

                        // Reconnects with the settings kept on the connection, to check that
                        // logging out removes the node just as disconnecting does.
                        connection = connections.Connect(connection.InitializationSettings);
                        Assert.True(WaitFor(() => tree.Nodes.Count == 1 && tree.Nodes[0].Text.EndsWith(online)));
                        Field<ToolStripButton>(connections, "buttonLogout").PerformClick();
                        Assert.Empty(tree.Nodes);
                        Assert.Equal(ConnectionState.Disconnected, connection.State);
                        main.Close();
                    }
                });
            }
        }

        [Fact]
        public void SerialAndRFiTelitDialogsFillFromPresetsAndGiveBackTheChosenSettings()
        {
            RunSta(() =>
            {
                using (SerialSettingsForm dialog = new SerialSettingsForm())
                {
                    // Starts from empty settings so that the values checked below can only come
                    // from the preset and the edited port.
                    dialog.Settings = new SerialCommSettings();
                    dialog.Show();
                    Field<ComboBox>(dialog, "comboboxDefaults").SelectedItem =
                        ConnectionTemplateDefaults.SerialDefaults.Single(r => r.Settings == ConnectionTemplateDefaults.Serial_EldarixE_Opto);
                    Field<SerialCommSettingsControl>(dialog, "serialCommSettingsControl").ComboBoxPortName.Text = "/dev/ttyS7";
                    Field<Button>(dialog, "buttonOK").PerformClick();
                    Assert.Equal(DialogResult.OK, dialog.DialogResult);
                    SerialCommSettings settings = (SerialCommSettings)dialog.Settings;
                    Assert.Equal("/dev/ttyS7", settings.PortName);
                    Assert.Equal(9600, settings.BaudRate);
                    Assert.Equal(8u, settings.Layer2PreambleLength);
                    // The preset's own port stays COM1, so editing the dialog changed the returned
                    // settings and not the shared preset.
                    Assert.Equal("COM1", ConnectionTemplateDefaults.Serial_EldarixE_Opto.PortName);
                }
                using (RFiTelitSettingsForm dialog = new RFiTelitSettingsForm())
                {
                    // Mode and subband start at values other than the preset's 9 and 10, so the
                    // assertions show that the preset was applied.
                    dialog.Settings = new RFiTelitCommSettings { Mode = 1, Subband = 0 };
                    dialog.Show();
                    Field<ComboBox>(dialog, "comboboxDefaults").SelectedItem = ConnectionTemplateDefaults.RFiTelitDefaults[3];
                    Field<NumericUpDown>(dialog, "numericDestinationLogicalAddress").Value = 1234;
                    Field<Button>(dialog, "buttonOK").PerformClick();
                    Assert.Equal(DialogResult.OK, dialog.DialogResult);
                    RFiTelitCommSettings settings = dialog.RFiSettings;
                    Assert.Equal(9, settings.Mode);
                    Assert.Equal(10, settings.Subband);
                    Assert.Equal(8u, settings.Layer2PreambleLength);
                    Assert.Equal(1234u, settings.DestinationLogicalAddress);
                    // Only the logical address was set, yet the physical address is expected to
                    // equal it.
                    Assert.Equal(1234u, settings.DestinationPhysicalAddress);
                }
            });
        }

        [Fact]
        public void ExternalToolIsSavedShownAfterRestartAndRun()
        {
            // The tool writes this file, and only its presence shows that the process ran.
            string mark = Path.Combine(dir, "ran.txt");
            RunSta(() =>
            {
                using (MainForm main = new MainForm())
                {
                    main.Show();
                    // Answers the external tools dialog that the first Tools item opens modally.
                    OnDialog<ExternalToolsForm>(form =>
                    {
                        Field<Button>(form, "buttonAdd").PerformClick();
                        Field<TextBox>(form, "textboxTitle").Text = "Mark";
                        Field<TextBox>(form, "textboxCommand").Text = "/bin/sh";
                        Field<TextBox>(form, "textboxArguments").Text = "-c \"echo ran > '" + mark + "'\"";
                        Field<Button>(form, "buttonOK").PerformClick();
                    });
                    // The first item of the Tools menu is expected to open the external tools
                    // dialog.
                    ToolsMenu(main).DropDownItems[0].PerformClick();
                    main.Close();
                }
                // Checks after the first window closes that the tool was written to tools.xml in
                // the settings folder.
                Assert.Contains("Mark", File.ReadAllText(Path.Combine(dir, "tools.xml")));
                using (MainForm main = new MainForm())
                {
                    main.Show();
                    // The new window builds its Tools menu from the saved file, so the item "Mark"
                    // exists only if the save and reload worked.
                    ToolStripItem tool = ToolsMenu(main).DropDownItems.Cast<ToolStripItem>().Single(i => i.Text == "Mark");
                    tool.PerformClick();
                    main.Close();
                }
            });
            // The tool runs as a separate /bin/sh process, so the file is polled up to 100 times
            // at 100 ms, about 10 seconds.
            for (int i = 0; i < 100 && !File.Exists(mark); i++) Thread.Sleep(100);
            Assert.True(File.Exists(mark));
        }

        static ToolStripMenuItem ToolsMenu(MainForm main)
        {
            return main.MainMenuStrip.Items.OfType<ToolStripMenuItem>().Single(i => i.Text == K2configStrings("Menu_Tools"));
        }

        [Fact]
        public void OpenDocumentIsRestoredAtTheNextStart()
        {
            // Two system variables records: device time, variable id, 16 value bytes.
            string file = Path.Combine(dir, "variables.atsat");
            // Each record is appended at the current buffer size: the first at 0 and the second at
            // 22 (4 + 2 + 16 bytes), with times 1000 and 2000.
            BinaryBuffer buffer = new BinaryBuffer();
            for (ushort id = 1; id <= 2; id++)
            {
                long at = buffer.Size;
                buffer.SetUInt32(at, 1000u * id);
                buffer.SetUInt16(at + 4, id);
                buffer.SetBlock(at + 6, new byte[16]);
            }
            buffer.WriteTo(file);
            RunSta(() =>
            {
                using (MainForm main = new MainForm())
                {
                    main.Show();
                    // The document is opened and the window closed, so the second window can only
                    // show it by restoring it from the settings.
                    main.OpenFile(file);
                    main.Close();
                }
                using (MainForm main = new MainForm())
                {
                    main.Show();
                    SystemVariablesForm restored = main.MdiChildren.OfType<SystemVariablesForm>().Single();
                    Assert.Equal(file, restored.FileName);
                    // The grid shows one row for each of the two records written above.
                    Assert.Equal(2, Field<DataGridView>(restored, "gridData").Rows.Count);
                    main.Close();
                }
            });
        }
    }
}
