/*
 * Tests build configuration and monitoring templates in code, show them in a
 * ConfigurationTemplateWorkspace on a real form, and check what the panels show and what edits
 * write back. BuildConfiguration supplies a definition whose one section and item cover text,
 * enum, bit field, binary, custom, date and read-only parameters, plus one object with values set.
 * BuildItemTemplate and ShowMonitoring add templates showing those values or two device data
 * points. Mouse drives design panels by calling protected Control handlers through reflection.
 * Other tests save and load template libraries and the binary header, and check the editor boxes
 * on their own.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Evrivik.Classes;
using Evrivik.Config5;
using Evrivik.Config5.Templates;
using Evrivik.Controls;
using Evrivik.Devices;
using Xunit;
using EvrivikEnum = Evrivik.Classes.Enum;

namespace Evrivik.Tests
{
    /// <summary>The template tests make WinForms controls: their collection runs alone, never beside another.</summary>
    [CollectionDefinition("Templates", DisableParallelization = true)]
    public class TemplatesCollection
    {
    }

    /// <summary>Templates (Evrivik.Config5.Templates) and the editor controls (Evrivik.Controls), under Xvfb.</summary>
    [Collection("Templates")]
    public class TemplatesTests : IDisposable
    {
        /// <summary>
        /// Shared by the configuration, the Items template key and the instance controls, so all
        /// refer to the same section and item.
        /// </summary>
        const int DefinitionType = 1, SectionAddress = 10, ItemAddress = 20;
        /// <summary>
        /// Ids of the section's parameters, used to reach obj.Values and to check which parameter a
        /// change reports.
        /// </summary>
        const int IdParam = 1, NameParam = 2, ModeParam = 3, FlagsParam = 4, DataParam = 5, CustomParam = 6, TimeParam = 7, FixedParam = 8;

        /// <summary>
        /// Workspaces and editor boxes are parented to this form and shown so their handles exist;
        /// disposing the form disposes them with it.
        /// </summary>
        readonly Form form = new Form();
        readonly string dir = Path.Combine(Path.GetTempPath(), "templates-test-" + Guid.NewGuid().ToString("N"));

        public TemplatesTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            form.Dispose();
            Directory.Delete(dir, true);
        }

        /// <summary>A definition with one section and item holding a parameter of each kind the workspace edits, and one object of it.</summary>
        static Configuration BuildConfiguration(out ConfObject obj)
        {
            EnumList enums = new EnumList();
            EvrivikEnum modes = enums.Add(5, "Modes", "Modes", string.Empty);
            modes.Values.Add(0, "Off", "Off", 0, Color.Empty, Color.Empty, null, null);
            modes.Values.Add(1, "On", "On", 0, Color.Empty, Color.Empty, null, null);
            EvrivikEnum flags = enums.Add(6, "Flags", "Flags", string.Empty);
            flags.Values.Add(0, "A", "A", 0, Color.Empty, Color.Empty, null, null);
            flags.Values.Add(1, "B", "B", 0, Color.Empty, Color.Empty, null, null);
            flags.Values.Add(2, "C", "C", 0, Color.Empty, Color.Empty, null, null);

            ConfDefinition definition = new ConfDefinition(DefinitionType, enums);
            ConfSection section = definition.AddSection(1, "Inputs", "Inputs", SectionAddress, 0, string.Empty);
            // Visible and Editable: every parameter but Fixed, which is only Visible and so shows
            // read-only.
            int rw = (int)(ConfParameterSettings.Visible | ConfParameterSettings.Editable);
            section.AddParameter(IdParam, "Id", "Id", (int)ConfParameterType.Integer, 4, 0, rw, string.Empty, string.Empty);
            // Name is the item caption: the check box and the custom value text show the object's
            // Name.
            section.AddParameter(NameParam, "Name", "Name", (int)ConfParameterType.String, 16, 0, rw | (int)ConfParameterSettings.ItemCaption, string.Empty, "The name");
            // Mode and Flags carry 5 and 6, the ids of the Modes and Flags enums, and Flags and
            // Time carry bits and datetime; the workspace shows them as a combo box, a bit editor
            // and a calendar.
            section.AddParameter(ModeParam, "Mode", "Mode", (int)ConfParameterType.Integer, 1, 5, rw, string.Empty, string.Empty);
            section.AddParameter(FlagsParam, "Flags", "Flags", (int)ConfParameterType.Integer, 4, 6, rw, "bits", string.Empty);
            section.AddParameter(DataParam, "Data", "Data", (int)ConfParameterType.Binary, 4, 0, rw, string.Empty, string.Empty);
            section.AddParameter(CustomParam, "Custom", "Custom", (int)ConfParameterType.Custom, 0, 0, rw, string.Empty, string.Empty);
            section.AddParameter(TimeParam, "Time", "Time", (int)ConfParameterType.Integer, 4, 0, rw, "datetime", string.Empty);
            section.AddParameter(FixedParam, "Fixed", "Fixed", (int)ConfParameterType.Integer, 4, 0, (int)ConfParameterSettings.Visible, string.Empty, string.Empty);
            ConfItem item = section.AddItem(1, "Input", "Input", ItemAddress, 3, 0, string.Empty);
            // The item holds every parameter of the section, in OrderedParameters order.
            foreach (ConfParameter p in section.OrderedParameters) item.AddParameter(p, null);

            Configuration configuration = new Configuration(definition);
            // The one object of that item; its Id 7 is what ItemId 7 selects in the templates.
            obj = configuration.AddObject(SectionAddress, ItemAddress);
            obj.Values[IdParam].UIntValue = 7;
            obj.Values[NameParam].TextValue = "first";
            obj.Values[ModeParam].UIntValue = 1;
            // 5 sets bits 0 and 2, which the Flags enum names A and C.
            obj.Values[FlagsParam].UIntValue = 5;
            obj.Values[DataParam].Data = new byte[] { 1, 2, 3, 4 };
            // Stored as the uint Utils.DateTimeToEvrivikTime gives, and shown back as a DateTime.
            obj.Values[TimeParam].UIntValue = Utils.DateTimeToEvrivikTime(new DateTime(2020, 5, 6, 7, 8, 9));
            return configuration;
        }

        static ConfigurationTemplateParameterControl ParameterControl(ConfigurationTemplate template, string name, int y)
        {
            // Width 300 and height 24 at the given Y; the control is added to the template before
            // it is returned.
            ConfigurationTemplateParameterControl control = new ConfigurationTemplateParameterControl(template) { ParameterName = name, X = 10, Y = y, Width = 300, Height = 24 };
            template.Controls.Add(control);
            return control;
        }

        /// <summary>An Items list whose template for the test item holds one control of each kind, and a named template they link to.</summary>
        static ConfigurationTemplate BuildItemTemplate(out ConfigurationTemplate linked)
        {
            // Items templates are keyed by definition type, section address and item address; the
            // linked one by its name.
            ConfigurationTemplateList list = new ConfigurationTemplateList { Type = ConfigurationTemplateListType.Items };
            ConfigurationTemplate template = new ConfigurationTemplate(list, DefinitionType, SectionAddress, ItemAddress);
            list[DefinitionType, SectionAddress, ItemAddress] = template;
            linked = new ConfigurationTemplate(list, "details") { Caption = "Details", Description = "More" };
            list["details"] = linked;
            int y = 0;
            // y is raised before each use, so the parameter controls sit at 30, 60, up to 210.
            foreach (string name in new[] { "Name", "Mode", "Flags", "Data", "Custom", "Time", "Fixed" })
                ParameterControl(template, name, y += 30);
            // ItemId 7 matches obj's Id, so this control shows obj as a check box.
            template.Controls.Add(new ConfigurationTemplateItemControl(template) { DefinitionType = DefinitionType, SectionAddress = SectionAddress, ItemId = 7, Y = y += 30 });
            // Both buttons name details; clicking either raises TemplateLinkClick with linked as
            // the new template.
            template.Controls.Add(new ConfigurationTemplateLinkControl(template) { TemplateName = "details", Style = LinkControlStyle.Button, Y = y += 50, Width = 100, Height = 24 });
            template.Controls.Add(new ConfigurationTemplateAppendFileControl(template) { TemplateName = "details", Style = LinkControlStyle.FlatButton, Y = y += 30, Width = 100, Height = 24 });
            return template;
        }

        /// <summary>
        /// Parents a fresh workspace to the shared form and shows the form, so the panels have
        /// handles before values are set.
        /// </summary>
        ConfigurationTemplateWorkspace ShowWorkspace()
        {
            ConfigurationTemplateWorkspace workspace = new ConfigurationTemplateWorkspace();
            workspace.Parent = form;
            form.Show();
            return workspace;
        }

        static T Panel<T>(ConfigurationTemplateWorkspace workspace, string parameterName = null) where T : ConfigurationTemplateEditPanel
        {
            // Single: exactly one panel of type T, or with the given parameter name, must exist,
            // or the lookup throws.
            return workspace.Controls.OfType<T>().Single(p => parameterName == null || p.Parameter.Name == parameterName);
        }

        [Fact]
        public void WorkspaceShowsItemValuesAndWritesEditsToTheConfiguration()
        {
            ConfObject obj;
            Configuration configuration = BuildConfiguration(out obj);
            ConfigurationTemplate linked;
            ConfigurationTemplate template = BuildItemTemplate(out linked);
            ConfigurationTemplateWorkspace workspace = ShowWorkspace();
            List<ConfValueEventArgs> changes = new List<ConfValueEventArgs>();
            List<TemplateLinkEventArgs> links = new List<TemplateLinkEventArgs>();
            // Handlers go on before SetConfigurations and SetTemplate so nothing those calls raise
            // is missed.
            workspace.ValueChanged += (s, e) => changes.Add(e);
            workspace.TemplateLinkClick += (s, e) => links.Add(e);
            // The custom parameter's text comes from the host: here the object's caption, first.
            workspace.CustomValueNeeded += (s, e) => e.Value = "custom of " + e.Object.Caption;
            workspace.SetConfigurations(configuration);
            workspace.SetTemplate(template, obj);

            // Shown: each panel holds its parameter's value; nothing is reported while the workspace populates.
            Assert.Equal(10, workspace.Controls.Count);
            Assert.Equal("first", Panel<ConfigurationTemplateTextBoxPanel>(workspace, "Name").TextBox.Text);
            Assert.Equal("Name", Panel<ConfigurationTemplateTextBoxPanel>(workspace, "Name").Label.Text);
            Assert.Equal(1u, Panel<ConfigurationTemplateComboBoxPanel>(workspace).ComboBox.SelectedValue);
            // Flags value 5 shows the names of its set bits, A and C, joined by a comma.
            Assert.Equal("A, C", Panel<ConfigurationTemplateBitEditorBoxPanel>(workspace).BitEditorBox.Text);
            Assert.Equal("0x01020304", Panel<ConfigurationTemplateBinaryEditorBoxPanel>(workspace).BinaryEditorBox.Value);
            Assert.Equal("custom of first", Panel<ConfigurationTemplateLinkLabelPanel>(workspace).LinkLabel.Text);
            Assert.Equal(new DateTime(2020, 5, 6, 7, 8, 9), Panel<ConfigurationTemplateMonthCalendarEditorBoxPanel>(workspace).MonthCalendarEditorBox.Value);
            // The check box shows the object's active state and Name; unchecking it below makes
            // obj inactive.
            Assert.True(Panel<ConfigurationTemplateCheckBoxPanel>(workspace).CheckBox.Checked);
            Assert.Equal("first", Panel<ConfigurationTemplateCheckBoxPanel>(workspace).CheckBox.Text);
            Assert.All(workspace.Controls.OfType<ConfigurationTemplateLinkPanel>(), p => Assert.Equal("Details", p.Button.Text));
            Assert.Empty(changes);

            // Edited: each edit reaches the object's value and is reported with it.
            Panel<ConfigurationTemplateTextBoxPanel>(workspace, "Name").TextBox.Text = "second";
            Panel<ConfigurationTemplateComboBoxPanel>(workspace).ComboBox.SelectedIndex = 0;
            // Checking B adds bit 1: 5 becomes 7.
            Panel<ConfigurationTemplateBitEditorBoxPanel>(workspace).BitEditorBox.ItemsListView.Items[1].Checked = true;
            // Hex without the 0x prefix is taken; the object gets the bytes 0A 0B 0C 0D.
            Panel<ConfigurationTemplateBinaryEditorBoxPanel>(workspace).BinaryEditorBox.Value = "0A0B0C0D";
            Panel<ConfigurationTemplateMonthCalendarEditorBoxPanel>(workspace).MonthCalendarEditorBox.Value = new DateTime(2021, 1, 2, 3, 4, 5);
            Panel<ConfigurationTemplateCheckBoxPanel>(workspace).CheckBox.Checked = false;
            Assert.Equal("second", obj.Values[NameParam].TextValue);
            Assert.Equal(0u, obj.Values[ModeParam].UIntValue);
            Assert.Equal(7u, obj.Values[FlagsParam].UIntValue);
            Assert.Equal(new byte[] { 0x0A, 0x0B, 0x0C, 0x0D }, obj.Values[DataParam].Data);
            Assert.Equal(Utils.DateTimeToEvrivikTime(new DateTime(2021, 1, 2, 3, 4, 5)), obj.Values[TimeParam].UIntValue);
            Assert.False(obj.IsActive);
            // Five value changes arrive in edit order; the sixth, from the check box, is only
            // counted.
            Assert.Equal(new[] { NameParam, ModeParam, FlagsParam, DataParam, TimeParam }, changes.Take(5).Select(c => c.Value.Parameter.Id));
            Assert.All(changes, c => Assert.Same(obj, c.Object));
            Assert.Equal(6, changes.Count);

            // The link and append-file buttons open the template they name.
            foreach (ConfigurationTemplateLinkPanel p in workspace.Controls.OfType<ConfigurationTemplateLinkPanel>()) p.Button.PerformClick();
            Assert.Equal(2, links.Count);
            Assert.All(links, l => { Assert.Same(template, l.CurrentTemplate); Assert.Same(linked, l.NewTemplate); });
        }

        /// <summary>A Monitoring list whose template shows data points 100 (analog) and 200 (digital) of a device.</summary>
        ConfigurationTemplateWorkspace ShowMonitoring(params MonitoringTemplateDataPointBaseControl[] controls)
        {
            // Monitoring templates are kept by name; the controls are placed 130 pixels apart.
            ConfigurationTemplateList list = new ConfigurationTemplateList { Type = ConfigurationTemplateListType.Monitoring };
            ConfigurationTemplate template = new ConfigurationTemplate(list, "plant");
            list["plant"] = template;
            int y = 0;
            foreach (MonitoringTemplateDataPointBaseControl control in controls)
            {
                control.Y = y += 130;
                template.Controls.Add(control);
            }
            // Point 100 is analog with unit C, point 200 digital with its two state texts.
            EldarixConfiguration device = new EldarixConfiguration();
            device.DataPoints.Add(new DeviceDataPoint(true, 1, "Temperature", "temp", 100, false, DataPointType.Analog, ValueFormat.Default, "C", null, null));
            device.DataPoints.Add(new DeviceDataPoint(true, 2, "Door", "door", 200, false, DataPointType.Digital, ValueFormat.Default, null, "closed", "open"));
            ConfigurationTemplateWorkspace workspace = ShowWorkspace();
            workspace.SetDeviceConfiguration(device);
            workspace.SetTemplate(template);
            return workspace;
        }

        [Fact]
        public void MonitoringPanelsShowDataPointValues()
        {
            ConfigurationTemplateWorkspace workspace = ShowMonitoring(
                new MonitoringTemplateNumericValueControl(null) { IOA = 100 },
                new MonitoringTemplateProgressControl(null) { IOA = 100, Minimum = 0, Maximum = 50 },
                new MonitoringTemplateCheckBoxControl(null) { IOA = 200, CheckedValue = "1", CheckedText = "Open", UncheckedValue = "0", UncheckedText = "Closed" });
            DateTime time = new DateTime(2022, 1, 2, 3, 4, 5);
            // Values reach the panels by IOA and point type, with a time and state 0.
            workspace.SetDataPointValue(100, DataPointType.Analog, 25.0, time, 0);
            workspace.SetDataPointValue(200, DataPointType.Digital, (byte)1, time, 0);

            MonitoringTemplateNumericValuePanel numeric = Panel<MonitoringTemplateNumericValuePanel>(workspace);
            Assert.Equal("Temperature", numeric.Label.Text);
            // The text is the data point's own formatting of 25 followed by a space and its unit.
            Assert.Equal(workspace.DeviceConfiguration.DataPoints.FindDataPoint(100).ValueToString(25.0, time, null) + " C", numeric.LabelValue.Text);
            // The bar runs in percent of its range: 25 in 0 to 50 is 50.
            Assert.Equal(50, Panel<MonitoringTemplateProgressBarPanel>(workspace).ProgressBar.Value);
            // Digital 1 equals CheckedValue 1, so the box is checked and shows CheckedText.
            Assert.True(Panel<MonitoringTemplateCheckBoxPanel>(workspace).CheckBox.Checked);
            Assert.Equal("Open", Panel<MonitoringTemplateCheckBoxPanel>(workspace).CheckBox.Text);
        }

        /// <summary>
        /// Calls the protected OnMouseDown, OnMouseMove or OnMouseUp directly with a left-button
        /// event at client x and y, so no real input or pointer position is involved.
        /// </summary>
        internal static void Mouse(Control control, string handler, int x, int y)
        {
            typeof(Control).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(control, new object[] { new MouseEventArgs(MouseButtons.Left, 1, x, y, 0) });
        }

        [Fact]
        public void DesignPanelIsMovedAndResizedWithTheMouse()
        {
            ConfigurationTemplate template = new ConfigurationTemplate(new ConfigurationTemplateList(), "design");
            ConfigurationTemplateGraphicControl control = new ConfigurationTemplateGraphicControl(template) { X = 10, Y = 10, Width = 100, Height = 50, Text = "Title" };
            // The design panel built from the control, at 10, 10, 100 by 50.
            ConfigurationTemplateDesignPanel panel = control.CreateControl(true);
            panel.Parent = form;
            form.Show();
            List<MouseOperationFinishedEventArgs> finished = new List<MouseOperationFinishedEventArgs>();
            panel.MouseOperationFinished += (s, e) => finished.Add(e);

            // A press in the middle moves the panel with the mouse (client coordinates move with it).
            Mouse(panel, "OnMouseDown", 50, 25);
            // Moving by 10 and 5 drags the panel that far; since client coordinates moved with it,
            // the point at client (50, 25) is the same screen point, so the second move changes
            // nothing.
            Mouse(panel, "OnMouseMove", 60, 30);
            Mouse(panel, "OnMouseMove", 50, 25);
            Mouse(panel, "OnMouseUp", 50, 25);
            // 10 + 10 and 10 + 5, with the size kept.
            Assert.Equal(new Rectangle(20, 15, 100, 50), panel.Bounds);
            Assert.True(finished[0].IsMoving);
            Assert.False(finished[0].IsResizing);

            // A press at the lower right corner resizes it, one at the left edge moves that edge.
            Mouse(panel, "OnMouseDown", 98, 48);
            Mouse(panel, "OnMouseMove", 108, 58);
            Mouse(panel, "OnMouseUp", 108, 58);
            Mouse(panel, "OnMouseDown", 2, 25);
            Mouse(panel, "OnMouseMove", -8, 25);
            Mouse(panel, "OnMouseUp", 2, 25);
            Assert.Equal(new Rectangle(10, 15, 120, 60), panel.Bounds);
            // Each resize reports the handle it used: corner SE, then edge W.
            Assert.Equal(new[] { ResizePosition.SE, ResizePosition.W }, finished.Skip(1).Select(f => f.ResizePosition).ToArray());
            Assert.All(finished.Skip(1), f => Assert.True(f.IsResizing));
        }

        [Fact]
        public void TemplateLibraryIsSavedLoadedAndFoundByGuid()
        {
            // A monitoring library with an image, a named template using it, four kinds of
            // controls and one item template, saved with the manager's extension.
            ConfigurationTemplateList list = new ConfigurationTemplateList { Type = ConfigurationTemplateListType.Monitoring, Caption = "Plant", Name = "plant", Description = "All of it" };
            list.Images.Add("logo", new Bitmap(8, 4));
            ConfigurationTemplate main = new ConfigurationTemplate(list, "main") { Caption = "Main", Width = 300, Height = 200 };
            main.SetImage("logo");
            list["main"] = main;
            main.Controls.Add(new ConfigurationTemplateGraphicControl(main) { Text = "Hello", ImageName = "logo", Width = 50, Height = 20, Font = new Font(FontFamily.GenericSansSerif, 12, FontStyle.Bold | FontStyle.Italic) });
            main.Controls.Add(new MonitoringTemplateProgressControl(main) { IOA = 9, Minimum = 1, Maximum = 9, IsVertical = true, DataPointType = DataPointType.Counter });
            main.Controls.Add(new ConfigurationTemplateLinkControl(main) { TemplateName = "main", Style = LinkControlStyle.FlatButton });
            main.Controls.Add(new ConfigurationTemplateAppendFileControl(main) { TemplateName = "main", ConfigFilePath = "extra.cfg", LinkText = "Add" });
            ConfigurationTemplate item = new ConfigurationTemplate(list, DefinitionType, SectionAddress, ItemAddress);
            list[DefinitionType, SectionAddress, ItemAddress] = item;
            item.Controls.Add(new ConfigurationTemplateParameterInstanceControl(item) { ParameterName = "Name", DefinitionType = 2, SectionAddress = 3, ItemId = 4, Readonly = true });
            string file = Path.Combine(dir, "plant" + ConfigurationTemplatesManager.FileExtension);
            ConfigurationTemplatesManager.Save(file, list);

            ConfigurationTemplatesManager manager = new ConfigurationTemplatesManager();
            // Scans the folder and tags the lists it finds with system.
            manager.AddDirectory(dir, "system");
            // Lookup by Guid and type gives caption, name, description, path, tag and file size.
            ConfigurationTemplateListInformation information = manager.FindGuid(list.Guid, ConfigurationTemplateListType.Monitoring);
            Assert.Equal(new object[] { "Plant", "plant", "All of it", file, "system", new FileInfo(file).Length },
                new object[] { information.Caption, information.Name, information.Description, information.Filename, information.Tag, information.Size });
            // The same Guid under another list type finds nothing.
            Assert.Null(manager.FindGuid(list.Guid, ConfigurationTemplateListType.Items));

            // Load reads the whole library back from the path the manager reported.
            ConfigurationTemplateList loaded = ConfigurationTemplatesManager.Load(information.Filename);
            Assert.Equal(list.Guid, loaded.Guid);
            Assert.Equal(ConfigurationTemplateListType.Monitoring, loaded.Type);
            Assert.Equal(new[] { "main" }, loaded.TemplateNames);
            ConfigurationTemplate loadedMain = loaded["main"];
            // The template's image comes back from the library's images, 8 by 4.
            Assert.Equal(new object[] { "Main", 300, 200, "logo", new Size(8, 4) }, new object[] { loadedMain.Caption, loadedMain.Width, loadedMain.Height, loadedMain.ImageName, loadedMain.Image.Size });
            ConfigurationTemplateGraphicControl graphic = (ConfigurationTemplateGraphicControl)loadedMain.Controls[0];
            Assert.Equal(new object[] { "Hello", 12f, FontStyle.Bold | FontStyle.Italic }, new object[] { graphic.Text, graphic.Font.Size, graphic.Font.Style });
            // The control holds the same image object as the loaded library, not one of its own.
            Assert.Same(loaded.Images["logo"], graphic.Image);
            MonitoringTemplateProgressControl progress = (MonitoringTemplateProgressControl)loadedMain.Controls[1];
            Assert.Equal(new object[] { 9u, 1.0, 9.0, true, DataPointType.Counter }, new object[] { progress.IOA, progress.Minimum, progress.Maximum, progress.IsVertical, progress.DataPointType });
            // The link control named its own template, and after loading points at the loaded
            // instance of it.
            Assert.Same(loadedMain, ((ConfigurationTemplateLinkControl)loadedMain.Controls[2]).Template);
            Assert.Equal(LinkControlStyle.FlatButton, ((ConfigurationTemplateLinkControl)loadedMain.Controls[2]).Style);
            ConfigurationTemplateAppendFileControl appendFile = (ConfigurationTemplateAppendFileControl)loadedMain.Controls[3];
            Assert.Equal(new object[] { typeof(ConfigurationTemplateAppendFileControl), "extra.cfg", "Add" }, new object[] { appendFile.GetType(), appendFile.ConfigFilePath, appendFile.LinkText });
            // The item template comes back under the same three-part key, with its one instance
            // control.
            ConfigurationTemplateParameterInstanceControl instance = (ConfigurationTemplateParameterInstanceControl)loaded[DefinitionType, SectionAddress, ItemAddress].Controls.Single();
            Assert.Equal(new object[] { "Name", 2, 3, 4u, true }, new object[] { instance.ParameterName, instance.DefinitionType, instance.SectionAddress, instance.ItemId, instance.Readonly });
        }

        [Fact]
        public void TemplatesBinaryHeaderIsWrittenAndReadBack()
        {
            // Two Guids and two 16-byte hashes.
            TemplatesBinaryHeader header = new TemplatesBinaryHeader
            {
                MonitoringTemplateGuid = Guid.NewGuid(),
                MonitoringTemplateHash = Enumerable.Range(1, 16).Select(i => (byte)i).ToArray(),
                ConfigurationTemplateGuid = Guid.NewGuid(),
                ConfigurationTemplateHash = Enumerable.Range(101, 16).Select(i => (byte)i).ToArray()
            };
            // A one-byte buffer; writing at offset 1 appends the header after that byte.
            BinaryBuffer buffer = new BinaryBuffer(new byte[] { 0xEE });
            header.WriteToBuffer(buffer, 1);

            TemplatesBinaryHeader read = TemplatesBinaryHeader.FromBuffer(buffer, 1);
            // The buffer grew by exactly DataOffset, 66 bytes: 1 + 66 = 67.
            Assert.Equal(1 + header.DataOffset, buffer.Size);
            Assert.Equal(66, read.DataOffset);
            Assert.Equal(header.MonitoringTemplateGuid, read.MonitoringTemplateGuid);
            Assert.Equal(header.MonitoringTemplateHash, read.MonitoringTemplateHash);
            Assert.Equal(header.ConfigurationTemplateGuid, read.ConfigurationTemplateGuid);
            Assert.Equal(header.ConfigurationTemplateHash, read.ConfigurationTemplateHash);
            // With both Guids and hashes set, the header reports both templates as present.
            Assert.True(read.ContainsMonitoringTemplate && read.ContainsConfigurationTemplate);
        }

        [Fact]
        public void ConfigurationListFindsObjectsByIdAndKeepsReadOnlyValuesReadOnly()
        {
            ConfObject obj;
            Configuration configuration = BuildConfiguration(out obj);
            ConfigurationTemplateList list = new ConfigurationTemplateList { Type = ConfigurationTemplateListType.Configuration };
            ConfigurationTemplate template = new ConfigurationTemplate(list, "all");
            list["all"] = template;
            // Six instance controls, one case each: Name of object 7; Name of Id 8, which no
            // object has; Name under definition type 2; Fixed, not editable; Time, marked Readonly
            // on the control; and Custom. Each sits 30 pixels below the one before.
            foreach (object[] c in new[] { new object[] { "Name", 7u, false, DefinitionType }, new object[] { "Name", 8u, false, DefinitionType }, new object[] { "Name", 7u, false, 2 },
                new object[] { "Fixed", 7u, false, DefinitionType }, new object[] { "Time", 7u, true, DefinitionType }, new object[] { "Custom", 7u, false, DefinitionType } })
                template.Controls.Add(new ConfigurationTemplateParameterInstanceControl(template)
                {
                    ParameterName = (string)c[0], ItemId = (uint)c[1], Readonly = (bool)c[2], DefinitionType = (int)c[3], SectionAddress = SectionAddress, Width = 300, Y = template.Controls.Count * 30
                });
            ConfigurationTemplateWorkspace workspace = ShowWorkspace();
            List<CustomValueEventArgs> edits = new List<CustomValueEventArgs>();
            List<ConfValueEventArgs> changes = new List<ConfValueEventArgs>();
            workspace.CustomValueEdit += (s, e) => edits.Add(e);
            workspace.ValueChanged += (s, e) => changes.Add(e);
            workspace.SetConfigurations(configuration);
            workspace.SetTemplate(template);

            // No panel for an Id with no object or for another definition type; read-only where the parameter or the control says so.
            Assert.Equal(4, workspace.Controls.Count);
            Assert.False(Panel<ConfigurationTemplateTextBoxPanel>(workspace, "Name").TextBox.ReadOnly);
            Assert.True(Panel<ConfigurationTemplateTextBoxPanel>(workspace, "Fixed").TextBox.ReadOnly);
            // A read-only date is shown disabled rather than read-only.
            Assert.False(Panel<ConfigurationTemplateMonthCalendarEditorBoxPanel>(workspace).MonthCalendarEditorBox.Enabled);

            // A custom value is not written by the workspace: the host is asked to edit it.
            LinkLabel link = Panel<ConfigurationTemplateLinkLabelPanel>(workspace).LinkLabel;
            // OnLinkClicked is protected, so the click is raised through reflection with the
            // label's first link.
            typeof(LinkLabel).GetMethod("OnLinkClicked", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(link, new object[] { new LinkLabelLinkClickedEventArgs(link.Links[0]) });
            // The host gets the object and parameter to edit; the workspace writes nothing itself,
            // so ValueChanged stays silent.
            Assert.Same(obj, edits.Single().Object);
            Assert.Equal("Custom", edits.Single().Parameter.Name);
            Assert.Empty(changes);
        }

        [Fact]
        public void MonitoringValuesFollowTypeStateAndRange()
        {
            ConfigurationTemplateWorkspace workspace = ShowMonitoring(
                new MonitoringTemplateNumericValueControl(null) { IOA = 100, DataPointType = DataPointType.Analog },
                new MonitoringTemplateProgressControl(null) { IOA = 100, Minimum = 10, Maximum = 30 },
                new MonitoringTemplateCheckBoxControl(null) { IOA = 200, DataPointType = DataPointType.Digital, CheckedValue = "1", CheckedText = "Open", UncheckedValue = "0", UncheckedText = "Closed" });
            List<TechnologyCommandRequestEventArgs> commands = new List<TechnologyCommandRequestEventArgs>();
            workspace.TechnologyCommandRequest += (s, e) => commands.Add(e);
            MonitoringTemplateNumericValuePanel numeric = Panel<MonitoringTemplateNumericValuePanel>(workspace);
            ProgressBar progress = Panel<MonitoringTemplateProgressBarPanel>(workspace).ProgressBar;
            CheckBox checkBox = Panel<MonitoringTemplateCheckBoxPanel>(workspace).CheckBox;
            DateTime time = DateTime.Now;

            // A value of another point type at the IOA reaches only the panels that name no type; past the range it is clamped.
            workspace.SetDataPointValue(100, DataPointType.Counter, 99.0, time, 0);
            Assert.Equal(string.Empty, numeric.LabelValue.Text);
            Assert.Equal(100, progress.Value);
            // NaN shows as such, crossed out when its state says invalid; the bar cannot show it.
            workspace.SetDataPointValue(100, DataPointType.Analog, double.NaN, time, 128);
            Assert.Equal("NaN", numeric.LabelValue.Text);
            Assert.True(numeric.LabelValue.Font.Strikeout);
            Assert.False(progress.Enabled);
            // A null type reaches both panels: the strike-out is cleared, and 25 in 10 to 30 gives
            // (25 - 10) / (30 - 10) = 75 percent.
            workspace.SetDataPointValue(100, null, 25.0, time, 0);
            Assert.False(numeric.LabelValue.Font.Strikeout);
            Assert.Equal(75, progress.Value);
            Assert.True(progress.Enabled);

            // An unknown digital value is undefined; the operator's click asks for a command, with the configured value.
            workspace.SetDataPointValue(200, DataPointType.Digital, (byte)5, time, 0);
            // 5 matches neither CheckedValue nor UncheckedValue, so the text is the library's
            // UndefinedValue string and the box stays unchecked; a value that arrives sends no
            // command.
            Assert.Equal(new System.Resources.ResourceManager("Evrivik.Strings", typeof(ConfigurationTemplate).Assembly).GetString("UndefinedValue"), checkBox.Text);
            Assert.False(checkBox.Checked);
            Assert.Empty(commands);
            // Setting Checked stands for the operator's click: it raises TechnologyCommandRequest
            // with the IOA, the type and CheckedValue.
            checkBox.Checked = true;
            Assert.Equal("Open", checkBox.Text);
            Assert.Equal(new object[] { 200u, DataPointType.Digital, "1" }, new object[] { commands.Single().IOA, commands.Single().DataPointType, commands.Single().Value });
        }

        [Fact]
        public void DesignPanelIgnoresTheMouseInDisplayModeAndFlipsAnEdgeDraggedPastTheOther()
        {
            ConfigurationTemplate template = new ConfigurationTemplate(new ConfigurationTemplateList(), "design");
            // A numeric value control's design panel at 10, 10, 100 by 50.
            ConfigurationTemplateDesignPanel panel = new MonitoringTemplateNumericValueControl(template) { X = 10, Y = 10, Width = 100, Height = 50 }.CreateControl(true);
            panel.Parent = form;
            form.Show();
            // In DisplayMode the same press and drag that move a panel elsewhere leave the bounds
            // unchanged.
            panel.DisplayMode = true;
            Mouse(panel, "OnMouseDown", 50, 25);
            Mouse(panel, "OnMouseMove", 70, 45);
            Mouse(panel, "OnMouseUp", 70, 45);
            Assert.Equal(new Rectangle(10, 10, 100, 50), panel.Bounds);

            panel.DisplayMode = false;
            // A press at x 98 grabs the right edge; dragging it 110 pixels left takes it past the
            // left edge at x 10, and the bounds are normalized so the panel runs from x -1 to 10,
            // width 11.
            Mouse(panel, "OnMouseDown", 98, 25);
            Mouse(panel, "OnMouseMove", -12, 25);
            Assert.Equal(new Rectangle(-1, 10, 11, 50), panel.Bounds);
        }

        [Fact]
        public void PasswordLibraryShowsItsInformationButLoadsOnlyWithThePassword()
        {
            // A library saved with the password pass, beside a file with the same extension that
            // is not a zip.
            ConfigurationTemplateList list = new ConfigurationTemplateList { Caption = "Secret" };
            list.Images.Add("logo", new Bitmap(2, 2));
            list["main"] = new ConfigurationTemplate(list, "main") { Caption = "Main" };
            string file = Path.Combine(dir, "secret.templx");
            ConfigurationTemplatesManager.Save(file, list, "pass");
            File.WriteAllText(Path.Combine(dir, "broken.templx"), "not a zip");

            ConfigurationTemplatesManager manager = new ConfigurationTemplatesManager();
            // The broken file is skipped: only the protected library is counted, and its caption
            // is readable without the password.
            manager.AddDirectory(dir);
            Assert.Equal("Secret", manager.FindGuid(list.Guid).Caption);
            Assert.Equal(1, manager.Count);
            // Loading without a password or with a wrong one throws; the right one gives the
            // template back.
            Assert.ThrowsAny<Exception>(() => ConfigurationTemplatesManager.Load(file));
            Assert.ThrowsAny<Exception>(() => ConfigurationTemplatesManager.Load(file, "wrong"));
            Assert.Equal("Main", ConfigurationTemplatesManager.Load(file, "pass")["main"].Caption);
            // Adding the same folder again with false as the last argument throws.
            Assert.ThrowsAny<Exception>(() => manager.AddDirectory(dir, null, false));

            // Refresh reads the folders again.
            File.Copy(file, Path.Combine(dir, "copy.templx"));
            manager.Refresh();
            // The copy has the same Guid and is counted as a second list.
            Assert.Equal(2, manager.Count);
        }

        [Fact]
        public void TemplatesBinaryHeaderRefusesWhatItCannotRead()
        {
            // Seventy zero bytes hold no header, so FromBuffer returns null; setting the first two
            // bytes is not enough either.
            BinaryBuffer buffer = new BinaryBuffer(new byte[70]);
            Assert.Null(TemplatesBinaryHeader.FromBuffer(buffer, 0));
            buffer.SetByte(0, 65);
            buffer.SetByte(1, 1);
            Assert.Null(TemplatesBinaryHeader.FromBuffer(buffer, 0));
            // Offset 70 is the end of the 70-byte buffer, so reading there is out of range;
            // writing at 71, past the end, throws too.
            Assert.Throws<ArgumentOutOfRangeException>(() => TemplatesBinaryHeader.FromBuffer(buffer, 70));
            Assert.Throws<ArgumentOutOfRangeException>(() => new TemplatesBinaryHeader().WriteToBuffer(buffer, 71));
            // A hash must be 16 bytes; 15 is refused when set.
            Assert.Throws<ArgumentException>(() => new TemplatesBinaryHeader().ConfigurationTemplateHash = new byte[15]);
        }

        [Fact]
        public void EditorBoxesAndBitEditorColumnGiveBackWhatWasTypedOrChecked()
        {
            ConfObject obj;
            // Only the Flags enum, id 6, of the built definition is used.
            EvrivikEnum flags = BuildConfiguration(out obj).Definition.EnumList.GetById(6);
            // MaxSize 2 limits the binary box to two bytes.
            BinaryEditorBox binary = new BinaryEditorBox { MaxSize = 2, Parent = form };
            MonthCalendarEditorBox calendar = new MonthCalendarEditorBox { Parent = form };
            BitEditorBox bits = new BitEditorBox { Enum = flags, Parent = form };
            DataGridView grid = new DataGridView { Parent = form, AllowUserToAddRows = false };
            BitEditorColumn column = new BitEditorColumn { Enum = flags, Name = "flags" };
            grid.Columns.Add(column);
            // The row's cell starts with the text B.
            grid.Rows.Add("B");
            form.Show();

            // Dashes and spaces are skipped and MaxSize cuts the third byte: 0a, 0b and 0c give
            // 0x0A0B.
            binary.TextBox.Text = "0a-0b 0c";
            Assert.Equal("0x0A0B", binary.Value);
            // The text is written by DateTime.ToString in the current culture, the form the
            // calendar box reads back.
            calendar.TextBox.Text = new DateTime(2023, 4, 5, 6, 7, 8).ToString();
            Assert.Equal(new DateTime(2023, 4, 5, 6, 7, 8), calendar.Value);
            // Items 0 and 2 are A and C: the text names them and the value is 1 + 4 = 5.
            bits.ItemsListView.Items[0].Checked = true;
            bits.ItemsListView.Items[2].Checked = true;
            Assert.Equal("A, C", bits.Text);
            Assert.Equal(5u, bits.Value);

            // Mono's DataGridViewTextBoxCell edits with its own text box whatever the cell's EditType says, so the
            // editing session is driven here the way DataGridView.BeginEdit and EndEdit drive it on .NET.
            BitEditorCell cell = (BitEditorCell)grid.Rows[0].Cells[0];
            BitEditorCellControl editor = (BitEditorCellControl)Activator.CreateInstance(cell.EditType);
            editor.EditingControlDataGridView = grid;
            editor.Enum = cell.Enum;
            // Setting the formatted value B checks item 1.
            editor.EditingControlFormattedValue = cell.Value;
            Assert.True(editor.ItemsListView.Items[1].Checked);
            // Checking C marks the control changed and adds C to the committed text.
            editor.ItemsListView.Items[2].Checked = true;
            Assert.True(editor.EditingControlValueChanged);
            Assert.Equal("B, C", editor.GetEditingControlFormattedValue(DataGridViewDataErrorContexts.Commit));
        }
    }
}
