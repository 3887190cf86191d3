/*
 * Drives the device context menus of the connections window against a Device object. Each test
 * seeds the Device's binaries, files or service values, runs its body through WithDevice, and
 * clicks items on the tree nodes that Part finds. Prompts, dialogs, file pickers and message boxes
 * are answered by handlers registered before the click that raises them. Results that arrive later
 * are awaited with WaitFor. The checks then read the Device's state or the text a click returns.
 * The form, connection, dir and Tree come from ConnectionsWindowTests.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;
using DeviceStandIn;
using Evrivik.Classes;
using Evrivik.Config5;
using Evrivik.Devices;
using Evrivik.Protocols;
using K2config;
using Xunit;
using static Evrivik.Tests.K2configUi;

namespace Evrivik.Tests
{
    /// <summary>The device menus of the connections window, as the main window opens it, against the device stand-in.</summary>
    public class DeviceMenusTests : ConnectionsWindowTests
    {
        /// <summary>
        /// The device clock is read, then set to the PC's time and to a typed time. The RTC setup
        /// dialog is then confirmed twice: once untouched and once with a new time zone.
        /// </summary>
        [Fact]
        public void DateTimeIsReadAndSetToNowAndToAChosenTimeAndTheRTCSetupIsReadAndWritten()
        {
            // An offset of minus 400 days makes the read date differ from today's, so a match
            // proves the date came from the device.
            Device device = new Device(null) { ClockOffset = TimeSpan.FromDays(-400) };
            using (device)
                WithDevice(device, () =>
                {
                    // The date is formatted with the short date pattern "d" in the current
                    // culture. The text Click returns only has to contain it, so the time part and
                    // the wording around it are not checked.
                    Assert.Contains(DateTime.Now.AddDays(-400).ToString("d", CultureInfo.CurrentCulture), Click(Part("DateTime"), "menuitemDateTimeGet"));
                    Click(Part("DateTime"), "menuitemDateTimeSetCurrent");
                    // A window of plus or minus 5 seconds absorbs the time between reading the PC
                    // clock and the device storing it.
                    Assert.InRange(device.ClockOffset.TotalSeconds, -5, 5);

                    DateTime chosen = new DateTime(2021, 5, 6, 7, 8, 9);
                    // The answer is typed in the current culture's format and registered under the
                    // menu item's text before the click that asks for it.
                    OnInput(ItemText("menuitemDateTimeSet"), chosen.ToString(CultureInfo.CurrentCulture));
                    Click(Part("DateTime"), "menuitemDateTimeSet");
                    // The device clock keeps running after the set, so any time up to 10 seconds
                    // after the chosen moment is accepted.
                    Assert.InRange(device.Now, chosen, chosen.AddSeconds(10));

                    // A time zone that is not in the dialog's table is kept as the device sent it.
                    device.ServiceValues[PacketL7.IOA_RTCSetup] = new PacketL7Data(null) { Type = PacketL7ValueType.ShortBinary, Data = new Packet_RTCSetup { TimeZone = 100 }.ToShortBinary() };
                    // The dialog is confirmed untouched, so a change of TimeZone in the next check
                    // could only come from the dialog itself.
                    OnDialog<RTCSetupForm>(rtc => Field<Button>(rtc, "buttonOK").PerformClick());
                    Click(Part("DateTime"), "menuitemRTCSetup");
                    Assert.Equal(100, Packet_RTCSetup.ParseFrom(device.ServiceValues[PacketL7.IOA_RTCSetup].Data).TimeZone);
                    // In the second round the zone is changed to 4 through the combo box's
                    // SelectedValue before OK.
                    OnDialog<RTCSetupForm>(rtc =>
                    {
                        Field<ComboBox>(rtc, "comboboxTimeZone").SelectedValue = (sbyte)4;
                        Field<Button>(rtc, "buttonOK").PerformClick();
                    });
                    Click(Part("DateTime"), "menuitemRTCSetup");
                    Assert.Equal(4, Packet_RTCSetup.ParseFrom(device.ServiceValues[PacketL7.IOA_RTCSetup].Data).TimeZone);
                });
        }

        /// <summary>
        /// Writes the bytes into the test directory dir and returns the full path. The path is
        /// handed to the file dialog answer so the menu reads this file.
        /// </summary>
        string WriteFile(string name, byte[] data)
        {
            string path = Path.Combine(dir, name);
            File.WriteAllBytes(path, data);
            return path;
        }

        /// <summary>
        /// Builds a small firmware image: ASCII text with the version string, ended by a NUL,
        /// inside it. After such an image is written, the version item reports exactly this string
        /// (v01.02.0003 below), so the version is taken from the image's bytes.
        /// </summary>
        static byte[] Software(string version)
        {
            return System.Text.Encoding.ASCII.GetBytes("header " + version + "\0 code");
        }

        /// <summary>
        /// Firmware is written from a picked file and read back by version. Then a hex file and a
        /// plain file are dropped on the connection node. Finally the device is restarted and
        /// switched to another work mode.
        /// </summary>
        [Fact]
        public void SoftwareVersionFirmwareFromAFileOrADropRestartAndWorkMode()
        {
            Device device = new Device(null);
            using (device)
                WithDevice(device, () =>
                {
                    // A new Device reports v00.00.0000 before any firmware is written.
                    Assert.Equal("v00.00.0000", Click(Part("Software"), "menuitemSoftwareVersion"));
                    byte[] software = Software("v01.02.0003");
                    OnFileDialog(Field<OpenFileDialog>(form, "dialogOpenFile"), WriteFile("software.bin", software));
                    // Yes answers the confirmation the write asks for; the device must then hold
                    // exactly the file's bytes.
                    Click(Part("Software"), "menuitemSoftwareWrite", DialogResult.Yes);
                    Assert.Equal(software, device.Binaries[PacketL7.IOA_Software]);
                    Assert.Equal("v01.02.0003", Click(Part("Software"), "menuitemSoftwareVersion"));

                    // Dropped on the connection: a software file is the firmware, any other a file of the device.
                    int shown = 0;
                    // The handlers are chained. The first box, the question, is answered Yes and
                    // arms a handler for the next box. That handler counts and arms one more, so
                    // shown reaches 2 only when two boxes follow the question.
                    OnMessageBox(q => OnMessageBox(t => { shown++; OnMessageBox(u => shown++); }), DialogResult.Yes);
                    // new.hex holds Intel HEX records and notes.txt holds two raw bytes; both are
                    // dropped in one drag.
                    string[] files = { WriteFile("new.hex", System.Text.Encoding.ASCII.GetBytes(":05000000763031000024\n:00000001FF\n")), WriteFile("notes.txt", new byte[] { 7, 8 }) };
                    // The drop point lies 2 px inside the first tree node's bounds. It is
                    // converted to the screen, because DragEventArgs carries screen coordinates
                    // while node bounds are client coordinates.
                    Point at = Tree.PointToScreen(Tree.Nodes[0].Bounds.Location);
                    // Raise is given the handler name OnDragDrop and event data holding the two
                    // paths in the FileDrop format.
                    Raise(Tree, "OnDragDrop", new DragEventArgs(new DataObject(DataFormats.FileDrop, files), 0, at.X + 2, at.Y + 2, DragDropEffects.Copy, DragDropEffects.Copy));
                    Assert.True(WaitFor(() => shown == 2));
                    // A file that is not firmware lands in the device's file store under 0:/
                    // followed by its name.
                    Assert.Equal(new byte[] { 7, 8 }, device.Files["0:/notes.txt"]);
                    // The hex file becomes firmware: the device holds the five bytes its records
                    // carry, not the file's text.
                    Assert.Equal(new byte[] { 0x76, 0x30, 0x31, 0, 0 }, device.Binaries[PacketL7.IOA_Software]);

                    // Yes confirms the restart, which the Device counts.
                    Click(Part("Software"), "menuitemRestart", DialogResult.Yes);
                    Assert.Equal(1, device.Restarts);
                    ToolStripMenuItem workMode = Item(Part("Software"), "menuitemSoftwareWorkMode");
                    // The work mode item must be enabled before its submenu is used.
                    Assert.True(workMode.Enabled);
                    string done = null;
                    OnMessageBox(t => done = t);
                    // Service is chosen in the submenu. The text of the next message box, captured
                    // in done, marks that the change finished.
                    workMode.DropDownItems.Cast<ToolStripItem>().Single(i => i.Text == "Service").PerformClick();
                    Assert.True(WaitFor(() => done != null));
                    // After choosing Service, the device holds 1 as the WorkMode counter value.
                    Assert.Equal(1u, device.ServiceValues[PacketL7.IOA_WorkMode].CounterValue);
                });
        }

        /// <summary>
        /// Configuration binaries are read and written and open the configuration editor. Users are
        /// read into a second editor, the service user is set through a login dialog, and the
        /// EEPROM size is shown.
        /// </summary>
        [Fact]
        public void ServiceBinariesAreReadWrittenAndOpenedForEditingAndTheServiceUserIsChanged()
        {
            Device device = new Device(null);
            // The device starts with a configuration built by ConfigurationBinary that holds one
            // data point, id 100, captioned Input.
            device.Binaries[PacketL7.IOA_Configuration] = ConfigurationBinary(100, "Input", 4, 1);
            using (device)
                WithDevice(device, () =>
                {
                    TreeNode dataPoints = Part("DataPoints");
                    // Data point nodes exist only after a configuration has been read; before that
                    // the node is empty.
                    Assert.Empty(dataPoints.Nodes);
                    // The read reports the binary's length in bytes.
                    Assert.Contains(device.Binaries[PacketL7.IOA_Configuration].Length.ToString(), Click(Part("Configuration"), "menuitemConfigurationRead"));
                    // Each data point node is captioned as the caption, then the id in
                    // parentheses.
                    Assert.Equal(new[] { "Input (100)" }, dataPoints.Nodes.Cast<TreeNode>().Select(n => n.Text));

                    byte[] written = ConfigurationBinary(100, "Input", 4, 1, 101, "Door", 2, 0);
                    OnFileDialog(Field<OpenFileDialog>(form, "dialogOpenFile"), WriteFile("configuration.cfg", written));
                    // Yes confirms the write. The data point nodes are then rebuilt from the
                    // written binary, which now holds two points.
                    Click(Part("Configuration"), "menuitemConfigurationWrite", DialogResult.Yes);
                    Assert.Equal(written, device.Binaries[PacketL7.IOA_Configuration]);
                    Assert.Equal(2, dataPoints.Nodes.Count);

                    // Edit opens the configuration window with the kept binary; the users are read first.
                    Item(Part("Configuration"), "menuitemConfigurationEdit").PerformClick();
                    // Exactly one ConfigurationForm is an MDI child of the main window, and it is
                    // the one kept in the connection's UI data.
                    ConfigurationForm configurationForm = form.MdiParent.MdiChildren.OfType<ConfigurationForm>().Single();
                    Assert.Same(configurationForm, form.GetUIData(connection).ConfigurationForm);
                    Configuration users = new Configuration(Globals.GetConfDefinition(ConfDefinition.EldarixUsers));
                    // Set fills the new user object's values with "1", "1" and "Admin".
                    Set(users.AddObject(Eldarix.SectionUsersAddress, 1), "1", "1", "Admin");
                    device.Binaries[PacketL7.IOA_Users] = users.ToBinary();
                    // Editing without a template reads the users binary and opens a second
                    // ConfigurationForm. The read binary is kept in the UI data under IOA_Users.
                    Item(Part("Users"), "menuitemUsersEditWithoutTemplate").PerformClick();
                    Assert.True(WaitFor(() => form.MdiParent.MdiChildren.OfType<ConfigurationForm>().Count() == 2));
                    Assert.Equal(device.Binaries[PacketL7.IOA_Users], form.GetUIData(connection).Binaries[PacketL7.IOA_Users]);

                    // The login dialog is picked out by its title, which equals the menu item's
                    // text. It is given user 5 and the password secret, then OK.
                    OnDialog<Form>(login =>
                    {
                        Field<TextBox>(AllControls(login).OfType<LoginControl>().Single(), "textboxUserName").Text = "5";
                        Field<TextBox>(AllControls(login).OfType<LoginControl>().Single(), "textboxPassword").Text = "secret";
                        AllControls(login).OfType<Button>().First(b => b.DialogResult == DialogResult.OK).PerformClick();
                    }, login => login.Text == ItemText("menuitemUsersServiceUser"));
                    Click(Part("Users"), "menuitemUsersServiceUser");
                    // The stored value is a 4-byte user number followed by the password as
                    // PacketL4.EncryptPassword gives it, as text in Encoding.Default.
                    byte[] user = device.ServiceValues[PacketL7.IOA_ServiceUser].Data;
                    Assert.Equal(5u, BitConverter.ToUInt32(user, 0));
                    Assert.Equal(PacketL4.EncryptPassword("secret"), System.Text.Encoding.Default.GetString(user, 4, user.Length - 4));

                    // The EEPROM size that is read back contains Device.EepromSize.
                    Assert.Contains(Device.EepromSize.ToString(), Click(Part("EEPROM"), "menuitemEEPROMGetSize"));
                });
        }

        /// <summary>
        /// Product data, serial numbers, the COA, the mainboard number and the global error are
        /// each set through a prompt and read back.
        /// </summary>
        [Fact]
        public void ProductRTUMainboardGlobalErrorAndSerialNumbersAreSetAndRead()
        {
            // A non-zero global error, so both reading it and clearing it to 0 can be seen.
            Device device = new Device(null) { GlobalError = 5 };
            using (device)
                WithDevice(device, () =>
                {
                    string product = ItemText("menuitemProductSet");
                    // Inside the product dialog an input answer, Station 1, is registered, and the
                    // dialog's first text box gets 123456 before OK. Both values come back in the
                    // read.
                    OnDialog<Form>(f => { OnInput(product, "Station 1"); AllControls(f).OfType<TextBox>().First().Text = "123456"; AllControls(f).OfType<Button>().First(b => b.DialogResult == DialogResult.OK).PerformClick(); }, f => f.Text == product);
                    Click(Part("Product"), "menuitemProductSet");
                    string read = Click(Part("Product"), "menuitemProductGet");
                    Assert.Contains("123456", read);
                    Assert.Contains("Station 1", read);

                    // The serial numbers are typed one per line.
                    OnInput(ItemText("menuitemUserSerialNumbersEdit"), "11\r\n22");
                    Click(Part("UsersSerialNumbersList"), "menuitemUserSerialNumbersEdit");
                    // Two numbers become two 4-byte little-endian values: 11 and 22, each followed
                    // by three zero bytes.
                    Assert.Equal(new byte[] { 11, 0, 0, 0, 22, 0, 0, 0 }, device.Binaries[PacketL7.IOA_SerialNumbersList]);
                    // The numbers read back end the message joined by Environment.NewLine, so the
                    // check holds with either line ending.
                    Assert.EndsWith("11" + Environment.NewLine + "22", Click(Part("Product"), "menuitemProductSerialNumbersGet"));

                    OnInput(ItemText("menuitemRTUSetCOA"), "42");
                    Click(Part("RTU"), "menuitemRTUSetCOA");
                    // The COA typed as 42 ends the read-back message.
                    Assert.EndsWith("42", Click(Part("RTU"), "menuitemRTUGetCOA"));

                    OnInput(ItemText("menuitemMainboardSet"), "1234.56.78.90.1234");
                    Click(Part("Mainboard"), "menuitemMainboardSet");
                    Assert.EndsWith("1234.56.78.90.1234", Click(Part("Mainboard"), "menuitemMainboardGet"));

                    // The value 5 given in the constructor ends the message; the set item then
                    // leaves the device's global error at 0.
                    Assert.EndsWith("5", Click(Part("GlobalError"), "menuitemGlobalErrorGet"));
                    Click(Part("GlobalError"), "menuitemGlobalErrorSet");
                    Assert.Equal(0u, device.GlobalError);
                });
        }

        /// <summary>
        /// Data point values are set and refused. Archive records are shown and deleted per point
        /// and all at once, and default values are deleted.
        /// </summary>
        [Fact]
        public void DataPointValuesArchivesAndDefaultValuesAreSetShownAndDeleted()
        {
            Device device = new Device(null);
            // Two points, Input (100) and Door (101). The configuration is read first so that the
            // point nodes exist.
            device.Binaries[PacketL7.IOA_Configuration] = ConfigurationBinary(100, "Input", 4, 1, 101, "Door", 2, 0);
            using (device)
                WithDevice(device, () =>
                {
                    Click(Part("Configuration"), "menuitemConfigurationRead");
                    TreeNode input = Part("DataPoints").Nodes[0], door = Part("DataPoints").Nodes[1];
                    // Input gets two values in a row. Only the last stays as its value, while each
                    // one adds an archive row, as the grid shows below.
                    foreach (double value in new[] { 2.5, 3.5 })
                    {
                        OnInput(ItemText("menuitemDataPointSetValue"), value.ToString(CultureInfo.CurrentCulture));
                        Click(input, "menuitemDataPointSetValue");
                    }
                    Assert.Equal(3.5f, device.DataPoints[100].AnalogValue);
                    // x is not a number for Door. The set is refused, and the message names the
                    // rejected text.
                    OnInput(ItemText("menuitemDataPointSetValue"), "x");
                    Assert.Contains("x", Click(door, "menuitemDataPointSetValue"));
                    OnInput(ItemText("menuitemDataPointSetValue"), "1");
                    Click(door, "menuitemDataPointSetValue");

                    Item(Part("Archives"), "menuitemArchivesViewer").PerformClick();
                    Assert.True(WaitFor(() => form.MdiParent.MdiChildren.OfType<ArchivesForm>().Any()));
                    DataGridView grid = Field<DataGridView>(form.MdiParent.MdiChildren.OfType<ArchivesForm>().Single(), "gridData");
                    // Cell 1 of each row holds the point's name. The three rows are Input's two
                    // values and Door's one, in this order.
                    Assert.Equal(new[] { "Input (100)", "Input (100)", "Door (101)" }, grid.Rows.Cast<DataGridViewRow>().Select(r => (string)r.Cells[1].Value));

                    // Deleting Input's archive leaves no record with IOA 100.
                    Click(input, "menuitemDataPointDeleteArchive", DialogResult.Yes);
                    Assert.DoesNotContain(device.Archive, r => r.IOA == 100);
                    // Deleting Door's default value removes Door from the device's values.
                    Click(door, "menuitemDatapointDeleteDefaultValue", DialogResult.Yes);
                    Assert.False(device.DataPoints.ContainsKey(101));
                    // Input gets a value again. So when the configured archives are deleted next,
                    // Input counts as configured and Door does not.
                    OnInput(ItemText("menuitemDataPointSetValue"), "4.5");
                    Click(input, "menuitemDataPointSetValue");
                    // The configured archives are those of the points the device has a value of: the door's stays.
                    Click(Part("DataPoints"), "menuitemDatapointsDeleteAllConfiguredArchives", DialogResult.Yes);
                    // The record from Input's 4.5 set is gone, and Door's earlier record stays.
                    Assert.Equal(new uint[] { 101 }, device.Archive.Select(r => r.IOA));
                    // The Archives node's item deletes every record, whatever its point.
                    Click(Part("Archives"), "menuitemArchivesDeleteAll", DialogResult.Yes);
                    Assert.Empty(device.Archive);
                    Click(Part("DataPoints"), "menuitemDatapointsDeleteAllDefaultValues", DialogResult.Yes);
                    Assert.Empty(device.DataPoints);
                });
        }

        /// <summary>
        /// Dataflash information shows the written count. The statistics dialog shows the block
        /// total and the verdict of the check.
        /// </summary>
        [Fact]
        public void DataflashInformationAndStatisticsAreShown()
        {
            // FlashWritten is set to 1234, a value to look for in the information text.
            Device device = new Device(null) { FlashWritten = 1234 };
            using (device)
                WithDevice(device, () =>
                {
                    Assert.Contains("1234", Click(Part("Dataflash"), "menuitemDataflashInformation"));
                    object total = null;
                    string verdict = null;
                    // The dialog handler copies the values out and closes the dialog. verdict is
                    // set last, so it marks that both values were read.
                    OnDialog<DataFlashStatisticsDetailsForm>(dialog =>
                    {
                        total = Field<DataGridView>(dialog, "grid").Rows[0].Cells[3].Value;
                        verdict = Field<Label>(dialog, "labelTestResult").Text;
                        dialog.Close();
                    });
                    Item(Part("Dataflash"), "menuitemDataflashStatistics").PerformClick();
                    Assert.True(WaitFor(() => verdict != null));
                    // Cell 3 of the first row holds the number of blocks: the capacity divided by
                    // the block size.
                    Assert.Equal(Device.Capacity / Device.FlashBlockSize, total);
                    // The verdict equals the K2config resource text for a passed check.
                    Assert.Equal(K2configStrings("Message_DataflashCheck_OK"), verdict);
                });
        }

        /// <summary>
        /// The system log is shown as a hex dump and erased. System variables open in their own
        /// window and are erased, and a refresh then shows none.
        /// </summary>
        [Fact]
        public void SystemLogIsShownAndErasedAndSystemVariablesAreOpenedAndErased()
        {
            Device device = new Device(null);
            // Twenty bytes, 0 to 19: enough for one full dump line of 16 bytes and a second line
            // of 4.
            device.Binaries[PacketL7.IOA_SystemLog] = Enumerable.Range(0, 20).Select(i => (byte)i).ToArray();
            // Two system variables records: time, id, 16 value bytes.
            device.Binaries[PacketL7.IOA_SystemVariables] = new byte[44];
            // The 44 bytes are two records of 22 bytes, so the time takes 4 bytes and the id 2.
            // Byte 4 is the first record's id and byte 26 (22 + 4) the second's, giving ids 1 and
            // 2.
            device.Binaries[PacketL7.IOA_SystemVariables][4] = 1;
            device.Binaries[PacketL7.IOA_SystemVariables][26] = 2;
            using (device)
                WithDevice(device, () =>
                {
                    Item(Part("SystemLog"), "menuitemSystemLogRead").PerformClick();
                    Assert.True(WaitFor(() => form.MdiParent.MdiChildren.OfType<TextForm>().Any()));
                    string log = AllControls(form.MdiParent.MdiChildren.OfType<TextForm>().Single()).OfType<TextBox>().Single().Text;
                    // Each dump line is an 8-digit hex offset, two spaces, then the bytes in
                    // uppercase hex without spaces. The second line starts at offset 10 hex, with
                    // bytes 16 to 19.
                    Assert.StartsWith("00000000  000102030405060708090A0B0C0D0E0F", log);
                    Assert.Contains("00000010  10111213", log);
                    Click(Part("SystemLog"), "menuitemSystemLogEraseAll", DialogResult.Yes);
                    // Erasing leaves an empty log binary on the device, so the lookup still finds
                    // an entry.
                    Assert.Empty(device.Binaries[PacketL7.IOA_SystemLog]);

                    Item(Part("SystemVariables"), "menuitemSystemVariablesRead").PerformClick();
                    SystemVariablesForm variables = form.MdiParent.MdiChildren.OfType<SystemVariablesForm>().Single();
                    // The variables window is bound to this test's connection.
                    Assert.Same(connection, variables.Connection);
                    // Two rows, one for each 22-byte record.
                    Assert.True(WaitFor(() => Field<DataGridView>(variables, "gridData").Rows.Count == 2));
                    Click(Part("SystemVariables"), "menuitemSystemVariablesEraseAll", DialogResult.Yes);
                    // Refresh shows the erased list empty.
                    Field<ToolStripButton>(variables, "buttonRefresh").PerformClick();
                    Assert.True(WaitFor(() => Field<DataGridView>(variables, "gridData").Rows.Count == 0), "Refresh kept the erased variables");
                });
        }

        /// <summary>
        /// RFi firmware is sent to the device and takes effect only when changed. Then the
        /// connection's baud rate is switched, which restarts the device.
        /// </summary>
        [Fact]
        public void RFiSoftwareIsWrittenChangedAndReadAndTheBaudRateIsChanged()
        {
            Device device = new Device(null);
            using (device)
                WithDevice(device, () =>
                {
                    byte[] software = Software("v02.03.0004");
                    OnFileDialog(Field<OpenFileDialog>(form, "dialogOpenFile"), WriteFile("rfi.bin", software));
                    Click(Part("RFiSoftware"), "menuitemRFiSoftwareWrite", DialogResult.Yes);
                    // Writing alone leaves the reported RFi version at v00.00.0000; the change
                    // step below makes it v02.03.0004.
                    Assert.Equal("v00.00.0000", Click(Part("RFiSoftware"), "menuitemRFiSoftwareGet"));
                    Click(Part("RFiSoftware"), "menuitemRFiSoftwareChange", DialogResult.Yes);
                    Assert.Equal("v02.03.0004", Click(Part("RFiSoftware"), "menuitemRFiSoftwareGet"));

                    ToolStripMenuItem baudrates = Item(Tree.Nodes[0], "menuitemConnectionChangeBaudrate");
                    // Thirteen baud rates are offered under the connection node.
                    Assert.Equal(13, baudrates.DropDownItems.Count);
                    string done = null;
                    // Yes answers the question, and the next box's text marks that the change is
                    // done.
                    OnMessageBox(q => OnMessageBox(t => done = t), DialogResult.Yes);
                    baudrates.DropDownItems.Cast<ToolStripItem>().Single(i => i.Text == "19200 Bd").PerformClick();
                    Assert.True(WaitFor(() => done != null));
                    // The chosen rate is stored as the Eldarix.Baudrate value in the port speed
                    // counter, and the device has been restarted once.
                    Assert.Equal((uint)Eldarix.Baudrate.Bd19200, device.ServiceValues[PacketL7.IOA_PortSpeed].CounterValue);
                    Assert.Equal(1, device.Restarts);
                });
        }

        /// <summary>
        /// A failed login asks again through the login dialog. While the dialog is open,
        /// authorization is not sent over and over, and Cancel ends the connection.
        /// </summary>
        [Fact]
        public void AWrongPasswordAsksAgainWithoutARequestStormAndCancelEndsTheConnection()
        {
            Device device = new Device(null);
            using (device)
                WithDevice(device, () =>
                {
                    int logins = 0;
                    // Counts every layer-4 packet with the authorization control code sent on this
                    // connection.
                    connection.PacketL4Sent += (s, packet) => { if (packet.Control == PacketL4.CTR_Authorization) logins++; };
                    string shown = null;
                    OnDialog<Form>(login =>
                    {
                        // While the user is asked, the login is not sent again.
                        System.Threading.Thread.Sleep(1000);
                        // After a one-second pause that gives any repeated request time to be
                        // sent, this records the connection node's text and its number of child
                        // parts while the dialog is still open.
                        shown = Tree.Nodes[0].Text + " " + Tree.Nodes[0].Nodes.Count;
                        // Cancel is found among the buttons of the dialog's single
                        // FlowLayoutPanel.
                        login.Controls.OfType<FlowLayoutPanel>().Single().Controls.OfType<Button>().Single(b => b.DialogResult == DialogResult.Cancel).PerformClick();
                    }, login => login.Controls.OfType<LoginControl>().Any());
                    Assert.True(WaitFor(() => Tree.Nodes.Count == 0), "the connection did not end");
                    // During the prompt, the node shows the right None and no parts.
                    Assert.EndsWith(", " + AccessRight.None + ") 0", shown);
                    // The login must be sent at least once. Three is the most allowed, so repeated
                    // requests while the dialog waited would fail this check.
                    Assert.InRange(logins, 1, 3);
                    Assert.Equal(ConnectionState.Disconnected, connection.State);
                }, "bad");
        }

        /// <summary>
        /// The access right that the login grants decides which part nodes appear and which of
        /// their menu items are enabled.
        /// </summary>
        [Fact]
        public void TheRightTheDeviceGrantsShowsItsPartsAndOffersOnlyTheItemsOfThatRight()
        {
            // The login maps the device's values 1 to 3 to Write (PacketL4).
            Device device = new Device(null) { AccessRight = AccessRight.Read };
            using (device)
                WithDevice(device, () =>
                {
                    // The node's text ends with the granted right in parentheses.
                    Assert.EndsWith(", " + AccessRight.Write + ")", Tree.Nodes[0].Text);
                    // Under Write the EEPROM part is absent, while Configuration is present.
                    Assert.Null(Part("EEPROM"));
                    Assert.NotNull(Part("Configuration"));
                    // Each row holds a part node, then an item that must be enabled, then the
                    // items that must be disabled.
                    foreach (string[] offered in new[] {
                        new[] { "DateTime", "menuitemDateTimeSet" },
                        new[] { "Software", "menuitemSoftwareVersion", "menuitemSoftwareWrite" },
                        new[] { "Configuration", "menuitemConfigurationWrite", "menuitemConfigurationServiceUser", "menuitemConfigurationManufacturer" },
                        new[] { "Users", "menuitemUsersEdit", "menuitemUsersWrite" },
                        new[] { "Monitoring", "menuitemMonitoringShow", "menuitemGetData" },
                        new[] { "Product", "menuitemProductGet", "menuitemProductSet" },
                        new[] { "RTU", "menuitemRTUGetCOA", "menuitemRTUSetCOA" },
                        new[] { "Mainboard", "menuitemMainboardGet", "menuitemMainboardSet" },
                        new[] { "RFiSoftware", "menuitemRFiSoftwareGet", "menuitemRFiSoftwareChange", "menuitemRFiSoftwareWrite" },
                        new[] { "Archives", "menuitemArchivesViewer", "menuitemArchivesDeleteAll" },
                        new[] { "SystemLog", "menuitemSystemLogRead", "menuitemSystemLogEraseAll" },
                        new[] { "GlobalError", "menuitemGlobalErrorGet", "menuitemGlobalErrorSet" },
                        new[] { "UsersSerialNumbersList", "menuitemUserSerialNumbersGet", "menuitemUserSerialNumbersEdit" } })
                    {
                        Assert.True(Item(Part(offered[0]), offered[1]).Enabled, offered[1]);
                        foreach (string write in offered.Skip(2))
                            Assert.False(Item(Part(offered[0]), write).Enabled, write);
                    }
                    // A double click runs the first item the menu offers.
                    string text = null;
                    OnMessageBox(t => text = t);
                    // A left double click on the GlobalError node, raised through the tree's
                    // protected handler.
                    Raise(Tree, "OnNodeMouseDoubleClick", new TreeNodeMouseClickEventArgs(Part("GlobalError"), MouseButtons.Left, 2, 0, 0));
                    Assert.True(WaitFor(() => text != null));
                    // The first item of GlobalError reads the error, and a new Device reports 0.
                    Assert.EndsWith("0", text);
                });
        }

        /// <summary>
        /// Compiles SPL source from UTF-8 bytes and fails the test if compiling fails. It returns
        /// the compiler, whose Code, Resource and ZippedSource the test compares.
        /// </summary>
        static Evrivik.SPL.ASM.Compiler CompileSPL(string source)
        {
            Evrivik.SPL.ASM.Compiler compiler = new Evrivik.SPL.ASM.Compiler();
            Assert.True(compiler.Compile(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(source))));
            return compiler;
        }

        const string SPLSource = "ACTION Heat, 1\nstart:\n    MOV W1, 100\n    JMP start\nENDACTION\n";

        /// <summary>
        /// SPL source is read from the device and shown, then edited and written back with its
        /// compiled code and resources. A source that does not compile is refused with its line,
        /// and the device keeps the last good source.
        /// </summary>
        [Fact]
        public void SPLSourceIsReadAndShownThenEditedCompiledAndWrittenBackOrRefusedWithItsLine()
        {
            Device device = new Device(null);
            // The device holds the source zipped, as the compiler produces it.
            device.Files[Eldarix.SPLMainSourcePath] = CompileSPL(SPLSource).ZippedSource.ToArray();
            using (device)
                WithDevice(device, () =>
                {
                    Item(Part("SPLSource"), "menuitemSPLSourceRead").PerformClick();
                    Assert.True(WaitFor(() => form.MdiParent.MdiChildren.OfType<TextForm>().Any()));
                    // The shown text equals the source exactly, so the zip is unpacked and decoded
                    // as UTF-8 unchanged.
                    Assert.Equal(SPLSource, AllControls(form.MdiParent.MdiChildren.OfType<TextForm>().Single()).OfType<TextBox>().Single().Text);

                    Item(Part("SPLSource"), "menuitemSPLSourceEdit").PerformClick();
                    SPLSourceForm editor = form.MdiParent.MdiChildren.OfType<SPLSourceForm>().Single();
                    TextBox text = AllControls(editor).OfType<TextBox>().Single();
                    string changed = SPLSource.Replace("MOV W1, 100", "MOV W1, 200");
                    text.Text = changed;
                    // The editor is activated before the main window's File menu item is used on
                    // it.
                    editor.Activate();
                    string done = null;
                    OnMessageBox(t => done = t);
                    // The first item of the main menu strip is the File menu. Its save to device
                    // item is found by its resource text.
                    ToolStripMenuItem saveToDevice = ((ToolStripMenuItem)form.MdiParent.MainMenuStrip.Items[0]).DropDownItems.OfType<ToolStripMenuItem>().Single(i => i.Text == K2configStrings("Menu_FileSaveToDevice"));
                    saveToDevice.PerformClick();
                    Assert.True(WaitFor(() => done != null), "nothing was written");
                    Evrivik.SPL.ASM.Compiler expected = CompileSPL(changed);
                    // The written code and resource must equal a fresh compile of the changed
                    // source, at the paths the checks name.
                    Assert.Equal(expected.Code.ToArray(), device.Files["0:/spl/main.spx"]);
                    Assert.Equal(expected.Resource.ToArray(), device.Files["0:/spl/main.spr"]);
                    // The source is also written back zipped, as the entry main.spa.
                    Assert.Equal(changed, System.Text.Encoding.UTF8.GetString(Evrivik.Utils.UnzipFile(device.Files[Eldarix.SPLMainSourcePath], "main.spa").ToArray()));

                    // JMP nowhere names a label that does not exist, so the compile fails.
                    text.Text = changed.Replace("JMP start", "JMP nowhere");
                    string refused = null;
                    OnMessageBox(t => refused = t);
                    saveToDevice.PerformClick();
                    Assert.True(WaitFor(() => refused != null));
                    Assert.StartsWith(string.Format(K2configStrings("CompileError_Format"), 4, string.Empty), refused);
                    // After the refusal, the device still holds the source from the last good
                    // save.
                    Assert.Equal(changed, System.Text.Encoding.UTF8.GetString(Evrivik.Utils.UnzipFile(device.Files[Eldarix.SPLMainSourcePath], "main.spa").ToArray()));
                });
        }

        /// <summary>
        /// Templates are written two ways. The automatic write takes the template whose guid the
        /// configuration names, from the personal folder; the manual write takes a file picked in a
        /// dialog.
        /// </summary>
        [Fact]
        public void TheSettingsLibraryTheConfigurationNamesOrOneChosenIsWrittenToTheDevicesTemplateFile()
        {
            Evrivik.Config5.Templates.ConfigurationTemplateList named = new Evrivik.Config5.Templates.ConfigurationTemplateList { Type = Evrivik.Config5.Templates.ConfigurationTemplateListType.Configuration, Name = "Named" };
            Evrivik.Config5.Templates.ConfigurationTemplateList chosen = new Evrivik.Config5.Templates.ConfigurationTemplateList { Type = Evrivik.Config5.Templates.ConfigurationTemplateListType.Configuration, Name = "Chosen" };
            // CreateDirectory does nothing when the folder already exists.
            Directory.CreateDirectory(DeviceTemplates.PersonalFolder);
            string namedFile = Path.Combine(DeviceTemplates.PersonalFolder, "named.templx"), chosenFile = Path.Combine(dir, "chosen.templx");
            Evrivik.Config5.Templates.ConfigurationTemplatesManager.Save(namedFile, named);
            Evrivik.Config5.Templates.ConfigurationTemplatesManager.Save(chosenFile, chosen);
            // The device configuration names the personal-folder template by its guid.
            Configuration configuration = new Configuration(Globals.GetConfDefinition(ConfDefinition.EldarixConfiguration)) { ConfigurationTemplateGuid = named.Guid };
            Device device = new Device(null);
            device.Binaries[PacketL7.IOA_Configuration] = configuration.ToBinary();
            // Reads the header at offset 0 of the device's template file and returns the
            // configuration template guid it holds.
            Func<Guid> written = () => Evrivik.Config5.Templates.TemplatesBinaryHeader.FromBuffer(new BinaryBuffer(device.Files[Eldarix.TemplateBinaryPath]), 0).ConfigurationTemplateGuid;
            using (device)
                WithDevice(device, () =>
                {
                    Click(Part("Configuration"), "menuitemConfigurationWriteTemplatesAuto");
                    Assert.Equal(named.Guid, written());
                    byte[] file = device.Files[Eldarix.TemplateBinaryPath];
                    // The tail of the device file equals the named template file byte for byte, so
                    // the file is a header followed by the template.
                    Assert.Equal(File.ReadAllBytes(namedFile), file.Skip(file.Length - (int)new System.IO.FileInfo(namedFile).Length));
                    // The manual write takes its file from the open file dialog, answered here
                    // with the chosen template.
                    OnFileDialog(Field<OpenFileDialog>(form, "dialogOpenFile"), chosenFile);
                    Click(Part("Configuration"), "menuitemConfigurationWriteTemplatesManual");
                    Assert.Equal(chosen.Guid, written());
                });
        }
    }
}
