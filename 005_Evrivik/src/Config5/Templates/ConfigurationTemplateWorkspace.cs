using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using System.Drawing;
using Evrivik.Devices;
using System.Drawing.Imaging;

namespace Evrivik.Config5.Templates
{
	 /// <summary>
	 /// Represents a workspace in which a <see cref="ConfigurationTemplate"/> can be displayed.
	 /// Relevant <see cref="Configuration"/> parameter values or <see cref="IDeviceDataPoint"/> 
	 /// instances and their values are shown within the template.
	 /// </summary>
	 public class ConfigurationTemplateWorkspace : Panel
	 {
		  #region Events

		  /// <summary>
		  /// Occurs when the workspace generates custom value information.
		  /// </summary>
		  public event CustomValueEventHandler CustomValueNeeded;

		  /// <summary>
		  /// Occurs when the workspace modifies custom values.
		  /// </summary>
		  public event CustomValueEventHandler CustomValueEdit;

		  /// <summary>
		  /// Occurs when a value changed within the workspace.
		  /// </summary>
		  public event ConfValueEventHandler ValueChanged;

		  /// <summary>
		  /// Occurs when a template link is clicked.
		  /// </summary>
		  public event TemplateLinkEventHandler TemplateLinkClick;

		  /// <summary>
		  /// Occurs when a <see cref="MonitoringTemplateListType"/> in the workspace 
		  /// requests a technology command
		  /// </summary>
		  public event TechnologyCommandRequestEventHandler TechnologyCommandRequest;

		  /// <summary>
		  /// Occurs when <see cref="ConfigurationTemplateWorkspace"/> requests language-specific images.
		  /// </summary>
		  public event EventHandler<ImageNeededEventArgs> ImageNeeded;

		  /// <summary>
		  /// Raises the <see cref="CustomValueNeeded"/> event.
		  /// </summary>
		  /// <param name="e">A <see cref="CustomValueEventArgs"/> that contains the event data.</param>
		  protected virtual void OnCustomValueNeeded(CustomValueEventArgs e) {
				if (CustomValueNeeded != null) {
					 CustomValueNeeded(this, e);
				}
		  }

		  /// <summary>
		  /// Raises the <see cref="ValueChanged"/> event.
		  /// </summary>
		  /// <param name="e">A <see cref="ConfValueEventArgs"/> that contains the event data.</param>
		  protected virtual void OnValueChanged(ConfValueEventArgs e) {
				if (ValueChanged != null) {
					 ValueChanged(this, e);
				}
		  }

		  /// <summary>
		  /// Raises the <see cref="CustomValueEdit"/> event.
		  /// </summary>
		  /// <param name="e">A <see cref="CustomValueEventArgs"/> that contains the event data.</param>
		  protected virtual void OnCustomValueEdit(CustomValueEventArgs e) {
				if (CustomValueEdit != null) {
					 CustomValueEdit(this, e);
				}
		  }

		  /// <summary>
		  /// Raises the <see cref="TemplateLinkClick"/> event.
		  /// </summary>
		  /// <param name="e">A <see cref="TemplateLinkEventArgs"/> that contains the event data.</param>
		  protected virtual void OnTemplateLinkClick(TemplateLinkEventArgs e) {
				if (TemplateLinkClick != null) {
					 TemplateLinkClick(this, e);
				}
		  }

		  /// <summary>
		  /// Raises the <see cref="TechnologyCommandRequest"/> event.
		  /// </summary>
		  /// <param name="e">A <see cref="TechnologyCommandRequestEventArgs"/> that contains the event data.</param>
		  protected virtual void OnTechnologyCommandRequest(TechnologyCommandRequestEventArgs e) {
				if (TechnologyCommandRequest != null) {
					 TechnologyCommandRequest(this, e);
				}
		  }

		  /// <summary>
		  /// Raises the <see cref="ImageNeeded"/> event.
		  /// </summary>
		  /// <param name="e">An <see cref="ImageNeededEventArgs"/> that contains the event data.</param>
		  protected virtual void OnImageNeeded(ImageNeededEventArgs e) {
				if (ImageNeeded != null) {
					 ImageNeeded(this, e);
				}
		  }
		  #endregion

		  IList<Configuration> configurations;
		  IDeviceConfiguration deviceConfiguration;
		  ConfigurationTemplate template;
		  ConfObject confObject;
		  List<ConfigurationTemplateEditPanel> editPanels = new List<ConfigurationTemplateEditPanel>();
		  /// <summary>
		  /// Nesting depth of Begin/EndPopulate pairs; IsPopulating is true while any pair is open,
		  /// so panel handlers can tell programmatic value changes from user edits.
		  /// </summary>
		  private volatile int populateCount = 0;  //Counter for nested populations

		  /// <summary>
		  /// Initializes a new instance of the <see cref="ConfigurationTemplateWorkspace"/> class.
		  /// </summary>
		  public ConfigurationTemplateWorkspace() {
				InitializeComponent();
				DoubleBuffered = true;
		  }

