using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DeviceStandIn;
using Evrivik.Classes;
using Evrivik.Config5;
using Evrivik.Config5.Templates;
using Evrivik.Protocols;
using K2config;
using Xunit;
using static Evrivik.Tests.K2configUi;

namespace Evrivik.Tests
{
    /// <summary>
    /// The windows of the connections window's Monitoring and Settings menus, opened as its handlers open them, on a
    /// device stand-in whose configuration names template libraries kept among the user's libraries.
    /// </summary>
    public class MonitoringTests : ConnectionsWindowTests
    {
        /// <summary>A library of the type whose template "main" holds the controls.</summary>
        static ConfigurationTemplateList Library(ConfigurationTemplateListType type, params Func<ConfigurationTemplate, ConfigurationTemplateBaseControl>[] controls)
        {
            // The caption is built from the type, so a Monitoring library is captioned "Monitoring
            // library", as the change-template fact expects.
            ConfigurationTemplateList list = new ConfigurationTemplateList { Type = type, Caption = type + " library", Name = type.ToString() };
            ConfigurationTemplate main = new ConfigurationTemplate(list, "main") { Caption = "Main" };
            // Each factory gets the template, so the control it returns belongs to "main" before
            // it is added to that template's list.
            list["main"] = main;
            foreach (Func<ConfigurationTemplate, ConfigurationTemplateBaseControl> control in controls)
                main.Controls.Add(control(main));
            return list;
        }

        /// <summary>Saves the library among the user's libraries and gives its file.</summary>
        static string Save(ConfigurationTemplateList list)
        {
            // The personal folder may not exist yet in a fresh settings folder; creating it again
            // is harmless.
            Directory.CreateDirectory(DeviceTemplates.PersonalFolder);
            // The file is named by the library's GUID, which is how the device configuration
            // refers to it.
            string file = Path.Combine(DeviceTemplates.PersonalFolder, list.Guid + ConfigurationTemplatesManager.FileExtension);
            ConfigurationTemplatesManager.Save(file, list);
            return file;
        }

        /// <summary>A device stand-in whose configuration (data points 100, Temperature, analog in C, and 101, Door, digital) names the libraries.</summary>
        static Device DeviceNaming(Guid monitoring, Guid settings, AccessRight right = AccessRight.Admin)
        {
            // The data points are added in the order Temperature then Door, which is the order the
            // get-data list is expected to show.
            Configuration configuration = new Configuration(Globals.GetConfDefinition(2));
            foreach (string[] point in new[] { new[] { "100", "Temperature", "4", "C" }, new[] { "101", "Door", "2", "" } })
            {
                ConfObject obj = configuration.AddObject(Evrivik.Devices.Eldarix.SectionDatapointsAddress, 1);
                string[] names = { "Id", "Caption", "DataType", "DispUnit", "Name", "DispScaleDivision" };
                // Appends the name and the scale division, for example 100 gives 100, Temperature,
                // 4, C, DP100, 1, matching the six parameter names by position.
                string[] values = point.Concat(new[] { "DP" + point[0], "1" }).ToArray();
                for (int i = 0; i < names.Length; i++)
                    obj.Values[obj.Item.GetParameter(names[i]).Id].SetValue(values[i]);
            }
            // Guid.Empty passed here means the configuration names no library of that kind.
            configuration.MonitoringTemplateGuid = monitoring;
            configuration.ConfigurationTemplateGuid = settings;
            Device device = new Device(null) { AccessRight = right };
            // The device serves the configuration as its binary at the configuration IOA.
            device.Binaries[PacketL7.IOA_Configuration] = configuration.ToBinary();
            return device;
        }

        /// <summary>Clicks the item of the part's menu and gives the window it opened in the main window.</summary>
        T Open<T>(string part, string item, Func<T, bool> which = null) where T : Form
        {
            Item(Part(part), item).PerformClick();
            // Looks among the MDI children of the window that holds the connections window, since
            // opened windows are siblings of that form.
            Func<T> opened = () => form.MdiParent.MdiChildren.OfType<T>().FirstOrDefault(which ?? (f => true));
            // Windows may open after the click returns, so messages are pumped until one matching
            // which appears.
            Assert.True(WaitFor(() => opened() != null), item + " opened no window");
            return opened();
        }

