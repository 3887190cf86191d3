/*
 * Base type for every control placed on a template: a name, position, size, back color and
 * optional metadata. It provides XML save and load, name checks against the other controls of the
 * owning template, and creation of a design panel. Subclasses change the element name through
 * XmlNodeName and extend SaveNode, Load and UpdateControl, calling the base first. CreateFrom is
 * the factory that maps an element name to the matching subclass and loads it.
 */
using System;
 using System.Xml;
 using System.Drawing;
 using System.Globalization;
 
 namespace Evrivik.Config5.Templates {
 	public class ConfigurationTemplateBaseControl {
 		#region Base members
 		private ConfigurationTemplate parent;
 		private string name = string.Empty;
 		private int x;
 		private int y;
 		private int width;
 		private int height;
 		private Color backColor = Color.Transparent;
 		/// <summary>
 		/// Free text saved as a CDATA child; null or empty means none is written.
 		/// </summary>
 		private string metadata;
 		
 		/// <summary>
 		/// The initial name is generated here, before Load or the caller can set one; with a parent
 		/// it is made unique against the parent's current controls.
 		/// </summary>
 		public ConfigurationTemplateBaseControl(ConfigurationTemplate Parent) {
 			this.parent = Parent;
 			this.Name = this.GenerateUniqueName();
 		}
 		
 		public ConfigurationTemplate Parent {
 			get { return this.parent; }
 		}
 		
 		public string Name {
 			get { return this.name; }
 			set { this.name = (value == null ? string.Empty : value); }
 		}
 		
 		public int X {
 			get { return this.x; }
 			set { this.x = value; }
 		}
 		
 		public int Y {
 			get { return this.y; }
 			set { this.y = value; }
 		}
 		
 		public int Width {
 			get { return this.width; }
 			set { this.width = value; }
 		}
 		
 		public int Height {
 			get { return this.height; }
 			set { this.height = value; }
 		}
 		
 		public Color BackColor {
 			get { return this.backColor; }
 			set { this.backColor = value; }
 		}
 		
 		public string MetaData {
 			get { return this.metadata; }
 			set { this.metadata = value; }
 		}
 		
 		protected virtual string XmlNodeName {
 			get { return "control"; }
 		}
 		
 		/// <summary>
 		/// Generated names start from the element name, e.g. "control" here and "appendfilecontrol"
 		/// for the append-file control.
 		/// </summary>
 		public virtual string NamePrefix {
 			get { return this.XmlNodeName; }
 		}
 		#endregion
 		
 		#region Save & Load
 		/// <summary>
 		/// Creates the element named by XmlNodeName, lets SaveNode fill it and then appends it, so
 		/// subclasses only override SaveNode.
 		/// </summary>
 		protected internal virtual void Save(XmlNode rootnode) {
 			XmlNode controlNode = rootnode.OwnerDocument.CreateElement(this.XmlNodeName);
 			this.SaveNode(controlNode);
 			rootnode.AppendChild(controlNode);
 		}
 		
 		protected virtual void SaveNode(XmlNode controlNode) {
 			XmlDocument doc = controlNode.OwnerDocument;
 			XmlAttribute atr;
 			
 			atr = doc.CreateAttribute("name");
 			atr.Value = this.Name;
 			controlNode.Attributes.Append(atr);
 			
 			atr = doc.CreateAttribute("x");
 			atr.Value = this.X.ToString();
 			controlNode.Attributes.Append(atr);
 			
 			atr = doc.CreateAttribute("y");
 			atr.Value = this.Y.ToString();
 			controlNode.Attributes.Append(atr);
 			
 			atr = doc.CreateAttribute("width");
 			atr.Value = this.Width.ToString();
 			controlNode.Attributes.Append(atr);
 			
 			atr = doc.CreateAttribute("height");
 			atr.Value = this.Height.ToString();
 			controlNode.Attributes.Append(atr);
 			
 			atr = doc.CreateAttribute("backcolor");
 			atr.Value = this.BackColor.ToArgb().ToString();
 			controlNode.Attributes.Append(atr);
 			
 			if (!string.IsNullOrEmpty(this.MetaData)) {
 				XmlNode node = doc.CreateCDataSection(this.MetaData);
 				controlNode.AppendChild(node);
 			}
 		}
 		
 		/// <summary>
 		/// Name, width and height are required. False is returned as soon as one is missing, empty
 		/// or not an integer, with earlier fields already set. x and y default to 0 and back color
 		/// to Transparent. If several CDATA children exist, the last one becomes MetaData.
 		/// </summary>
 		protected virtual bool Load(XmlNode controlnode) {
 			XmlAttribute atr;
 			
 			atr = controlnode.Attributes["name"];
 			if (atr == null) return false;
 			if (atr.Value == null) return false;
 			if (atr.Value.Length == 0) return false;
 			this.Name = atr.Value;
 			
 			atr = controlnode.Attributes["width"];
 			if (atr == null) return false;
 			if (!int.TryParse(atr.Value, out this.width)) return false;
 			
 			atr = controlnode.Attributes["height"];
 			if (atr == null) return false;
 			if (!int.TryParse(atr.Value, out this.height)) return false;
 			
 			atr = controlnode.Attributes["x"];
 			if((atr == null) || (!int.TryParse(atr.Value, out this.x))) this.x = 0;
 			
 			atr = controlnode.Attributes["y"];
 			if ((atr == null) || (!int.TryParse(atr.Value, out this.y))) this.y = 0;
 			
 			atr = controlnode.Attributes["backcolor"];
 			if (atr == null) {
 				this.BackColor = Color.Transparent;
 			} else {
 				int argb;
 				if (int.TryParse(atr.Value, out argb)) {
 					this.BackColor = Color.FromArgb(argb);
 				} else {
 					this.BackColor = Color.Transparent;
 				}
 			}
 			
 			if (controlnode.HasChildNodes) {
 				foreach (XmlNode node in controlnode.ChildNodes) {
 					if (node is XmlCDataSection) {
 						XmlCDataSection cdataNode = (XmlCDataSection)node;
 						this.MetaData = cdataNode.Data;
 					}
 				}
 			}
 			return true;
 		}
 		
 		#endregion
 		
 		#region ControName Handling
 		public string GenerateUniqueName() {
 			return this.GenerateUniqueName(this.NamePrefix);
 		}
 		
 		/// <summary>
 		/// Tries the prefix itself, then prefix_2, prefix_3 and so on until CheckUniqueName accepts
 		/// one, so no suffix is ever 1. With "control" and "control_2" present, the result is
 		/// "control_3". Without a parent, the prefix argument is returned as given.
 		/// </summary>
 		public string GenerateUniqueName(string prefix) {
 			string p;
 			if (string.IsNullOrEmpty(prefix)) {
 				p = this.NamePrefix;
 			} else {
 				p = prefix;
 			}
 			// "Parent == null" means this control is not yet added to the template
 			if (this.Parent == null) return prefix;
 			string candidate = p;
 			int nr = 1;
 			while (!this.CheckUniqueName(candidate)) {
 				nr++;
 				candidate = string.Format(CultureInfo.InvariantCulture, "{0}_{1}", p, nr);
 			}
 			return candidate;
 		}
 		
 		/// <summary>
 		/// Compares against every other control of the parent, case-insensitively with the
 		/// invariant culture. This instance is skipped by reference, so a control never clashes
 		/// with itself whether or not it is already in the list. Always true without a parent.
 		/// </summary>
 		public bool CheckUniqueName(string nameCandidate) {
 			if (this.Parent == null) return true;
 			foreach (ConfigurationTemplateBaseControl templControl in this.Parent.Controls) {
 				if ((!object.ReferenceEquals(templControl, this))
 				    && string.Equals(templControl.Name, nameCandidate, StringComparison.InvariantCultureIgnoreCase)) {
 					return false;
 				}
 			}
 			return true;
 		}
 		
 		public bool CheckUniqueName() {
 			return this.CheckUniqueName(this.Name);
 		}
 		#endregion
 		
 		#region Create Control
 		/// <summary>
 		/// The panel gets its bounds, back color and name through UpdateControl, so overrides of
 		/// UpdateControl also shape newly created panels.
 		/// </summary>
 		public virtual ConfigurationTemplateDesignPanel CreateControl(bool designMode) {
 			ConfigurationTemplateDesignPanel ctrl = new ConfigurationTemplateDesignPanel();
 			ctrl.IsDesignMode = designMode;
 			this.UpdateControl(ctrl);
 			return ctrl;
 		}
 		
 		public virtual void UpdateControl(ConfigurationTemplateDesignPanel Control) {
 			if (Control == null) return;
 			Control.SetBounds(this.X, this.Y, this.Width, this.Height);
 			Control.BackColor = this.BackColor;
 			Control.Name = this.Name;
 		}
 		#endregion
 		
 		public override string ToString() {
 			return "Control";
 		}
 		
 		/// <summary>
 		/// Matches the element name case-insensitively, and unknown names return null.
 		/// "checkboxcontrol" and "checkboxcontrolc" map to different types. The new control first
 		/// receives a generated name, which Load then replaces.
 		/// </summary>
 		public static ConfigurationTemplateBaseControl CreateFrom(XmlNode controlnode, ConfigurationTemplate Parent) {
 			if (controlnode == null) return null;
 			ConfigurationTemplateBaseControl ctrl;
 			if (controlnode.Name.Equals("control", StringComparison.InvariantCultureIgnoreCase)) {
 				ctrl = new ConfigurationTemplateBaseControl(Parent);
 			} else if (controlnode.Name.Equals("graphiccontrol", StringComparison.InvariantCultureIgnoreCase)) {
 				ctrl = new ConfigurationTemplateGraphicControl(Parent);
 			} else if (controlnode.Name.Equals("parametercontrol", StringComparison.InvariantCultureIgnoreCase)) {
 				ctrl = new ConfigurationTemplateParameterControl(Parent);
 			} else if (controlnode.Name.Equals("linkcontrol", StringComparison.InvariantCultureIgnoreCase)) {
 				ctrl = new ConfigurationTemplateLinkControl(Parent);
 			} else if (controlnode.Name.Equals("appendfilecontrol", StringComparison.InvariantCultureIgnoreCase)) {
 				ctrl = new ConfigurationTemplateAppendFileControl(Parent);
 			} else if (controlnode.Name.Equals("parameterinstancecontrol", StringComparison.InvariantCultureIgnoreCase)) {
 				ctrl = new ConfigurationTemplateParameterInstanceControl(Parent);
 			} else if (controlnode.Name.Equals("numericvaluecontrol", StringComparison.InvariantCultureIgnoreCase)) {
 				ctrl = new MonitoringTemplateNumericValueControl(Parent);
 			} else if (controlnode.Name.Equals("progresscontrol", StringComparison.InvariantCultureIgnoreCase)) {
 				ctrl = new MonitoringTemplateProgressControl(Parent);
 			} else if (controlnode.Name.Equals("chartcontrol", StringComparison.InvariantCultureIgnoreCase)) {
 				ctrl = new MonitoringTemplateChartControl(Parent);
 			} else if (controlnode.Name.Equals("checkboxcontrol", StringComparison.InvariantCultureIgnoreCase)) {
 				ctrl = new MonitoringTemplateCheckBoxControl(Parent);
 			} else if (controlnode.Name.Equals("checkboxcontrolc", StringComparison.InvariantCultureIgnoreCase)) {
 				ctrl = new ConfigurationTemplateItemControl(Parent);
 			} else {
 				return null;
 			}
 			// The result of Load is not checked; the control is returned with whatever fields were
 			// read.
 			ctrl.Load(controlnode);
 			return ctrl;
 		}
 	}
 }
