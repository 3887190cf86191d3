namespace Evrivik.Config5.Templates
{
    /// <summary>
    /// A link or button that opens another template of the same list, named by TemplateName: an append-file control
    /// without a file, kept off the template's background because its panel shows it.
    /// </summary>
    public class ConfigurationTemplateLinkControl : ConfigurationTemplateAppendFileControl
    {
        public ConfigurationTemplateLinkControl(ConfigurationTemplate Parent) : base(Parent)
        {
        }

        protected override string XmlNodeName
        {
            get { return "linkcontrol"; }
        }

        public override string ToString()
        {
            return "LinkControl";
        }
    }
}
