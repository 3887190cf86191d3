/*
 * Edits the settings of an append-file template control. Assigning Control copies the control's
 * template name, link style, configuration path and link text into the fields, and
 * UpdateControlProperties writes them back after the base checks pass. The template drop-down is
 * filled from TemplateList, so TemplateList is assigned before Control; otherwise selecting the
 * control's template by value fails and the selection falls back to none. A drop-down button on
 * the inherited toolstrip picks the link style. The Name box follows the chosen template until the
 * user types a different name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Evrivik;
using Evrivik.Config5.Templates;

namespace K2config {
	public class Config5TemplatesAppendFileControlForm : Config5TemplatesGraphicControlForm {
		private System.ComponentModel.IContainer components;
		private Label labelTemplate;
		private System.Windows.Forms.ComboBox comboboxTemplate;
		private Label labelConfiguration;
		private System.Windows.Forms.ComboBox comboboxConfiguration;
		private ContextMenuStrip contextmenuLinkStyle;
		private ToolStripMenuItem menuitemLink;
		private ToolStripMenuItem menuitemButton;
		private ToolStripMenuItem menuitemFlatButton;
		private Label labelLinkText;
		private TextBox textboxLinkText;
		
		protected ToolStripDropDownButton buttonLinkStyle;
		/// <summary>
		/// Name last auto-filled from a template; while textboxName still equals it, a newly
		/// selected template may replace the name.
		/// </summary>
		private string lastName;
		/// <summary>
		/// Style picked on the form, held here until UpdateControlProperties copies it to the
		/// control.
		/// </summary>
		private LinkControlStyle linkControlStyle;
		private ConfigurationTemplateList list;
		
		public Config5TemplatesAppendFileControlForm() {
			/*
			 * Required for Windows Forms Designer support
			 */
			this.InitializeComponent();

			// Built in code and appended to the inherited toolstrip; it shows only the chosen
			// style's image.
			this.buttonLinkStyle = new ToolStripDropDownButton();
			this.buttonLinkStyle.DisplayStyle = ToolStripItemDisplayStyle.Image;
			this.toolstrip.Items.Add(this.buttonLinkStyle);
			
			// The Tags map each menu item to its style for LinkControlStyle_Click and
			// UpdateLinkControlStyle.
			this.menuitemLink.Tag = LinkControlStyle.Link;
			this.menuitemButton.Tag = LinkControlStyle.Button;
			this.menuitemFlatButton.Tag = LinkControlStyle.FlatButton;
			
			// Merge moves the menu items into the button's drop-down, which is where
			// UpdateLinkControlStyle searches for them.
			ToolStripManager.Merge(this.contextmenuLinkStyle, this.buttonLinkStyle.DropDown);

			this.UpdateLinkControlStyle();
		}
		
		public ConfigurationTemplateList TemplateList {
			get {
				return this.list;
			}
			set {
				this.list = value;
				
				// Only an Application-type list fills the drop-down; a null list or any other type
				// empties it. Key holds the template name (the selected value), Value the caption
				// shown.
				if (this.list != null && this.list.Type == ConfigurationTemplateListType.Application) {
					ArrayList dataSource = new ArrayList();
					foreach (string templateName in this.list.TemplateNames) {
						dataSource.Add(new KeyValuePair<string, string>(templateName, this.list[templateName].Caption));
					}
					
					this.comboboxTemplate.ValueMember = "Key";
					this.comboboxTemplate.DisplayMember = "Value";
					this.comboboxTemplate.DataSource = dataSource;
				} else {
					this.comboboxTemplate.DataSource = null;
				}
				
				this.comboboxTemplate.DropDownWidth = Evrivik.Utils.ComboBox.GetMinDropDownWidth(this.comboboxTemplate);
			}
		}
		
		public override ConfigurationTemplateBaseControl Control {
			get {
				return base.Control;
			}
			set {
				base.Control = value;
				
				ConfigurationTemplateAppendFileControl control = this.Control as ConfigurationTemplateAppendFileControl;
				
				if (control != null) {
					this.linkControlStyle = control.Style;
				
					// Setting SelectedValue can throw, for instance when no ValueMember is bound
					// yet; the selection is then cleared.
					try {
						this.comboboxTemplate.SelectedValue = control.TemplateName;
					} catch {
						this.comboboxTemplate.SelectedIndex = -1;
					}
					this.comboboxConfiguration.Text = control.ConfigFilePath;
					this.textboxLinkText.Text = control.LinkText;
				} else {
					// Without an append-file control the fields reset, with Link as the style.
					this.linkControlStyle = LinkControlStyle.Link;
					this.comboboxTemplate.SelectedIndex = -1;
					this.comboboxConfiguration.Text = string.Empty;
					this.textboxLinkText.Text = string.Empty;
				}
				
				this.UpdateLinkControlStyle();
			}
		}
		
		private void UpdateLinkControlStyle() {
			ToolStripItem toolstripitem = Evrivik.Utils.ToolStrip.FindItemByTag(this.buttonLinkStyle.DropDownItems, this.linkControlStyle);
			if (toolstripitem != null) {
				this.buttonLinkStyle.Image = toolstripitem.Image;
				this.buttonLinkStyle.Text = toolstripitem.Text;
				this.buttonLinkStyle.ToolTipText = toolstripitem.ToolTipText;
			}
			
			// Image fields are enabled only for the Button and FlatButton styles.
			this.labelImageName.Enabled = (this.linkControlStyle != LinkControlStyle.Link);
			this.textboxImageName.Enabled = (this.linkControlStyle != LinkControlStyle.Link);
			this.buttonImageList.Enabled = (this.linkControlStyle != LinkControlStyle.Link);
			this.buttonImageListClear.Enabled = (this.linkControlStyle != LinkControlStyle.Link);
		}

		protected override bool UpdateControlProperties() {
			if (!base.UpdateControlProperties()) return false;
			
			ConfigurationTemplateAppendFileControl control = this.Control as ConfigurationTemplateAppendFileControl;
			if (control != null) {
				// Null when no template is selected, which blocks saving.
				string templateName = this.comboboxTemplate.SelectedValue as string;
				if (templateName == null) {
					this.comboboxTemplate.Focus();
					MessageBox.Show(
						this,
						Strings.MessageTemplateNotSelected,
						Strings.Warning,
						MessageBoxButtons.OK,
						MessageBoxIcon.Exclamation
					);
					return false;
				}
				
				// Example: an empty name becomes "Report"; after switching to "Summary" it still
				// equals lastName and becomes "Summary", but a typed "Mine" is kept.
				if (string.IsNullOrEmpty(this.textboxName.Text) || this.textboxName.Text.Equals(this.lastName)) {
					this.textboxName.Text = templateName;
					this.lastName = templateName;
				}
				
				
				// A setter that throws is reported, and false tells the caller that saving failed.
				try {
					control.TemplateName = templateName;
					control.Style = this.linkControlStyle;
					control.ConfigFilePath = this.comboboxConfiguration.Text;
					control.LinkText = this.textboxLinkText.Text;
					return true;
				}
				catch (Exception e) {
					ExceptionForm.Show(this, e, true);
					return false;
				}
			}
			
			// No append-file control means nothing more to check.
			return true;
		}

		private void LinkControlStyle_Click(object sender, System.EventArgs e) {
			ToolStripItem toolstripitem = sender as ToolStripItem;
			if (toolstripitem == null) return;

			try {
				// An item whose Tag is not a LinkControlStyle leaves the style unchanged.
				this.linkControlStyle = (LinkControlStyle)toolstripitem.Tag;
			} catch {}

			this.UpdateLinkControlStyle();
		}
		
		private void comboboxTemplate_SelectedIndexChanged(object sender, System.EventArgs e) {
			if (this.Control is ConfigurationTemplateAppendFileControl) {
				string templateName = this.comboboxTemplate.SelectedValue as string;
				if (templateName != null) {
					// Same naming rule as in UpdateControlProperties, applied as soon as the
					// selection changes.
					if (string.IsNullOrEmpty(this.textboxName.Text) || this.textboxName.Text.Equals(this.lastName)) {
						this.textboxName.Text = templateName;
						this.lastName = templateName;
					}
				}
			}
		}

		#region Windows Form Designer generated code
		/// <summary>Clean up any resources being used.</summary>
		protected override void Dispose( bool disposing ) {
			if(disposing) {
				if (components != null) {
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Config5TemplatesAppendFileControlForm));
			this.labelTemplate = new System.Windows.Forms.Label();
			this.comboboxTemplate = new System.Windows.Forms.ComboBox();
			this.labelConfiguration = new System.Windows.Forms.Label();
			this.comboboxConfiguration = new System.Windows.Forms.ComboBox();
			this.contextmenuLinkStyle = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.menuitemLink = new System.Windows.Forms.ToolStripMenuItem();
			this.menuitemButton = new System.Windows.Forms.ToolStripMenuItem();
			this.menuitemFlatButton = new System.Windows.Forms.ToolStripMenuItem();
			this.labelLinkText = new System.Windows.Forms.Label();
			this.textboxLinkText = new System.Windows.Forms.TextBox();
			this.groupboxLocation.SuspendLayout();
			this.groupboxSize.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.numericY)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.numericX)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.numericHeight)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.numericWidth)).BeginInit();
			this.contextmenuLinkStyle.SuspendLayout();
			this.SuspendLayout();
			// 
			// textboxText
			// 
			resources.ApplyResources(this.textboxText, "textboxText");
			// 
			// labelImageName
			// 
			resources.ApplyResources(this.labelImageName, "labelImageName");
			// 
			// textboxImageName
			// 
			resources.ApplyResources(this.textboxImageName, "textboxImageName");
			// 
			// buttonImageList
			// 
			resources.ApplyResources(this.buttonImageList, "buttonImageList");
			// 
			// panelToolstrip
			// 
			resources.ApplyResources(this.panelToolstrip, "panelToolstrip");
			// 
			// buttonImageListClear
			// 
			resources.ApplyResources(this.buttonImageListClear, "buttonImageListClear");
			// 
			// buttonCancel
			// 
			resources.ApplyResources(this.buttonCancel, "buttonCancel");
			// 
			// buttonOK
			// 
			resources.ApplyResources(this.buttonOK, "buttonOK");
			// 
			// textboxMetadata
			// 
			resources.ApplyResources(this.textboxMetadata, "textboxMetadata");
			// 
			// labelMetadata
			// 
			resources.ApplyResources(this.labelMetadata, "labelMetadata");
			// 
			// labelTemplate
			// 
			resources.ApplyResources(this.labelTemplate, "labelTemplate");
			this.labelTemplate.Name = "labelTemplate";
			// 
			// comboboxTemplate
			// 
			this.comboboxTemplate.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboboxTemplate.FormattingEnabled = true;
			resources.ApplyResources(this.comboboxTemplate, "comboboxTemplate");
			this.comboboxTemplate.Name = "comboboxTemplate";
			this.comboboxTemplate.SelectedIndexChanged += new System.EventHandler(this.comboboxTemplate_SelectedIndexChanged);
			// 
			// labelConfiguration
			// 
			resources.ApplyResources(this.labelConfiguration, "labelConfiguration");
			this.labelConfiguration.Name = "labelConfiguration";
			// 
			// comboboxConfiguration
			// 
			this.comboboxConfiguration.FormattingEnabled = true;
			resources.ApplyResources(this.comboboxConfiguration, "comboboxConfiguration");
			this.comboboxConfiguration.Name = "comboboxConfiguration";
			// 
			// contextmenuLinkStyle
			// 
			this.contextmenuLinkStyle.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
									this.menuitemLink,
									this.menuitemButton,
									this.menuitemFlatButton});
			this.contextmenuLinkStyle.Name = "contextmenuLinkStyle";
			resources.ApplyResources(this.contextmenuLinkStyle, "contextmenuLinkStyle");
			// 
			// menuitemLink
			// 
			this.menuitemLink.Image = global::K2config.Properties.Resources.ImageLinkLabel;
			this.menuitemLink.Name = "menuitemLink";
			resources.ApplyResources(this.menuitemLink, "menuitemLink");
			this.menuitemLink.Click += new System.EventHandler(this.LinkControlStyle_Click);
			// 
			// menuitemButton
			// 
			this.menuitemButton.Image = global::K2config.Properties.Resources.ImageButton;
			this.menuitemButton.Name = "menuitemButton";
			resources.ApplyResources(this.menuitemButton, "menuitemButton");
			this.menuitemButton.Click += new System.EventHandler(this.LinkControlStyle_Click);
			// 
			// menuitemFlatButton
			// 
			this.menuitemFlatButton.Image = global::K2config.Properties.Resources.ImageFlatButton;
			this.menuitemFlatButton.Name = "menuitemFlatButton";
			resources.ApplyResources(this.menuitemFlatButton, "menuitemFlatButton");
			this.menuitemFlatButton.Click += new System.EventHandler(this.LinkControlStyle_Click);
			// 
			// labelLinkText
			// 
			resources.ApplyResources(this.labelLinkText, "labelLinkText");
			this.labelLinkText.Name = "labelLinkText";
			// 
			// textboxLinkText
			// 
			resources.ApplyResources(this.textboxLinkText, "textboxLinkText");
			this.textboxLinkText.Name = "textboxLinkText";
			// 
			// Config5TemplatesAppendFileControlForm
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.textboxLinkText);
			this.Controls.Add(this.labelLinkText);
			this.Controls.Add(this.labelConfiguration);
			this.Controls.Add(this.comboboxConfiguration);
			this.Controls.Add(this.labelTemplate);
			this.Controls.Add(this.comboboxTemplate);
			this.Name = "Config5TemplatesAppendFileControlForm";
			this.Controls.SetChildIndex(this.textboxMetadata, 0);
			this.Controls.SetChildIndex(this.labelMetadata, 0);
			this.Controls.SetChildIndex(this.buttonImageList, 0);
			this.Controls.SetChildIndex(this.buttonImageListClear, 0);
			this.Controls.SetChildIndex(this.textboxText, 0);
			this.Controls.SetChildIndex(this.panelToolstrip, 0);
			this.Controls.SetChildIndex(this.textboxImageName, 0);
			this.Controls.SetChildIndex(this.labelImageName, 0);
			this.Controls.SetChildIndex(this.buttonCancel, 0);
			this.Controls.SetChildIndex(this.buttonOK, 0);
			this.Controls.SetChildIndex(this.buttonColor, 0);
			this.Controls.SetChildIndex(this.labelName, 0);
			this.Controls.SetChildIndex(this.textboxName, 0);
			this.Controls.SetChildIndex(this.groupboxSize, 0);
			this.Controls.SetChildIndex(this.groupboxLocation, 0);
			this.Controls.SetChildIndex(this.comboboxTemplate, 0);
			this.Controls.SetChildIndex(this.labelTemplate, 0);
			this.Controls.SetChildIndex(this.comboboxConfiguration, 0);
			this.Controls.SetChildIndex(this.labelConfiguration, 0);
			this.Controls.SetChildIndex(this.labelLinkText, 0);
			this.Controls.SetChildIndex(this.textboxLinkText, 0);
			this.groupboxLocation.ResumeLayout(false);
			this.groupboxLocation.PerformLayout();
			this.groupboxSize.ResumeLayout(false);
			this.groupboxSize.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.numericY)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.numericX)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.numericHeight)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.numericWidth)).EndInit();
			this.contextmenuLinkStyle.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
	}
}