		  /// <summary>
		  /// Initializes the components of this control.
		  /// </summary>
		  private void InitializeComponent() {
				this.SuspendLayout();
				// 
				// ConfigurationTemplateWorkspace
				// 
				this.BackgroundImageLayout = ImageLayout.None;
				this.ResumeLayout(false);
		  }

		  /// <summary>
		  /// Gets the configuration associated with this workspace.
		  /// </summary>
		  /// <value>The configuration.</value>
		  public Configuration Configuration {
				get {
					 // The first entry of Configurations is the primary configuration; null when
					 // the list is null or empty.
					 if (Configurations != null && Configurations.Count > 0) return Configurations[0];
					 return null;
				}
		  }

		  /// <summary>
		  /// Gets a list of <see cref="Configuration"/> instances.
		  /// </summary>
		  public IList<Configuration> Configurations { get { return configurations; } }

		  /// <summary>
		  /// Gets the device configuration.
		  /// </summary>
		  public IDeviceConfiguration DeviceConfiguration { get { return deviceConfiguration; } }

		  /// <summary>
		  /// Gets the <see cref="ConfigurationTemplate"/> of this workspace.
		  /// </summary>
		  public ConfigurationTemplate Template { get { return template; } }

		  /// <summary>
		  /// Gets the <see cref="ConfObject"/>.
		  /// </summary>
		  public ConfObject Object { get { return confObject; } }

		  /// <summary>
		  /// Gets a value indicating whether this <see cref="ConfigurationTemplateWorkspace"/> is populating.
		  /// </summary>
		  /// <value><c>true</c> if populating; otherwise, <c>false</c>.</value>
		  public bool IsPopulating { get { return populateCount != 0; } }

		  /// <summary>
		  /// Gets a list of private, internal <see cref="ConfigurationTemplateEditPanel"/> instances.
		  /// </summary>
		  /// <value>The edit panels.</value>
		  protected List<ConfigurationTemplateEditPanel> EditPanels { get { return editPanels; } }

		  /// <summary>
		  /// Sets a list of <see cref="Configuration"/> instances to the workspace.
		  /// </summary>
		  /// <param name="configurations">The configurations.</param>
		  public void SetConfigurations(IList<Configuration> configurations) {
				// Clearing the template and then setting it again forces RemoveTemplateControls
				// and CreateTemplateControls to run, because editors depend on the configurations:
				// FindConfParameter, and with it the editor type, is resolved when panels are
				// created. Setting the same template alone would only repopulate.
				ConfigurationTemplate template = Template;
				SetTemplate(null, null);
				this.configurations = configurations;
				SetTemplate(template, null);
		  }

		  /// <summary>
		  /// Sets a list of <see cref="Configuration"/> instances to the workspace.
		  /// </summary>
		  /// <param name="configurations">The configurations.</param>
		  public void SetConfigurations(params Configuration[] configurations) {
				List<Configuration> list = new List<Configuration>();
				foreach (Configuration c in configurations) {
					 list.Add(c);
				}
				SetConfigurations(list);
		  }

		  /// <summary>
		  /// Configures the workspace with a <see cref="IDeviceConfiguration"/>.
		  /// </summary>
		  /// <param name="deviceConfiguration">The device configuration.</param>
		  public void SetDeviceConfiguration(IDeviceConfiguration deviceConfiguration) {
				// The same clear-and-restore pattern as SetConfigurations, so data point panels
				// are rebuilt against the new device configuration. The bound ConfObject is
				// dropped here, because SetTemplate(template) passes null.
				ConfigurationTemplate template = Template;
				SetTemplate(null);
				this.deviceConfiguration = deviceConfiguration;
				SetTemplate(template);
		  }

		  /// <summary>
		  /// Begins to populate the with <see cref="ConfigurationTemplateEditPanel"/> instances.
		  /// </summary>
		  protected void BeginPopulate() {
				populateCount++;
		  }

		  /// <summary>
		  /// Ends the populate the <see cref="ConfigurationTemplateEditPanel"/> instances.
		  /// </summary>
		  protected void EndPopulate() {
				// Clamped at zero so an unmatched EndPopulate cannot drive the counter negative
				// and leave IsPopulating stuck true.
				populateCount = Math.Max(0, populateCount - 1);
		  }

