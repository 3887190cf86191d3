using System;
using System.Drawing;
using System.Windows.Forms;

namespace Evrivik.Config5.Templates
{
    /// <summary>
    /// Base of the panels a <see cref="ConfigurationTemplateWorkspace"/> lays out for template controls: placed at the
    /// template control's bounds, it holds an optional label and an edit control that shows the value of its parameter,
    /// and raises <see cref="ValueChanged"/> when the user changes it.
    /// </summary>
    public class ConfigurationTemplateEditPanel : Panel
    {
        private ConfigurationTemplateWorkspace workspace;
        private ConfigurationTemplateBaseControl templateControl;
        private ConfParameter parameter;
        private bool readOnly;
        private readonly ToolTip toolTip = new ToolTip();

        /// <summary>Occurs when the user changes the value in the edit control (not while the workspace populates).</summary>
        public event EventHandler ValueChanged;

        public ConfigurationTemplateWorkspace Workspace { get { return workspace; } }

        public ConfigurationTemplateBaseControl TemplateControl { get { return templateControl; } }

        /// <summary>The parameter the workspace found for the template control, or null.</summary>
        public ConfParameter Parameter { get { return parameter; } }

        public ToolTip ToolTip { get { return toolTip; } }

        public Control EditControl { get; protected set; }

        public Label Label { get; protected set; }

        /// <summary>Text boxes become read-only; other edit controls are disabled.</summary>
        public virtual bool ReadOnly
        {
            get { return readOnly; }
            set
            {
                readOnly = value;
                if (EditControl is TextBoxBase) ((TextBoxBase)EditControl).ReadOnly = value;
                else if (EditControl != null) EditControl.Enabled = !value;
            }
        }

        /// <summary>The value shown in the edit control, in the form <see cref="ConfValue.GetValue"/> gives and SetValue takes.</summary>
        public virtual object Value
        {
            get { return null; }
            set { }
        }

        /// <summary>
        /// Binds the panel to a template control of the workspace: takes its bounds, finds its parameter, joins the
        /// workspace and creates the label and the edit control.
        /// </summary>
        public void SetTemplateControl(ConfigurationTemplateWorkspace workspace, ConfigurationTemplateBaseControl templateControl)
        {
            this.workspace = workspace;
            this.templateControl = templateControl;
            parameter = workspace != null ? workspace.FindConfParameter(templateControl) : null;
            SetBounds(templateControl.X, templateControl.Y, templateControl.Width, templateControl.Height);
            BackColor = templateControl.BackColor;
            Name = templateControl.Name;
            Parent = workspace;
            CreateLabel();
            CreateEditControl();
        }

        /// <summary>A parameter control gets its parameter's caption, unless its label relation is None.</summary>
        protected virtual void CreateLabel()
        {
            RemoveLabel();
            ConfigurationTemplateParameterControl control = TemplateControl as ConfigurationTemplateParameterControl;
            if (control == null || Parameter == null || control.LabelParameterRelation == LabelParameterRelation.None) return;
            Label = new Label();
            Label.AutoSize = true;
            Label.MaximumSize = new Size(control.Width, control.Height);
            Label.Text = Parameter.Caption;
            Label.BackColor = Color.Transparent;
            Label.Parent = this;
        }

        protected void RemoveLabel()
        {
            if (Label == null) return;
            Label.Dispose();
            Label = null;
        }

        /// <summary>Drops the previous edit control; subclasses then create their own.</summary>
        protected virtual void CreateEditControl()
        {
            if (EditControl == null) return;
            EditControl.Dispose();
            EditControl = null;
        }

        /// <summary>Places an edit control beside or below the label, as the parameter control's label relation says.</summary>
        protected void LayoutEditControl(Control control, ConfigurationTemplateParameterControl parameterControl)
        {
            control.Parent = this;
            if (Label != null && parameterControl.LabelParameterRelation == LabelParameterRelation.LabelBeforeParameter)
            {
                control.Location = new Point(Label.Width + Label.Margin.Right + control.Margin.Left, 0);
                control.Width = parameterControl.Width - control.Left;
                Label.Top = control.Top + (control.Height - Label.Height) / 2;
            }
            else
            {
                control.Location = Label != null ? new Point(0, Label.Height + Label.Margin.Bottom + control.Margin.Top) : Point.Empty;
                control.Width = parameterControl.Width;
            }
        }

        /// <summary>The edit controls' change handler: a change made while the workspace populates is not the user's.</summary>
        protected void EditControl_DefaultValueChangedEventHandler(object sender, EventArgs e)
        {
            if (Workspace != null && Workspace.IsPopulating) return;
            OnValueChanged(e);
        }

        protected virtual void OnValueChanged(EventArgs e)
        {
            if (ValueChanged != null) ValueChanged(this, e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) toolTip.Dispose();
            base.Dispose(disposing);
        }
    }
}
