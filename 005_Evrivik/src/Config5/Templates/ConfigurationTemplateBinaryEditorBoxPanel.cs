 /*
  * Edit panel that shows a parameter in a read-only BinaryEditorBox. The box goes to the right of
  * the label or below it, following the template control's LabelParameterRelation. Value reads and
  * writes the box's Value as a string.
  */
 using System.Drawing;
 using System.Windows.Forms;
 using Evrivik.Classes;
 using Evrivik.Controls;
 
 namespace Evrivik.Config5.Templates {
 	public class ConfigurationTemplateBinaryEditorBoxPanel : Evrivik.Config5.Templates.ConfigurationTemplateEditPanel {
 		
 		public BinaryEditorBox BinaryEditorBox {
 			get { return this.EditControl as BinaryEditorBox; }
 		}
 		
 		protected override void CreateEditControl() {
 			base.CreateEditControl();
 			
 			ConfigurationTemplateParameterControl parameterControl = this.TemplateControl as ConfigurationTemplateParameterControl;
 			if (parameterControl == null) return;
 			if (this.Parameter == null) return;
 			
 			BinaryEditorBox ctrl = new BinaryEditorBox();
 			ctrl.BorderStyle = BorderStyle.FixedSingle;
 			ctrl.TextBox.ReadOnly = true;
 			ctrl.BackColor = SystemColors.Window;
 			ctrl.Parent = this;
 			if (this.Label != null) {
 				if (parameterControl.LabelParameterRelation == LabelParameterRelation.LabelBeforeParameter) {
 					// The box starts after the label and both margins, and its width is what
 					// remains of the template width, so its right edge stays at the designed
 					// width. For example, a label 100 wide with 3-pixel margins puts the box at x
 					// 106 with width W - 106. The label is then centered vertically on the box.
 					ctrl.Location = new Point(this.Label.Width + this.Label.Margin.Right + ctrl.Margin.Left, 0);
 					ctrl.Width = parameterControl.Width - this.Label.Width - this.Label.Margin.Right - ctrl.Margin.Left;
 					this.Label.Top = ctrl.Top + (ctrl.Height - this.Label.Height) / 2;
 				} else {
 					ctrl.Location = new Point(0, this.Label.Height + this.Label.Margin.Bottom + ctrl.Margin.Top);
 					ctrl.Width = parameterControl.Width;
 				}
 			} else {
 				ctrl.Location = Point.Empty;
 				ctrl.Width = parameterControl.Width;
 			}
 			ctrl.TextChanged += EditControl_DefaultValueChangedEventHandler;
 			this.EditControl = ctrl;
 			this.ToolTip.SetToolTip(this.EditControl, this.Parameter.Description);
 		}
 		
 		public override object Value {
 			get {
 				if (this.BinaryEditorBox != null) {
 					return this.BinaryEditorBox.Value;
 				}
 				return string.Empty;
 			}
 			set {
 				if (this.BinaryEditorBox != null) {
 					// A value that is not a string is passed on as null.
 					this.BinaryEditorBox.Value = value as string;
 				}
 			}
 		}
 	}
 }