		  /// <summary>
		  /// Finds the corresponding <see cref="ConfParameter"/> for a <see cref="ConfigurationTemplateBaseControl"/>.
		  /// </summary>
		  /// <param name="templateControl">The template control.</param>
		  /// <returns>The corresponding <see cref="ConfParameter"/>, if any; otherwise <c>null</c>.</returns>
		  protected internal ConfParameter FindConfParameter(ConfigurationTemplateBaseControl templateControl) {
				// Parameters are resolved only for non-monitoring templates with a parent list;
				// monitoring templates bind to data points through FindDataPoint instead.
				if (Configurations == null || Template == null || Template.Parent == null || Template.Parent.Type == ConfigurationTemplateListType.Monitoring) return null;

				int applicationSection = 0;
				int sectionAddress = 0;
				int itemOrGroupIndex = 0;
				uint itemId = 0;
				bool isContainer = false;
				string parameterName = string.Empty;
				Configuration config = null;

				if (templateControl is ConfigurationTemplateParameterControl)
					 parameterName = ((ConfigurationTemplateParameterControl)templateControl).ParameterName;
				else return null;

				#region Setting relevant values
				switch (Template.Parent.Type) {
					 case ConfigurationTemplateListType.Items:
						  applicationSection = Template.DefinitionType;
						  sectionAddress = Template.SectionAddress;
						  itemOrGroupIndex = Template.ItemAddress;
						  isContainer = false;
						  config = this.Configuration;
						  break;

					 case ConfigurationTemplateListType.Configuration:
					 case ConfigurationTemplateListType.Universal:
						  config = null;
						  if (!(templateControl is ConfigurationTemplateParameterInstanceControl))
								return null; //only parameterinstancecontrols in configuration- or universal lists

						  ConfigurationTemplateParameterInstanceControl control = (ConfigurationTemplateParameterInstanceControl)templateControl;

						  // The first valid configuration whose definition type matches the
						  // control wins; later configurations of the same type are ignored.
						  foreach (Configuration c in Configurations) {
								if (c.IsValid && c.Definition.Type == control.DefinitionType) {
									 applicationSection = c.Definition.Type;
									 sectionAddress = control.SectionAddress;
									 itemId = control.ItemId;
									 isContainer = true;
									 config = c;
									 break;
								}
						  }
						  break;

					 default:
						  return null;
				}

				// Guards both branches: for Items lists the template's DefinitionType must match
				// the primary configuration's type, otherwise no parameter is found.
				if (config == null || !config.IsValid || config.Definition.Type != applicationSection) return null;

				if (isContainer) {
					 ConfObject obj = config.FindObjectBySectionAddress(sectionAddress, itemId);
					 if (obj == null || obj.Item == null) return null;
					 return obj.Item.GetParameter(parameterName);
				} else {
					 // For Items lists the parameter is taken from the definition's section and
					 // item, addressed by the template itself, not from a concrete object
					 // instance.
					 ConfSection section = config.Definition.SectionsByAddress[sectionAddress];
					 if (section == null) return null;
					 ConfItem item = section.ItemsByAddress[itemOrGroupIndex];
					 if (item == null) return null;
					 return item.GetParameter(parameterName);
				}
				#endregion
		  }

		  /// <summary>
		  /// Finds the corresponding <see cref="ConfObject"/> for a <see cref="ConfigurationTemplateBaseControl"/>.
		  /// </summary>
		  /// <param name="templateControl">The template control.</param>
		  /// <returns>The corresponding <see cref="ConfObject"/>, if any; otherwise <c>null</c>.</returns>
		  protected internal ConfObject FindConfObject(ConfigurationTemplateBaseControl templateControl) {
				// Instance and item controls each resolve their own object by definition type,
				// section address and item id. Every other control falls back to the workspace
				// object passed to SetTemplate.
				if (templateControl is ConfigurationTemplateParameterInstanceControl && Configurations != null) {
					 ConfigurationTemplateParameterInstanceControl control = (ConfigurationTemplateParameterInstanceControl)templateControl;
					 foreach (Configuration c in Configurations) {
						  if (c != null && c.IsValid && c.Definition.Type == control.DefinitionType) {
								return c.FindObjectBySectionAddress(control.SectionAddress, control.ItemId);
						  }
					 }
					 return null;
				} else if (templateControl is ConfigurationTemplateItemControl && Configurations != null) {
					 ConfigurationTemplateItemControl control = (ConfigurationTemplateItemControl)templateControl;
					 foreach (Configuration c in Configurations) {
						  if (c != null && c.IsValid && c.Definition.Type == control.DefinitionType) {
								return c.FindObjectBySectionAddress(control.SectionAddress, control.ItemId);
						  }
					 }
					 return null;
				}
				return Object;
		  }

		  /// <summary>
		  /// Finds the corresponding <see cref="Evrivik.Classes.Enum"/> enumeration for a <see cref="ConfigurationTemplateBaseControl"/>.
		  /// </summary>
		  /// <param name="templateControl">The template control.</param>
		  /// <param name="parameter">The parameter.</param>
		  /// <returns>The corresponding <see cref="Evrivik.Classes.Enum"/>, if any; otherwise <c>null</c>.</returns>
		  protected internal Evrivik.Classes.Enum GetConfParameterEnum(ConfigurationTemplateBaseControl templateControl, ConfParameter parameter) {
				// A parameter with a parent parameter takes its choices from the object's child
				// enum for that parent, so the options follow the parent's current value. Without
				// a resolvable object the result is the empty enum, never null.
				if (parameter.ParentParameter != null) {
					 ConfObject confObject = Object;
					 if (templateControl is ConfigurationTemplateParameterInstanceControl) {
						  ConfigurationTemplateParameterInstanceControl control = (ConfigurationTemplateParameterInstanceControl)templateControl;
						  confObject = FindConfObject(control);
					 }

					 if (confObject == null) return Evrivik.Classes.Enum.Empty;
					 
					 Evrivik.Classes.Enum toRet = confObject.GetChildEnum(parameter.ParentParameter);

					 // Falls back to the parameter's own enum when the object gives no child enum,
					 // and to the empty enum if that is also missing.
					 if (toRet == null) {
						  if (parameter.Enum != null) return parameter.Enum;
						  return Evrivik.Classes.Enum.Empty;
					 }

					 return toRet;
				} else if (parameter != null) {
					 return parameter.Enum;
				} else {
					 return null;
				}
		  }

