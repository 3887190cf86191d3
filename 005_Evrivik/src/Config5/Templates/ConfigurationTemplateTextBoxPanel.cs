/*
 * Builds a single-line TextBox as the edit control of a template edit panel. It places the box
 * beside or below the label, following the template control's label relation, and wires text
 * changes to the base change handler. A password character can come from the parameter's format,
 * and the box's text is exposed as the panel's Value.
 */
namespace Evrivik.Config5.Templates
{
	using Evrivik.Classes;
	using System;
	using System.Drawing;
	using System.Windows.Forms;

	public class ConfigurationTemplateTextBoxPanel : ConfigurationTemplateEditPanel
	{
		protected override void CreateEditControl()
		{
			base.CreateEditControl();
			ConfigurationTemplateParameterControl templateControl = base.TemplateControl as ConfigurationTemplateParameterControl;
			if ((templateControl != null) && (base.Parameter != null))
			{
				TextBox box = new TextBox();
				box.Parent = this;
				if (base.Label != null)
				{
					if (templateControl.LabelParameterRelation == LabelParameterRelation.LabelBeforeParameter)
					{
						// With the label first, the box begins after the label and both margins,
						// and it takes the rest of the control's width; for example, label width
						// 80, label right margin 3, box left margin 3 and control width 300 give x
						// = 86 and width 214.
						box.Location = new Point(base.Label.Width + base.Label.Margin.Right + box.Margin.Left, 0);
						box.Width = ((templateControl.Width - base.Label.Width) - base.Label.Margin.Right) - box.Margin.Left;
						// Centres the label vertically against the box.
						base.Label.Top = box.Top + ((box.Height - base.Label.Height) / 2);
					}
					else
					{
						box.Location = new Point(0, (base.Label.Height + base.Label.Margin.Bottom) + box.Margin.Top);
						box.Width = templateControl.Width;
					}
				}
				else
				{
					box.Location = Point.Empty;
					box.Width = templateControl.Width;
				}
				box.TextChanged += new EventHandler(this.EditControl_DefaultValueChangedEventHandler);
				if (base.Parameter.Format.Contains(FormatTypes.KeyPasswordChar))
				{
					// Only the first character of the first format value is used, and an empty
					// value leaves PasswordChar unchanged.
					string str = base.Parameter.Format[FormatTypes.KeyPasswordChar, 0];
					if (!string.IsNullOrEmpty(str))
					{
						box.PasswordChar = str[0];
					}
				}
				base.EditControl = box;
				base.ToolTip.SetToolTip(base.EditControl, base.Parameter.Description);
			}
		}

		public TextBox TextBox
		{
			get
			{
				return (base.EditControl as TextBox);
			}
		}

		public override object Value
		{
			get
			{
				// TextBox is null when no edit control was created, so the getter returns an empty
				// string and the setter does nothing; a non-string value sets Text to null.
				if (this.TextBox != null)
				{
					return this.TextBox.Text;
				}
				return string.Empty;
			}
			set
			{
				if (this.TextBox != null)
				{
					this.TextBox.Text = value as string;
				}
			}
		}
	}
}
