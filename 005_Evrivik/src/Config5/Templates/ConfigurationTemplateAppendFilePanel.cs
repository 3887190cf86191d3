 /*
  * Edit panel for an append-file template control. Instead of a label and an editor it shows one
  * LinkLabel or Button, chosen by the control's style. The control is captioned with the linked
  * template's caption and uses its description as a tooltip. Clicks go to the base class's default
  * value-changed handler.
  */
 using System.Drawing;
 using System.Windows.Forms;
 
 namespace Evrivik.Config5.Templates {
 	public class ConfigurationTemplateAppendFilePanel : Evrivik.Config5.Templates.ConfigurationTemplateEditPanel {
 		private Control linkControl;
 		public Control LinkControl {
 			get { return this.linkControl; }
 			private set { this.linkControl = value; }
 		}
 		
 		/// <summary>
 		/// LinkLabel and Button are typed views of LinkControl; at most one of them is non-null,
 		/// depending on the style.
 		/// </summary>
 		public LinkLabel LinkLabel {
 			get { return this.LinkControl as LinkLabel; }
 		}
 		
 		public Button Button {
 			get { return this.LinkControl as Button; }
 		}
 		
 		private CheckBox checkBox;
 		public CheckBox CheckBox {
 			get {
 				return this.checkBox;
 			}
 		}
 		
 		/// <summary>
 		/// Removes the label instead of creating one, so the link control can sit at the panel's
 		/// origin.
 		/// </summary>
 		protected override void CreateLabel() {
 			this.RemoveLabel();
 		}
 		
 		protected override void CreateEditControl() {
 			base.CreateEditControl();
 			ConfigurationTemplateAppendFileControl templControl = this.TemplateControl as ConfigurationTemplateAppendFileControl;
 			if (templControl == null) return;
 			// Without a resolvable linked template no link control is created; an unrecognised
 			// style returns the same way in the default branch.
 			if (templControl.Template == null) return;
 			switch (templControl.Style) {
 				case LinkControlStyle.Link: {
 						LinkLabel linkLabel = new LinkLabel();
 						linkLabel.LinkClicked += EditControl_DefaultValueChangedEventHandler;
 						this.EditControl = linkLabel;
 						this.LinkControl = this.EditControl;
 						break;
 					}
 				case LinkControlStyle.Button: {
 						Button button = new Button();
 						button.Image = templControl.Image;
 						button.TextImageRelation = templControl.TextImageRelation;
 						button.Click += EditControl_DefaultValueChangedEventHandler;
 						this.EditControl = button;
 						this.LinkControl = this.EditControl;
 						break;
 					}
 				case LinkControlStyle.FlatButton: {
 						Button button = new Button();
 						button.FlatStyle = FlatStyle.Popup;
 						button.Image = templControl.Image;
 						button.TextImageRelation = templControl.TextImageRelation;
 						button.Click += EditControl_DefaultValueChangedEventHandler;
 						this.EditControl = button;
 						this.LinkControl = this.EditControl;
 						break;
 					}
 				default:
 					return;
 			}
 			this.EditControl.Text = templControl.Template.Caption;
 			this.EditControl.Parent = this;
 			this.EditControl.Location = Point.Empty;
 			// MaximumSize caps the control at the template control's width and height, and Size
 			// then fills that cap, so the control covers exactly the designed area.
 			this.EditControl.MaximumSize = new Size(templControl.Width, templControl.Height);
 			this.EditControl.Size = this.EditControl.MaximumSize;
 			this.checkBox = null;
 			this.ToolTip.SetToolTip(this.EditControl, templControl.Template.Description);
 		}
 	}
 }