		  /// <summary>
		  /// Finds the corresponding <see cref="IDeviceDataPoint"/> for a <see cref="MonitoringTemplateDataPointBaseControl"/>
		  /// </summary>
		  /// <param name="templateControl">The template control.</param>
		  /// <returns>The corresponding <see cref="IDeviceDataPoint"/>, if any; otherwise <c>null</c>.</returns>
		  protected internal IDeviceDataPoint FindDataPoint(MonitoringTemplateDataPointBaseControl templateControl) {
				if (DeviceConfiguration == null || Template == null || Template.Parent == null || Template.Parent.Type != ConfigurationTemplateListType.Monitoring) return null;

				// With a point type the lookup needs both IOA and type; without one, a lookup by
				// IOA alone is used.
				if (templateControl.DataPointType != null)
					 return DeviceConfiguration.DataPoints.FindDataPoint(templateControl.IOA, (DataPointType)templateControl.DataPointType);

				return DeviceConfiguration.DataPoints.FindDataPoint(templateControl.IOA);

		  }

		  /// <summary>
		  /// Changes the <see cref="ConfigurationTemplate"/>
		  /// </summary>
		  public void SetTemplate(ConfigurationTemplate template) {
				SetTemplate(template, null);
		  }

		  /// <summary>
		  /// Changes the <see cref="ConfigurationTemplate"/> and applies configuration data to edit panels created from this
		  /// template,
		  /// </summary>
		  /// <param name="template">The template.</param>
		  /// <param name="confObject">The conf object, if available; otherwise <c>null</c>.</param>
		  public void SetTemplate(ConfigurationTemplate template, ConfObject confObject) {
				// The object is stored before the template check, so a call with the same template
				// still swaps the bound object and repopulates the existing panels against it.
				this.confObject = confObject;

				// Window updates stay locked while panels are torn down and rebuilt so the swap is
				// drawn once; the finally block always releases the lock, even when creation or
				// population throws.
				Evrivik.WinApi.LockWindowUpdate(Handle);
				try {
					 // Controls are rebuilt only when the template instance changes; passing the
					 // current template again just repopulates values into the existing panels.
					 if (!object.ReferenceEquals(template, Template)) {
						  //Remove previous
						  this.template = template;
						  RemoveTemplateControls();

						  if (Template != null) {
								SetBackgroundImage();
								Size = new Size(Template.Width, Template.Height);
								CreateTemplateControls();
						  }
					 }

					 if (Template != null) PopulateTemplateControls();
				} finally {
					 Evrivik.WinApi.LockWindowUpdate(IntPtr.Zero);
				}

		  }

		  /// <summary>
		  /// Creates edit panels from template controls.
		  /// </summary>
		  private void CreateTemplateControls() {
				BeginPopulate();
				try {
					 // Template controls are walked from last to first, so EditPanels holds them
					 // in reverse template order; later population and data point updates follow
					 // that order.
					 for (int i = Template.Controls.Count - 1; i >= 0; i--) {
						  ConfigurationTemplateEditPanel editPanel = CreateEditPanel(Template.Controls[i]);
						  if (editPanel != null) {
								editPanel.CreateControl();
								EditPanels.Add(editPanel);
						  }
					 }
				} finally {
					 EndPopulate();
				}
		  }

		  /// <summary>
		  /// Removes all edit panels created from template controls.
		  /// </summary>
		  private void RemoveTemplateControls() {
				// Children are disposed from the end because disposing a control removes it from
				// Controls, which would shift indices under a forward loop. Each background image
				// is detached first, so disposing the child does not touch an image it only
				// references.
				for (int i = this.Controls.Count - 1; i >= 0; i--) {
					 this.Controls[i].BackgroundImage = null;
					 this.Controls[i].Dispose();
				}
				// EditPanels must be cleared together with Controls; otherwise population and
				// SetDataPointValue would reach disposed panels.
				this.Controls.Clear();
				EditPanels.Clear();
		  }

