/*
 * Template control that links to another template by name and carries a configuration file path, a
 * link text and a display style. It extends the graphic control, so its design panel shows text,
 * font, color and image. Its own fields are stored as extra attributes on an element named
 * appendfilecontrol. The linked template is resolved on demand through the list that owns the
 * owning template.
 */
using System;
 using System.Xml;
 using System.Drawing;
 using System.Windows.Forms;
 using System.IO.Ports;
 
 namespace Evrivik.Config5.Templates {
 	public class ConfigurationTemplateAppendFileControl : ConfigurationTemplateGraphicControl {
 		
 		public ConfigurationTemplateAppendFileControl(ConfigurationTemplate Parent) : base(Parent) {
 			// New controls start with the shared default font plus underline.
 			this.Font = new Font(ConfigurationTemplateGraphicControl.DefaultFont, ConfigurationTemplateGraphicControl.DefaultFont.Style | FontStyle.Underline);
 		}
 		
 		private string configFilePath = string.Empty;
 		private string linkText = string.Empty;
 		private LinkControlStyle style;
 		/// <summary>
 		/// Has no initializer, so it stays null until set or loaded; Load sets it to an empty
 		/// string when the link attribute is missing.
 		/// </summary>
 		private string templateName;
 		
 		public LinkControlStyle Style {
 			get {
 				return this.style;
 			}
 			set {
 				this.style = value;
 			}
 		}
 		
 		public string TemplateName {
 			get { return this.templateName; }
 			set { this.templateName = value; }
 		}
 		
 		/// <summary>
 		/// Looks up TemplateName in the owning template's parent list; returns null while either
 		/// level of parent is missing.
 		/// </summary>
 		public ConfigurationTemplate Template {
 			get {
 				if (this.Parent == null || this.Parent.Parent == null) {
 					return null;
 				}
 				return this.Parent.Parent[this.TemplateName];
 			}
 		}
 		
 		public string ConfigFilePath {
 			get {
 				return this.configFilePath;
 			}
 			set {
 				this.configFilePath = value;
 			}
 		}
 		
 		public string LinkText {
 			get {
 				return this.linkText;
 			}
 			set {
 				this.linkText = value;
 			}
 		}
 		
 		protected override string XmlNodeName {
 			get {
 				return "appendfilecontrol";
 			}
 		}
 		
 		public override ConfigurationTemplateDesignPanel CreateControl(bool designMode) {
 			ConfigurationTemplateDesignPanel ctrl = base.CreateControl(designMode);
 			ctrl.TextVisible = true;
 			ctrl.Text = this.Text;
 			return ctrl;
 		}
 		
 		/// <summary>
 		/// Applies the base bounds, back color and name, then the text and image properties; the
 		/// background image is cleared so only Image is shown.
 		/// </summary>
 		public override void UpdateControl(ConfigurationTemplateDesignPanel Control) {
 			if (Control == null) return;
 			
 			base.UpdateControl(Control);
 			Control.TextVisible = true;
 			Control.Text = this.Text;
 			Control.TextAlign = this.TextAlign;
 			Control.Font = this.Font;
 			Control.ForeColor = this.ForeColor;
 			Control.TextImageRelation = this.TextImageRelation;
 			Control.Image = this.Image;
 			Control.BackgroundImage = null;
 		}
 		
 		protected override void SaveNode(XmlNode controlNode) {
 			base.SaveNode(controlNode);
 			XmlDocument doc = controlNode.OwnerDocument;
 			XmlAttribute atr;
 			
 			atr = doc.CreateAttribute("link");
 			atr.Value = this.TemplateName;
 			controlNode.Attributes.Append(atr);
 			
 			atr = doc.CreateAttribute("style");
 			// Stored as the enum member name, which Load parses back.
 			atr.Value = this.Style.ToString();
 			controlNode.Attributes.Append(atr);
 			
 			atr = doc.CreateAttribute("configpath");
 			atr.Value = this.ConfigFilePath;
 			controlNode.Attributes.Append(atr);
 			
 			atr = doc.CreateAttribute("linktext");
 			atr.Value = this.LinkText;
 			controlNode.Attributes.Append(atr);
 		}
 		
 		/// <summary>
 		/// Runs only after the base load succeeds. Missing attributes fall back to empty strings
 		/// and to Link for the style; Link is also passed to Utils.Enum.TryParse as its second
 		/// argument.
 		/// </summary>
 		protected override bool Load(XmlNode controlnode) {
 			if (!base.Load(controlnode)) {
 				return false;
 			}
 			
 			XmlAttribute atr;
 			
 			atr = controlnode.Attributes["link"];
 			if (atr == null) {
 				this.TemplateName = string.Empty;
 			} else {
 				this.TemplateName = atr.Value;
 			}
 			
 			atr = controlnode.Attributes["style"];
 			if (atr != null) {
 				this.Style = Utils.Enum.TryParse<LinkControlStyle>(atr.Value, LinkControlStyle.Link);
 			} else {
 				this.Style = LinkControlStyle.Link;
 			}
 			
 			atr = controlnode.Attributes["configpath"];
 			if (atr != null) {
 				this.ConfigFilePath = atr.Value;
 			} else {
 				this.ConfigFilePath = string.Empty;
 			}
 			
 			atr = controlnode.Attributes["linktext"];
 			if (atr != null) {
 				this.LinkText = atr.Value;
 			} else {
 				this.LinkText = string.Empty;
 			}
 			
 			return true;
 		}
 		
 		public override string ToString() {
 			return "AppendFileControl";
 		}
 	}
 }
