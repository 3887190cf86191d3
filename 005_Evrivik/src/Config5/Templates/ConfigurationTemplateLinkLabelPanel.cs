using System.Windows.Forms;

namespace Evrivik.Config5.Templates
{
    /// <summary>
    /// Edit panel of a custom parameter: a link label showing the value the host gives; a click asks the host to
    /// edit the value (the workspace's CustomValueEdit).
    /// </summary>
    public class ConfigurationTemplateLinkLabelPanel : ConfigurationTemplateEditPanel
    {
        public LinkLabel LinkLabel
        {
            get { return EditControl as LinkLabel; }
        }

        protected override void CreateEditControl()
        {
            base.CreateEditControl();
            ConfigurationTemplateParameterControl parameterControl = TemplateControl as ConfigurationTemplateParameterControl;
            if (parameterControl == null || Parameter == null) return;
            LinkLabel linkLabel = new LinkLabel();
            linkLabel.AutoEllipsis = true;
            LayoutEditControl(linkLabel, parameterControl);
            linkLabel.LinkClicked += EditControl_DefaultValueChangedEventHandler;
            EditControl = linkLabel;
            ToolTip.SetToolTip(EditControl, Parameter.Description);
        }

        public override object Value
        {
            get { return LinkLabel != null ? LinkLabel.Text : string.Empty; }
            set
            {
                if (LinkLabel != null) LinkLabel.Text = value != null ? value.ToString() : string.Empty;
            }
        }
    }
}