		  /// <summary>
		  /// Populates the <see cref="EditPanels"/> with configuration data. That is, it reads current parameter values
		  /// from the <see cref="Configuration"/> object and displays them in the <see cref="EditPanels"/>.
		  /// </summary>
		  private void PopulateTemplateControls() {
				// Population writes values into panels, and IsPopulating stays true throughout so
				// the resulting panel change notifications can be told apart from user edits.
				BeginPopulate();
				try {
					 for (int i = 0; i < EditPanels.Count; i++) {
						  ConfigurationTemplateEditPanel editPanel = EditPanels[i];
						  if (editPanel is ConfigurationTemplateCheckBoxPanel) {
								ConfObject obj = FindConfObject(editPanel.TemplateControl);
								if (obj != null) {
									 // The icon is requested from the host for every population;
									 // OnIcon stays null if no handler sets Image.
									 ImageNeededEventArgs e = new ImageNeededEventArgs(obj.Item.IconId);
									 OnImageNeeded(e);
									 ((ConfigurationTemplateCheckBoxPanel)editPanel).CheckBox.Checked = obj.IsActive;
									 ((ConfigurationTemplateCheckBoxPanel)editPanel).CheckBox.Text = obj.Caption;
									 ((ConfigurationTemplateCheckBoxPanel)editPanel).CheckBox.OnIcon = e.Image;
								}
						  } else if (editPanel.Parameter != null) {
								ConfObject obj = FindConfObject(editPanel.TemplateControl);      //get individual conf object of edit panel (for parameter instance control which parameters are not all bound to the same conf object)
								if (obj != null) {
									 ConfValue value = obj.Values[editPanel.Parameter.Id];
	
									 // The combo data source is refreshed before the value is
									 // assigned, so a value from a child enum that depends on the
									 // parent's current value can be found in the list.
									 if (editPanel is ConfigurationTemplateComboBoxPanel) {
										  ((ConfigurationTemplateComboBoxPanel)editPanel).UpdateDataSource();
									 }

									 // Editing is blocked for non-editable parameters, for empty
									 // values and for group parameters. A template control's own
									 // Readonly flag can only add the restriction, never lift it.
									 editPanel.ReadOnly = (!editPanel.Parameter.IsEditable) || value.IsEmpty || editPanel.Parameter.Type == ConfParameterType.Group;
									 if (editPanel.TemplateControl is ConfigurationTemplateParameterControl) {
										  editPanel.ReadOnly |= ((ConfigurationTemplateParameterControl)editPanel.TemplateControl).Readonly;
									 }

									 // Custom parameters have no stored value to read; the host
									 // supplies the display value through CustomValueNeeded, and
									 // it stays an empty string if no handler sets it.
									 if (editPanel.Parameter.Type == ConfParameterType.Custom) {
										  CustomValueEventArgs e = new CustomValueEventArgs(obj, editPanel.Parameter);
										  OnCustomValueNeeded(e);
										  editPanel.Value = e.Value;
									 } else {
										  editPanel.Value = value.GetValue();
									 }
								}
						  }
					 }
				} finally {
					 EndPopulate();
				}
		  }

		  /// <summary>
		  /// Sets an IDeviceDataPoint value to all controls bound to the given IOA and type.
		  /// Event will be ignored if pointType is null and occurs for every matching IOA or
		  /// if pointType is not null but different to the data point bound to a template control.
		  /// </summary>
		  /// <param name="ioa"></param>
		  /// <param name="pointType"></param>
		  /// <param name="value">The value to set.</param>
		  /// <param name="datetime"></param>
		  /// <param name="state"></param>
		  public void SetDataPointValue(uint ioa, DataPointType? pointType, object value, DateTime datetime, uint state) {
				if (Template == null || Template.Parent == null || Template.Parent.Type != ConfigurationTemplateListType.Monitoring) {
					 return;
				}

				foreach (ConfigurationTemplateEditPanel panel in EditPanels) {
					 if (panel is MonitoringTemplateBasePanel) {
						  MonitoringTemplateBasePanel p = panel as MonitoringTemplateBasePanel;
						  if (p.IOA == ioa) {
								// A type mismatch is skipped only when both the caller and the
								// panel name a type. If either side is null, every panel with the
								// IOA receives the value.
								if (pointType != null && p.PointType != null && pointType != p.PointType) {
									 continue;
								}
								p.SetValue(value, datetime, state);
						  }

					 }
				}

		  }

		  /// <summary>
		  /// Sets the background image.
		  /// </summary>
		  private void SetBackgroundImage() {
				// The previous image is disposed only after the new one is assigned, so the panel
				// never holds a disposed background image.
				Image oldImage = this.BackgroundImage;
				this.BackgroundImage = Template.CreateBackgroundImage();
				if (oldImage != null) {
					 oldImage.Dispose();
				}
		  }