        static PacketL7Data Analog(uint ioa, float value)
        {
            return new PacketL7Data(null) { Type = PacketL7ValueType.Analog, IOA = ioa, AnalogValue = value };
        }

        static ConfigurationTemplateWorkspace Workspace(Form form)
        {
            return Field<ConfigurationTemplateWorkspace>(form, "workspace");
        }

        [Fact]
        public void MonitoringShowsTheDevicesValuesFollowsTheirChangesAndSendsACheckBoxCommand()
        {
            // The progress bar spans 0 to 50 and the controls sit at Y 0, 40 and 80, so their
            // panels do not overlap.
            ConfigurationTemplateList library = Library(ConfigurationTemplateListType.Monitoring,
                t => new MonitoringTemplateNumericValueControl(t) { IOA = 100 },
                t => new MonitoringTemplateProgressControl(t) { IOA = 100, Minimum = 0, Maximum = 50, Y = 40 },
                t => new MonitoringTemplateCheckBoxControl(t) { IOA = 101, CheckedValue = "1", CheckedText = "Open", UncheckedValue = "0", UncheckedText = "Closed", Y = 80 });
            Save(library);
            using (Device device = DeviceNaming(library.Guid, Guid.Empty))
            {
                device.SetValue(Analog(100, 25f));
                device.SetValue(new PacketL7Data(null) { Type = PacketL7ValueType.Digital, IOA = 101, DigitalValue = 0 });
                WithDevice(device, () =>
                {
                    ConfigurationTemplateWorkspace workspace = Workspace(Open<MonitoringForm>("Monitoring", "menuitemMonitoringShow"));
                    Evrivik.Devices.DeviceDataPoint temperature = workspace.DeviceConfiguration.DataPoints.FindDataPoint(100);
                    Label value = workspace.Controls.OfType<MonitoringTemplateNumericValuePanel>().Single().LabelValue;
                    ProgressBar progress = workspace.Controls.OfType<MonitoringTemplateProgressBarPanel>().Single().ProgressBar;
                    CheckBox door = workspace.Controls.OfType<MonitoringTemplateCheckBoxPanel>().Single().CheckBox;

                    // The expected text is built with the data point's own formatting plus the
                    // unit from the configuration, so it does not depend on number format.
                    Assert.True(WaitFor(() => value.Text == temperature.ValueToString(25f, null, null) + " C"), "actual data: " + value.Text);
                    // 25 on a 0 to 50 range is expected to show as 50, and 40 later as 80, so the
                    // bar shows percent of the range.
                    Assert.Equal(50, progress.Value);
                    Assert.Equal("Closed", door.Text);
                    // The new value is pushed by the device without a read, so the label must
                    // follow the device's spontaneous data.
                    device.SetValue(Analog(100, 40f));
                    Assert.True(WaitFor(() => value.Text == temperature.ValueToString(40f, null, null) + " C"), "spontaneous data: " + value.Text);
                    Assert.Equal(80, progress.Value);

                    // Checking the box is expected to send its CheckedValue "1" to data point 101
                    // on the device.
                    door.Checked = true;
                    Assert.True(WaitFor(() => device.DataPoints[101].DigitalValue == 1), "no command");
                });
            }
        }

