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
    /// <summary>The WinForms tests share one collection, so they never run in parallel with each other.</summary>
    [CollectionDefinition("WinForms", DisableParallelization = true)]
    public class WinFormsCollection
    {
    }

    /// <summary>Templates (Evrivik.Config5.Templates) and the editor controls (Evrivik.Controls), under Xvfb.</summary>
    [Collection("WinForms")]
    public class TemplatesTests : IDisposable
    {
        const int DefinitionType = 1, SectionAddress = 10, ItemAddress = 20;
        const int IdParam = 1, NameParam = 2, ModeParam = 3, FlagsParam = 4, DataParam = 5, CustomParam = 6, TimeParam = 7, FixedParam = 8;

        readonly Form form = new Form();
        readonly List<string> files = new List<string>();

        public void Dispose()
        {
            form.Dispose();
            foreach (string f in files) if (File.Exists(f)) File.Delete(f);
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
            int rw = (int)(ConfParameterSettings.Visible | ConfParameterSettings.Editable);
            section.AddParameter(IdParam, "Id", "Id", (int)ConfParameterType.Integer, 4, 0, rw, string.Empty, string.Empty);
            section.AddParameter(NameParam, "Name", "Name", (int)ConfParameterType.String, 16, 0, rw | (int)ConfParameterSettings.ItemCaption, string.Empty, "The name");
            section.AddParameter(ModeParam, "Mode", "Mode", (int)ConfParameterType.Integer, 1, 5, rw, string.Empty, string.Empty);
            section.AddParameter(FlagsParam, "Flags", "Flags", (int)ConfParameterType.Integer, 4, 6, rw, "bits", string.Empty);
            section.AddParameter(DataParam, "Data", "Data", (int)ConfParameterType.Binary, 4, 0, rw, string.Empty, string.Empty);
            section.AddParameter(CustomParam, "Custom", "Custom", (int)ConfParameterType.Custom, 0, 0, rw, string.Empty, string.Empty);
            section.AddParameter(TimeParam, "Time", "Time", (int)ConfParameterType.Integer, 4, 0, rw, "datetime", string.Empty);
            section.AddParameter(FixedParam, "Fixed", "Fixed", (int)ConfParameterType.Integer, 4, 0, (int)ConfParameterSettings.Visible, string.Empty, string.Empty);
            ConfItem item = section.AddItem(1, "Input", "Input", ItemAddress, 3, 0, string.Empty);
            foreach (ConfParameter p in section.OrderedParameters) item.AddParameter(p, null);

            Configuration configuration = new Configuration(definition);
            obj = configuration.AddObject(SectionAddress, ItemAddress);
            obj.Values[IdParam].UIntValue = 7;
            obj.Values[NameParam].TextValue = "first";
            obj.Values[ModeParam].UIntValue = 1;
            obj.Values[FlagsParam].UIntValue = 5;
            obj.Values[DataParam].Data = new byte[] { 1, 2, 3, 4 };
            obj.Values[TimeParam].UIntValue = Utils.DateTimeToEvrivikTime(new DateTime(2020, 5, 6, 7, 8, 9));
            return configuration;
        }

        static ConfigurationTemplateParameterControl ParameterControl(ConfigurationTemplate template, string name, int y)
        {
            ConfigurationTemplateParameterControl control = new ConfigurationTemplateParameterControl(template) { ParameterName = name, X = 10, Y = y, Width = 300, Height = 24 };
            template.Controls.Add(control);
            return control;
        }

        /// <summary>An Items list whose template for the test item holds one control of each kind, and a named template they link to.</summary>
        static ConfigurationTemplate BuildItemTemplate(out ConfigurationTemplate linked)
        {
            ConfigurationTemplateList list = new ConfigurationTemplateList { Type = ConfigurationTemplateListType.Items };
            ConfigurationTemplate template = new ConfigurationTemplate(list, DefinitionType, SectionAddress, ItemAddress);
            list[DefinitionType, SectionAddress, ItemAddress] = template;
            linked = new ConfigurationTemplate(list, "details") { Caption = "Details", Description = "More" };
            list["details"] = linked;
            int y = 0;
            foreach (string name in new[] { "Name", "Mode", "Flags", "Data", "Custom", "Time", "Fixed" })
                ParameterControl(template, name, y += 30);
            template.Controls.Add(new ConfigurationTemplateItemControl(template) { DefinitionType = DefinitionType, SectionAddress = SectionAddress, ItemId = 7, Y = y += 30 });
            template.Controls.Add(new ConfigurationTemplateLinkControl(template) { TemplateName = "details", Style = LinkControlStyle.Button, Y = y += 50, Width = 100, Height = 24 });
            template.Controls.Add(new ConfigurationTemplateAppendFileControl(template) { TemplateName = "details", Style = LinkControlStyle.FlatButton, Y = y += 30, Width = 100, Height = 24 });
            return template;
        }

        ConfigurationTemplateWorkspace ShowWorkspace()
        {
            ConfigurationTemplateWorkspace workspace = new ConfigurationTemplateWorkspace();
            workspace.Parent = form;
            form.Show();
            return workspace;
        }

        static T Panel<T>(ConfigurationTemplateWorkspace workspace, string parameterName = null) where T : ConfigurationTemplateEditPanel
        {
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
            workspace.ValueChanged += (s, e) => changes.Add(e);
            workspace.TemplateLinkClick += (s, e) => links.Add(e);
            workspace.CustomValueNeeded += (s, e) => e.Value = "custom of " + e.Object.Caption;
            workspace.SetConfigurations(configuration);
            workspace.SetTemplate(template, obj);

            // Shown: each panel holds its parameter's value; nothing is reported while the workspace populates.
            Assert.Equal(10, workspace.Controls.Count);
            Assert.Equal("first", Panel<ConfigurationTemplateTextBoxPanel>(workspace, "Name").TextBox.Text);
            Assert.Equal("Name", Panel<ConfigurationTemplateTextBoxPanel>(workspace, "Name").Label.Text);
            Assert.Equal(1u, Panel<ConfigurationTemplateComboBoxPanel>(workspace).ComboBox.SelectedValue);
            Assert.Equal("A, C", Panel<ConfigurationTemplateBitEditorBoxPanel>(workspace).BitEditorBox.Text);
            Assert.Equal("0x01020304", Panel<ConfigurationTemplateBinaryEditorBoxPanel>(workspace).BinaryEditorBox.Value);
            Assert.Equal("custom of first", Panel<ConfigurationTemplateLinkLabelPanel>(workspace).LinkLabel.Text);
            Assert.Equal(new DateTime(2020, 5, 6, 7, 8, 9), Panel<ConfigurationTemplateMonthCalendarEditorBoxPanel>(workspace).MonthCalendarEditorBox.Value);
            Assert.True(Panel<ConfigurationTemplateCheckBoxPanel>(workspace).CheckBox.Checked);
            Assert.Equal("first", Panel<ConfigurationTemplateCheckBoxPanel>(workspace).CheckBox.Text);
            Assert.All(workspace.Controls.OfType<ConfigurationTemplateLinkPanel>(), p => Assert.Equal("Details", p.Button.Text));
            Assert.Empty(changes);

            // Edited: each edit reaches the object's value and is reported with it.
            Panel<ConfigurationTemplateTextBoxPanel>(workspace, "Name").TextBox.Text = "second";
            Panel<ConfigurationTemplateComboBoxPanel>(workspace).ComboBox.SelectedIndex = 0;
            Panel<ConfigurationTemplateBitEditorBoxPanel>(workspace).BitEditorBox.ItemsListView.Items[1].Checked = true;
            Panel<ConfigurationTemplateBinaryEditorBoxPanel>(workspace).BinaryEditorBox.Value = "0A0B0C0D";
            Panel<ConfigurationTemplateMonthCalendarEditorBoxPanel>(workspace).MonthCalendarEditorBox.Value = new DateTime(2021, 1, 2, 3, 4, 5);
            Panel<ConfigurationTemplateCheckBoxPanel>(workspace).CheckBox.Checked = false;
            Assert.Equal("second", obj.Values[NameParam].TextValue);
            Assert.Equal(0u, obj.Values[ModeParam].UIntValue);
            Assert.Equal(7u, obj.Values[FlagsParam].UIntValue);
            Assert.Equal(new byte[] { 0x0A, 0x0B, 0x0C, 0x0D }, obj.Values[DataParam].Data);
            Assert.Equal(Utils.DateTimeToEvrivikTime(new DateTime(2021, 1, 2, 3, 4, 5)), obj.Values[TimeParam].UIntValue);
            Assert.False(obj.IsActive);
            Assert.Equal(new[] { NameParam, ModeParam, FlagsParam, DataParam, TimeParam }, changes.Take(5).Select(c => c.Value.Parameter.Id));
            Assert.All(changes, c => Assert.Same(obj, c.Object));
            Assert.Equal(6, changes.Count);

            // The link and append-file buttons open the template they name.
            foreach (ConfigurationTemplateLinkPanel p in workspace.Controls.OfType<ConfigurationTemplateLinkPanel>()) p.Button.PerformClick();
            Assert.Equal(2, links.Count);
            Assert.All(links, l => { Assert.Same(template, l.CurrentTemplate); Assert.Same(linked, l.NewTemplate); });
        }
    }
}