		  /// <summary>
		  /// Creates a <see cref="ConfigurationTemplateEditPanel"/> from a <see cref="ConfigurationTemplateBaseControl"/>.
		  /// </summary>
		  /// <param name="templateControl">The template control.</param>
		  /// <returns>The created <see cref="ConfigurationTemplateEditPanel"/>, if any; otherwise <c>null</c>.</returns>
		  private ConfigurationTemplateEditPanel CreateEditPanel(ConfigurationTemplateBaseControl templateControl) {

				if (templateControl == null) {
					 return null;
				}

				ConfigurationTemplateEditPanel toRet = null;

				// Exact type comparison, not "is": a subclass of any listed control type gets no
				// panel and is skipped by CreateTemplateControls.
				Type dType = templateControl.GetType();

				#region ConfigurationTemplateLinkPanel
				if (dType == typeof(ConfigurationTemplateLinkControl) || dType == typeof(ConfigurationTemplateAppendFileControl)) {
					 ConfigurationTemplateLinkPanel p = new ConfigurationTemplateLinkPanel();
					 p.SetTemplateControl(this, templateControl);
					 toRet = p;
				}
				#endregion

				#region ConfigurationTemplateComboBoxPanel/ConfigurationTemplateTextBoxPanel
				else if (dType == typeof(ConfigurationTemplateParameterControl) || dType == typeof(ConfigurationTemplateParameterInstanceControl)) {
					 ConfParameter parameter = FindConfParameter(templateControl);
					 // Parameter controls that cannot be resolved produce no panel, so a template
					 // can list parameters absent from the loaded configuration.
					 if (parameter == null) {
						  return null;
					 }

					 Evrivik.Classes.Enum pEnum = GetConfParameterEnum(templateControl, parameter);
					 if (pEnum != null) {
						  // Order matters: an enum with a bits format gets a bit editor, an enum
						  // with a list format gets a combo with the list items followed by the
						  // enum values, and any other enum gets a combo over the enum alone.
						  if (parameter.Format.Contains(Evrivik.Classes.FormatTypes.KeyBits)) {
   						  ConfigurationTemplateBitEditorBoxPanel p = new ConfigurationTemplateBitEditorBoxPanel();
						     p.SetTemplateControl(this, templateControl);
					        p.SetEnum(pEnum);

					        toRet = p;
						  } else if (parameter.Format.Contains(Evrivik.Classes.FormatTypes.KeyList)) { //Parameter Enumeration with list
						     ConfigurationTemplateComboBoxPanel p = new ConfigurationTemplateComboBoxPanel();
						     p.SetTemplateControl(this, templateControl);

						     ArrayList list = Configuration.GetComboItemList(parameter.Format[Evrivik.Classes.FormatTypes.KeyList]);
						     foreach (Evrivik.Classes.EnumValue v in pEnum.Values) {
						          list.Add(new System.Collections.DictionaryEntry(v.Caption, v.UValue));
						     }
						     p.SetDataSource("Value", "Key", list);

						     toRet = p;
					     } else { //Parameter Enumeration
						     ConfigurationTemplateComboBoxPanel p = new ConfigurationTemplateComboBoxPanel();
						     p.SetTemplateControl(this, templateControl);
						     p.SetDataSource("UValue", "Caption", pEnum);
						     toRet = p;
					     }
					 } else if (parameter.Format.Contains(Evrivik.Classes.FormatTypes.KeyList)) {
						  ConfigurationTemplateComboBoxPanel p = new ConfigurationTemplateComboBoxPanel();
						  p.SetTemplateControl(this, templateControl);
						  p.SetDataSource("Value", "Key", Configuration.GetComboItemList(parameter.Format[Evrivik.Classes.FormatTypes.KeyList]));
						  toRet = p;
					 } else if (parameter.Type == ConfParameterType.Custom) {
						  ConfigurationTemplateLinkLabelPanel p = new ConfigurationTemplateLinkLabelPanel();
						  p.SetTemplateControl(this, templateControl);

						  toRet = p;
					 } else if (parameter.Type == ConfParameterType.Integer && parameter.Format.Contains(Evrivik.Classes.FormatTypes.KeyEvrivikTime)) {
						  ConfigurationTemplateMonthCalendarEditorBoxPanel p = new ConfigurationTemplateMonthCalendarEditorBoxPanel();
						  p.SetTemplateControl(this, templateControl);

						  toRet = p;
					 } else if (parameter.Type == ConfParameterType.Binary && parameter.SPLDataTypeParameter != null && parameter.AlignedSize >= 4) {
						  ConfigurationTemplateTextBoxPanel p = new ConfigurationTemplateTextBoxPanel();
						  p.SetTemplateControl(this, templateControl);
						  toRet = p;
					 } else if (parameter.IsBinaryType) {
						  ConfigurationTemplateBinaryEditorBoxPanel p = new ConfigurationTemplateBinaryEditorBoxPanel();
						  p.SetTemplateControl(this, templateControl);
						  if (parameter.Type == ConfParameterType.Binary && p.BinaryEditorBox != null) p.BinaryEditorBox.MaxSize = (uint)parameter.AlignedSize;
						  toRet = p;
					 } else {
						  ConfigurationTemplateTextBoxPanel p = new ConfigurationTemplateTextBoxPanel();
						  p.SetTemplateControl(this, templateControl);
						  toRet = p;
					 }
				}
				#endregion

				#region MonitoringTemplateNumericValuePanel
				else if (dType == typeof(MonitoringTemplateNumericValueControl)) {
					 MonitoringTemplateNumericValuePanel p = new MonitoringTemplateNumericValuePanel();
					 p.SetTemplateControl(this, templateControl);
					 toRet = p;
				}
				#endregion

				#region MonitoringTemplateProgressBarPanel
				else if (dType == typeof(MonitoringTemplateProgressControl)) {
					 MonitoringTemplateProgressBarPanel p = new MonitoringTemplateProgressBarPanel();
					 p.SetTemplateControl(this, templateControl);
					 toRet = p;
				}
				#endregion

				#region MonitoringTemplateChartPanel
				else if (dType == typeof(MonitoringTemplateChartControl)) {
					 MonitoringTemplateChartPanel p = new MonitoringTemplateChartPanel();
					 p.SetTemplateControl(this, templateControl);
					 toRet = p;
				}
				#endregion

				#region MonitoringTemplateCheckBoxPanel
				else if (dType == typeof(MonitoringTemplateCheckBoxControl)) {
					 MonitoringTemplateCheckBoxPanel p = new MonitoringTemplateCheckBoxPanel();
					 p.SetTemplateControl(this, templateControl);
					 // Monitoring check boxes do not write configuration values; a check change
					 // only forwards a technology command request to the host.
					 p.CheckedChanged += new EventHandler<MonitoringTemplateCheckBoxPanelCheckedEventArgs>(CheckBoxPanel_CheckedChanged);
					 toRet = p;
				}
				#endregion
				#region ConfigurationTemplateCheckBoxPanel
				else if (dType == typeof(ConfigurationTemplateItemControl)) {
					 ConfigurationTemplateCheckBoxPanel p = new ConfigurationTemplateCheckBoxPanel();
					 p.SetTemplateControl(this, templateControl);
					 p.CheckBox.OffIcon = ImageResources.ImageDeactivated;
					 toRet = p;
				}
				#endregion



				// Link panels reuse the ValueChanged event to signal a click, so they are routed
				// to the link handler instead of the value handler.
				if (toRet != null && !(toRet is ConfigurationTemplateLinkPanel)) {
					 toRet.ValueChanged += new EventHandler(EditPanel_ValueChanged);
				} else if (toRet != null) {
					 toRet.ValueChanged += new EventHandler(EditPanel_TemplateLinkClicked);
				}

				return toRet;
		  }