        [Fact]
        public void EditedTemplatesAreSavedAndTheMonitoringViewShowsTheChange()
        {
            ConfigurationTemplateList monitoring = Library(ConfigurationTemplateListType.Monitoring,
                t => new MonitoringTemplateNumericValueControl(t) { IOA = 100, Width = 160, Height = 24 });
            Save(monitoring);
            ConfigurationTemplateList settings = Library(ConfigurationTemplateListType.Application,
                t => new ConfigurationTemplateAppendFileControl(t) { Width = 100, Height = 24 });
            // The extra template "pump" gives the append-file dialog a second template to choose.
            settings["pump"] = new ConfigurationTemplate(settings, "pump") { Caption = "Pump" };
            string settingsFile = Save(settings);
            using (Device device = DeviceNaming(monitoring.Guid, settings.Guid))
                WithDevice(device, () =>
                {
                    // Monitoring: a text control is added, the numeric value control is moved and resized.
                    Config5TemplatesEditorForm editor = Open<Config5TemplatesEditorForm>("Monitoring", "menuitemMonitoringEditTemplate");
                    // The first Add item appends a control that the view later shows as the
                    // template's last control.
                    Field<ToolStripDropDownButton>(editor, "buttonAdd").DropDownItems[0].PerformClick();
                    ConfigurationTemplateDesignPanel numeric = Workspace(editor).Controls.OfType<ConfigurationTemplateDesignPanel>().Single(p => p.Tag is MonitoringTemplateNumericValueControl);
                    // Dragging from inside the 160 by 24 panel by 20 and 30 moves it from the
                    // origin to 20, 30.
                    TemplatesTests.Mouse(numeric, "OnMouseDown", 80, 12);
                    TemplatesTests.Mouse(numeric, "OnMouseMove", 100, 42);
                    TemplatesTests.Mouse(numeric, "OnMouseUp", 100, 42);
                    // Starts at 158, 22, near the panel's lower right corner, so dragging by 40
                    // and 16 resizes it from 160 by 24 to 200 by 40.
                    TemplatesTests.Mouse(numeric, "OnMouseDown", 158, 22);
                    TemplatesTests.Mouse(numeric, "OnMouseMove", 198, 38);
                    TemplatesTests.Mouse(numeric, "OnMouseUp", 198, 38);
                    Assert.True(editor.IsModified);
                    editor.Save();
                    Assert.False(editor.IsModified);
                    ConfigurationTemplateWorkspace view = Workspace(Open<MonitoringForm>("Monitoring", "menuitemMonitoringShow"));
                    // The result of both drags, read back from the saved library by a newly opened
                    // view.
                    Assert.Equal(new Rectangle(20, 30, 200, 40), view.Controls.OfType<MonitoringTemplateNumericValuePanel>().Single().Bounds);
                    Assert.IsType<ConfigurationTemplateGraphicControl>(view.Template.Controls.Last());

                    // Settings: the append-file control's properties are set in its dialog.
                    editor = Open<Config5TemplatesEditorForm>("Settings", "menuitemSettingsEditTemplate", f => f.FileName == settingsFile);
                    // Set up before the double-click that opens the control's properties dialog
                    // modally.
                    OnDialog<Config5TemplatesAppendFileControlForm>(dialog =>
                    {
                        Field<ComboBox>(dialog, "comboboxTemplate").SelectedValue = "pump";
                        Field<ComboBox>(dialog, "comboboxConfiguration").Text = "pump.cfg";
                        Field<TextBox>(dialog, "textboxLinkText").Text = "Add a pump";
                        Field<ToolStripMenuItem>(dialog, "menuitemButton").PerformClick();
                        Field<Button>(dialog, "buttonOK").PerformClick();
                    });
                    // The first workspace control is the append-file control's panel, the only
                    // control in the settings template's "main".
                    Raise(Workspace(editor).Controls[0], "OnDoubleClick", EventArgs.Empty);
                    editor.Save();
                });
            // Reloads the file after the window work ends, so the values can only come from the
            // saved file.
            ConfigurationTemplateAppendFileControl saved = (ConfigurationTemplateAppendFileControl)ConfigurationTemplatesManager.Load(settingsFile)["main"].Controls.Single();
            Assert.Equal(new object[] { "pump", "pump.cfg", "Add a pump", LinkControlStyle.Button },
                new object[] { saved.TemplateName, saved.ConfigFilePath, saved.LinkText, saved.Style });
        }

