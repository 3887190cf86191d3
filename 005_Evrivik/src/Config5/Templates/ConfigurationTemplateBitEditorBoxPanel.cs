/*
 * Edit panel for a parameter shown in a read-only BitEditorBox. The box is laid out beside or
 * under the label like the other parameter panels, and its Text is the panel's value. SetEnum
 * hands an Evrivik.Classes.Enum to the box when one exists.
 */
using System;
 using System.Drawing;
 using System.Windows.Forms;
 using Evrivik.Classes;
 using Evrivik.Config5;
 using Evrivik.Controls;
 
 namespace Evrivik.Config5.Templates {
 	public class ConfigurationTemplateBitEditorBoxPanel : Evrivik.Config5.Templates.ConfigurationTemplateEditPanel {
 		
 		public BitEditorBox BitEditorBox {
 			get { return this.EditControl as BitEditorBox; }
 		}
 		
 		protected override void CreateEditControl() {
 			base.CreateEditControl();
 			
 			ConfigurationTemplateParameterControl parameterControl = this.TemplateControl as ConfigurationTemplateParameterControl;
 			if (parameterControl == null) return;
 			if (this.Parameter == null) return;
 			
 			BitEditorBox ctrl = new BitEditorBox();
 			ctrl.BorderStyle = BorderStyle.FixedSingle;
 			ctrl.TextBox.ReadOnly = true;
 			ctrl.BackColor = SystemColors.Window;
 			ctrl.Parent = this;
 			if (this.Label != null) {
 				if (parameterControl.LabelParameterRelation == LabelParameterRelation.LabelBeforeParameter) {
 					ctrl.Location = new Point(this.Label.Width + this.Label.Margin.Right + ctrl.Margin.Left, 0);
 					ctrl.Width = parameterControl.Width - this.Label.Width - this.Label.Margin.Right - ctrl.Margin.Left;
 					this.Label.Top = ctrl.Top + (ctrl.Height - this.Label.Height) / 2;
 				} else {
 					// Below the label, the box starts at the label height plus the label's bottom
 					// margin and its own top margin, and it takes the full template width.
 					ctrl.Location = new Point(0, this.Label.Height + this.Label.Margin.Bottom + ctrl.Margin.Top);
 					ctrl.Width = parameterControl.Width;
 				}
 			} else {
 				ctrl.Location = Point.Empty;
 				ctrl.Width = parameterControl.Width;
 			}
 			// Text changes in the box are routed to the base class's default value-changed
 			// handler.
 			ctrl.TextChanged += EditControl_DefaultValueChangedEventHandler;
 			this.EditControl = ctrl;
 			this.ToolTip.SetToolTip(this.EditControl, this.Parameter.Description);
 		}
 		
 		public virtual void SetEnum(Evrivik.Classes.Enum Enum) {
 			if (this.BitEditorBox != null) {
 				this.BitEditorBox.Enum = Enum;
 			}
 		}
 		
 		public override object Value {
 			get {
 				if (this.BitEditorBox != null) {
 					// With no box, reading gives an empty string and writing does nothing; a
 					// non-string value is passed to the box as null.
 					return this.BitEditorBox.Text;
 				}
 				return string.Empty;
 			}
 			set {
 				if (this.BitEditorBox != null) {
 					this.BitEditorBox.Text = value as string;
 				}
 			}
 		}
 	}
 }