		  /// <summary>
		  /// The CheckedChanged-Event just triggers a TechCommand.
		  /// The Passive-CB does not change its value in this event. This is performed
		  /// when a Passive-Event normally occurs.
		  /// The Activation-CB will open/close CB and does not mean it was operated.
		  /// </summary>
		  /// <param name="sender">a <see cref="MonitoringTemplateCheckBoxPanel"/> object.</param>
		  /// <param name="checkedEvtArgs">The checked EVT ARGS.</param>
		  private void CheckBoxPanel_CheckedChanged(object sender,
					 MonitoringTemplateCheckBoxPanelCheckedEventArgs checkedEvtArgs) {
				// send corresponding TechCommand
				TechnologyCommandRequestEventArgs e = new TechnologyCommandRequestEventArgs(checkedEvtArgs.IOA,
					 checkedEvtArgs.DataPointType, checkedEvtArgs.Value);
				OnTechnologyCommandRequest(e);
		  }

		  /// <summary>
		  /// Handles the ValueChanged event of an edit panel.
		  /// </summary>
		  private void EditPanel_ValueChanged(object sender, EventArgs e) {

				ConfigurationTemplateCheckBoxPanel checkBoxPanel;
				checkBoxPanel = sender as ConfigurationTemplateCheckBoxPanel;
				if (null != checkBoxPanel) {
					 if (null == checkBoxPanel.TemplateControl) {
						  return;
					 }

					 ConfObject obj = FindConfObject(checkBoxPanel.TemplateControl);

					 if (null == obj) {
						  return;
					 }

					 // Activation is written to the object directly; the first value is reported
					 // as the changed value.
					 obj.IsActive = checkBoxPanel.CheckBox.Checked;
					 // select Value1 who is the indicator that the activation is done by an user
					 ConfValue value = obj.Values[0];

					 OnValueChanged(new ConfValueEventArgs(obj, value));
					 return;
				}

				if (sender is ConfigurationTemplateEditPanel) {
					 ConfigurationTemplateEditPanel editPanel = sender as ConfigurationTemplateEditPanel;

					 if (null == editPanel || null == editPanel.Parameter || null == editPanel.TemplateControl) {
						  return;
					 }

					 ConfObject obj = FindConfObject(editPanel.TemplateControl);
					 if (null == obj) {
						  return;
					 }

					 // Custom parameters are not written here; the host performs the edit through
					 // CustomValueEdit.
					 if (editPanel.Parameter.Type == ConfParameterType.Custom) {
						  OnCustomValueEdit(new CustomValueEventArgs(obj, editPanel.Parameter));
					 } else {
						  ConfValue value = obj.Values[editPanel.Parameter.Id];

						  try {
								value.SetValue(editPanel.Value);

								OnValueChanged(new ConfValueEventArgs(obj, value));

								// After a parent combo changes, each child parameter's combo bound
								// to the same object is given the enum that now follows from the
								// parent's value, falling back to the child's own enum or to the
								// empty enum.
								if (editPanel is ConfigurationTemplateComboBoxPanel && value.Parameter.ChildParameters.Count > 0) {
									 foreach (ConfParameter p in value.Parameter.ChildParameters) {
										  Evrivik.Classes.Enum pEnum = obj.GetChildEnum(value.Parameter);

										  if (pEnum == null) {
												if (p.Enum != null) pEnum = p.Enum;
												else pEnum = Evrivik.Classes.Enum.Empty;
										  }

										  ConfigurationTemplateComboBoxPanel control = null;

										  foreach (ConfigurationTemplateEditPanel panel in EditPanels) {
												ConfObject childObject = FindConfObject(panel.TemplateControl);
												if (panel is ConfigurationTemplateComboBoxPanel && childObject == obj &&
													 panel.Parameter == p) {
													 control = (ConfigurationTemplateComboBoxPanel)panel;
													 break;
												}
										  }

										  if (control != null) {
												control.SetDataSource(pEnum); // takes default datamembers given by Evrivik.Classes.Enum class
										  }
									 }
								}
						  } catch (Exception ex) {
								// Show the value the configuration actually holds and report the error.
								BeginPopulate();
								try {
									 editPanel.Value = value.GetValue();
								} finally {
									 EndPopulate();
								}
								MessageBox.Show(this, ex.Message, string.Empty, MessageBoxButtons.OK, MessageBoxIcon.Error);
						  }

					 }
				}
		  }