        [Fact]
        public void TheTemplateTheDeviceUsesIsChangedAndRemoved()
        {
            // Two monitoring libraries are saved; only Spare's caption is changed, so the other
            // keeps the caption "Monitoring library".
            ConfigurationTemplateList plant = Library(ConfigurationTemplateListType.Monitoring), spare = Library(ConfigurationTemplateListType.Monitoring);
            spare.Caption = "Spare";
            Save(plant);
            Save(spare);
            // A configuration-type library is saved as well, so the list can show that it is not
            // offered for monitoring.
            Save(Library(ConfigurationTemplateListType.Configuration));
            using (Device device = DeviceNaming(plant.Guid, Guid.Empty))
            {
                // Decodes the configuration the device now stores and gives its monitoring library
                // GUID, so the change is read from the device and not from the window.
                Func<Guid> onDevice = () =>
                {
                    Configuration configuration = new Configuration(Globals.GetConfDefinition(2));
                    configuration.FromBinary(device.Binaries[PacketL7.IOA_Configuration], 0, device.Binaries[PacketL7.IOA_Configuration].Length);
                    return configuration.MonitoringTemplateGuid;
                };
                WithDevice(device, () =>
                {
                    List<string> offered = null;
                    // Answers the library choice dialog, found by its localized title.
                    OnDialog<Form>(dialog =>
                    {
                        ListBox libraries = dialog.Controls.OfType<ListBox>().Single();
                        offered = libraries.Items.Cast<ConfigurationTemplateListInformation>().Select(i => i.Caption).ToList();
                        libraries.SelectedIndex = offered.IndexOf("Spare");
                        ((Button)dialog.AcceptButton).PerformClick();
                    }, dialog => dialog.Text == K2configStrings("ChangeTemplate"));
                    Click(Part("Monitoring"), "menuitemMonitoringChangeTemplate");
                    // Sorted because the list order is not checked; the configuration library is
                    // absent from the list.
                    Assert.Equal(new[] { "Monitoring library", "Spare" }, offered.OrderBy(c => c));
                    Assert.Equal(spare.Guid, onDevice());

                    // The removal is answered Yes.
                    Click(Part("Monitoring"), "menuitemMonitoringRemoveTemplate", DialogResult.Yes);
                    Assert.Equal(Guid.Empty, onDevice());
                    // The window's own copy of the configuration matches what the device now
                    // stores.
                    Assert.Equal(device.Binaries[PacketL7.IOA_Configuration], form.GetUIData(connection).Binaries[PacketL7.IOA_Configuration]);
                });
            }
        }

        [Fact]
        public void WhatTheRightOrTheDevicesLibrariesDoNotAllowIsNotOffered()
        {
            ConfigurationTemplateList library = Library(ConfigurationTemplateListType.Monitoring);
            Save(library);
            // The settings GUID names no saved library.
            Guid missing = Guid.NewGuid();
            using (Device device = DeviceNaming(library.Guid, missing, AccessRight.System))
                WithDevice(device, () =>
                {
                    // The get-data form wants the top right; the settings library is not among the libraries.
                    Assert.False(Item(Part("Monitoring"), "menuitemGetData").Enabled);
                    // Click gives back the text of the message shown; it is expected to name the
                    // missing GUID.
                    Assert.Equal(string.Format(K2configStrings("Message_TemplateNotFound_Format"), missing), Click(Part("Settings"), "menuitemSettingsEditTemplate"));
                    // Nothing opened beside the connections window itself.
                    Assert.Equal(new Form[] { form }, form.MdiParent.MdiChildren);
                    // The monitoring library exists, so its view still opens with this right.
                    Open<MonitoringForm>("Monitoring", "menuitemMonitoringShow");
                });
        }

        [Fact]
        public void GetDataReadsThePickedDataPoints()
        {
            using (Device device = DeviceNaming(Guid.Empty, Guid.Empty))
            {
                device.SetValue(Analog(100, 12.5f));
                WithDevice(device, () =>
                {
                    GetDataForm getData = Open<GetDataForm>("Monitoring", "menuitemGetData");
                    ListView points = Field<ListView>(getData, "listviewDataPoints");
                    // Rows show the data point captions in the configuration's order.
                    Assert.Equal(new[] { "Temperature", "Door" }, points.Items.Cast<ListViewItem>().Select(i => i.Text));
                    points.Items[0].Checked = points.Items[1].Checked = true;
                    Field<ToolStripButton>(getData, "buttonRead").PerformClick();
                    string expected = ((Evrivik.Devices.DeviceDataPoint)points.Items[0].Tag).ValueToString(12.5f, null, null) + " C";
                    // Waits until both rows have a value column, the first with the formatted 12.5
                    // and the unit.
                    Assert.True(WaitFor(() => points.Items[0].SubItems[2].Text == expected && points.Items[1].SubItems[2].Text != string.Empty), points.Items[0].SubItems[2].Text);
                    // The device has no value of the door: its row says why.
                    Assert.NotEqual(string.Empty, points.Items[1].SubItems[2].Text);
                });
            }
        }
    }
}
