namespace Evrivik.Config5.Templates
{
    /// <summary>
    /// Edit panel of a link control: the link label or button of an append-file panel, whose click the workspace
    /// turns into a TemplateLinkClick.
    /// </summary>
    public class ConfigurationTemplateLinkPanel : ConfigurationTemplateAppendFilePanel
    {
    }
}