		  /// <summary>
		  /// Handles the <see cref="TemplateLinkClick"/> event of an edit panel.
		  /// </summary>
		  /// <param name="sender">The sender.</param>
		  /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		  private void EditPanel_TemplateLinkClicked(object sender, EventArgs e) {
				ConfigurationTemplateLinkPanel editPanel = sender as ConfigurationTemplateLinkPanel;

				if (editPanel == null || editPanel.TemplateControl == null) {
					 return;
				}

				ConfigurationTemplateAppendFileControl control = editPanel.TemplateControl as ConfigurationTemplateAppendFileControl;

				if (control == null || control.Template == null) {
					 return;
				}

				OnTemplateLinkClick(new TemplateLinkEventArgs(Template, control.Template));
		  }
	 }

	 /// <summary>
	 /// Provides data for the <see cref="ConfigurationTemplateWorkspace.ImageNeeded"/> event.
	 /// </summary>
	 public class ImageNeededEventArgs : EventArgs
	 {
		  /// <summary>
		  /// Initializes a new instance of the <see cref="ImageNeededEventArgs"/> class.
		  /// </summary>
		  /// <param name="imageId">The image id.</param>
		  public ImageNeededEventArgs(int imageId) {
				ImageId = imageId;
				// Image stays null unless a handler supplies one.
				Image = null;
		  }

		  /// <summary>
		  /// Gets the image id.
		  /// </summary>
		  /// <value>The image id.</value>
		  public int ImageId { get; private set; }

		  /// <summary>
		  /// Gets or sets the image.
		  /// </summary>
		  /// <value>The image.</value>
		  public Image Image { get; set; }
	 }
}


namespace Evrivik.Config5.Templates
{
	 /// <summary>
	 /// Provides data for the <see cref="ConfigurationTemplateWorkspace.CustomValueNeeded"/> and 
	 /// <see cref="ConfigurationTemplateWorkspace.CustomValueEdit"/> events.
	 /// </summary>
	 public class CustomValueEventArgs : EventArgs
	 {
		  private ConfObject confObject;
		  private ConfParameter parameter;
		  /// <summary>
		  /// Defaults to an empty string, so a CustomValueNeeded that no handler answers shows an
		  /// empty value and not null.
		  /// </summary>
		  private object value = string.Empty;

		  /// <summary>
		  /// Initializes a new instance of the <see cref="CustomValueEventArgs"/> class.
		  /// </summary>
		  /// <param name="confObject">The conf object.</param>
		  /// <param name="parameter">The parameter.</param>
		  public CustomValueEventArgs(ConfObject confObject, ConfParameter parameter) {
				this.confObject = confObject;
				this.parameter = parameter;
		  }

		  /// <summary>
		  /// Gets the <see cref="ConfObject"/>.
		  /// </summary>
		  /// <value>The conf object.</value>
		  public ConfObject Object {
				get { return confObject; }
		  }

		  /// <summary>
		  /// Gets the <see cref="ConfParameter"/>.
		  /// </summary>
		  /// <value>The parameter.</value>
		  public ConfParameter Parameter {
				get { return parameter; }
		  }

		  /// <summary>
		  /// Gets or sets the value.
		  /// </summary>
		  /// <value>The value.</value>
		  public object Value {
				get { return value; }
				set { this.value = value; }
		  }
	 }
} 
