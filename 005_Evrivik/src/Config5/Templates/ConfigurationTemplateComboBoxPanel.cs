/*
 * Edit panel that presents a parameter as a drop-down list, laid out beside or under the label
 * like the other parameter panels. The list is filled through SetDataSource, and its SelectedValue
 * is the panel's value. UpdateDataSource asks the workspace for this parameter's enum and rebinds
 * the list.
 */
using System;
 using System.Drawing;
 using System.Collections.Generic;
 using System.Windows.Forms;
 using Evrivik.Classes;
 using Evrivik.Config5;
 
 namespace Evrivik.Config5.Templates {
 	public class ConfigurationTemplateComboBoxPanel : Evrivik.Config5.Templates.ConfigurationTemplateEditPanel {
 		
 		public ComboBox ComboBox {
 			get { return this.EditControl as ComboBox; }
 		}
 		
 		protected override void CreateEditControl() {
 			base.CreateEditControl();
 			
 			ConfigurationTemplateParameterControl parameterControl = this.TemplateControl as ConfigurationTemplateParameterControl;
 			if (parameterControl == null) { return; }
 			if (this.Parameter == null) { return; }
 			
 			ComboBox ctrl = new ComboBox();
 			// DropDownList limits input to the listed items, and at most 16 are shown before
 			// scrolling.
 			ctrl.DropDownStyle = ComboBoxStyle.DropDownList;
 			ctrl.MaxDropDownItems = 16;
 			ctrl.Parent = this;
 			if (this.Label != null) {
 				if (parameterControl.LabelParameterRelation == LabelParameterRelation.LabelBeforeParameter) {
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
 			ctrl.SelectedValueChanged += EditControl_DefaultValueChangedEventHandler;
 			this.EditControl = ctrl;
 			this.ToolTip.SetToolTip(this.EditControl, this.Parameter.Description);
 		}
 		
 		public virtual void SetDataSource(object dataSource) {
 			if (this.ComboBox != null) {
 				// An Evrivik.Classes.Enum is copied item by item from GetList into an ArrayList
 				// before binding; any other object is bound as it is. The drop-down width is then
 				// set from Utils.ComboBox.GetMinDropDownWidth.
 				if (dataSource is Evrivik.Classes.Enum) {
 					System.Collections.IList list = new System.Collections.ArrayList();
 					foreach (object item in ((Evrivik.Classes.Enum)dataSource).GetList()) {
 						list.Add(item);
 					}
 					this.ComboBox.DataSource = list;
 				} else {
 					this.ComboBox.DataSource = dataSource;
 				}
 				this.ComboBox.DropDownWidth = Utils.ComboBox.GetMinDropDownWidth(this.ComboBox);
 			}
 		}
 		
 		public virtual void SetDataSource(string valueMember, string displayMember, object dataSource) {
 			if (this.ComboBox != null) {
 				// The members are set before the data source is assigned, so the list is bound
 				// with them already in place.
 				this.ComboBox.ValueMember = valueMember;
 				this.ComboBox.DisplayMember = displayMember;
 				this.SetDataSource(dataSource);
 			}
 		}
 		
 		public virtual void UpdateDataSource() {
 			// Runs only when the workspace, combo box, parameter and the parameter's
 			// ParentParameter are all present. A null enum from the workspace becomes Enum.Empty,
 			// so the list is rebound rather than keeping its old items.
 			if (this.Workspace != null && this.ComboBox != null && this.Parameter != null && this.Parameter.ParentParameter != null) {
 				Evrivik.Classes.Enum enm = this.Workspace.GetConfParameterEnum(this.TemplateControl, this.Parameter);
 				if (enm == null) enm = Evrivik.Classes.Enum.Empty;
 				this.SetDataSource(enm);
 			}
 		}
 		
 		public override object Value {
 			get {
 				if (this.ComboBox != null) {
 					return this.ComboBox.SelectedValue;
 				}
 				return null;
 			}
 			set {
 				if (this.ComboBox != null) {
 					this.ComboBox.SelectedValue = value;
 				}
 			}
 		}
 		
 		/// <summary>
 		/// Gives text such as "ConfigurationTemplateComboBoxPanel - Parameter: [Speed], Value:
 		/// [3]"; the parameter part is empty when there is no parameter.
 		/// </summary>
 		public override string ToString() {
 			return string.Format("{0} - Parameter: [{1}], Value: [{2}]",
 			                     this.GetType().Name, this.Parameter != null ? this.Parameter.Name : string.Empty, this.Value);
 		}
 	}
 }
