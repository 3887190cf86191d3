using System.Xml;

namespace Evrivik.Config5.Templates
{
    /// <summary>
    /// A template control that edits one parameter, named by <see cref="ParameterName"/>, of the object the workspace
    /// shows (in an Items list: of the template's item).
    /// </summary>
    public class ConfigurationTemplateParameterControl : ConfigurationTemplateBaseControl
    {
        private string parameterName = string.Empty;
        private LabelParameterRelation labelParameterRelation = LabelParameterRelation.LabelBeforeParameter;

        public ConfigurationTemplateParameterControl(ConfigurationTemplate Parent) : base(Parent)
        {
            Width = 200;
            Height = 24;
        }

        public string ParameterName
        {
            get { return parameterName; }
            set { parameterName = value ?? string.Empty; }
        }

        public LabelParameterRelation LabelParameterRelation
        {
            get { return labelParameterRelation; }
            set { labelParameterRelation = value; }
        }

        /// <summary>Makes the value read-only even where the parameter is editable.</summary>
        public bool Readonly { get; set; }

        protected override string XmlNodeName
        {
            get { return "parametercontrol"; }
        }

        public override void UpdateControl(ConfigurationTemplateDesignPanel Control)
        {
            if (Control == null) return;
            base.UpdateControl(Control);
            Control.Text = ToString();
            Control.TextVisible = true;
        }

        protected override void SaveNode(XmlNode controlNode)
        {
            base.SaveNode(controlNode);
            XmlElement element = (XmlElement)controlNode;
            element.SetAttribute("parameter", ParameterName);
            element.SetAttribute("labelparameterrelation", LabelParameterRelation.ToString());
            if (Readonly) element.SetAttribute("readonly", "true");
        }

        /// <summary>A missing parameter name fails the load; the other attributes fall back to defaults.</summary>
        protected override bool Load(XmlNode controlnode)
        {
            if (!base.Load(controlnode)) return false;
            XmlElement element = (XmlElement)controlnode;
            if (!element.HasAttribute("parameter")) return false;
            ParameterName = element.GetAttribute("parameter");
            LabelParameterRelation = Utils.Enum.TryParse<LabelParameterRelation>(element.GetAttribute("labelparameterrelation"), LabelParameterRelation.LabelBeforeParameter);
            Readonly = element.GetAttribute("readonly") == "true";
            return true;
        }

        public override string ToString()
        {
            return string.Format("ParameterControl: {0}", ParameterName);
        }
    }
}
