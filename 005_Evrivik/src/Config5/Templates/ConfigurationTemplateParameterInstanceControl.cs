/*
 * Extends a parameter control with three numbers that address one object: a definition type, a
 * section address and an item Id. SaveNode and Load let the parameter control handle its own
 * attributes first and then write or read these three as invariant-culture integers.
 */
using System.Globalization;
using System.Xml;

namespace Evrivik.Config5.Templates
{
    /// <summary>
    /// A parameter control of a Configuration or Universal list: it names the object too, by the definition type of
    /// its configuration, the section address and the object's Id.
    /// </summary>
    public class ConfigurationTemplateParameterInstanceControl : ConfigurationTemplateParameterControl
    {
        public ConfigurationTemplateParameterInstanceControl(ConfigurationTemplate Parent) : base(Parent)
        {
        }

        public int DefinitionType { get; set; }

        public int SectionAddress { get; set; }

        public uint ItemId { get; set; }

        protected override string XmlNodeName
        {
            get { return "parameterinstancecontrol"; }
        }

        protected override void SaveNode(XmlNode controlNode)
        {
            base.SaveNode(controlNode);
            XmlElement element = (XmlElement)controlNode;
            // Invariant culture writes plain digits, such as "-5" or "16", which Load parses back
            // with the same culture.
            element.SetAttribute("definition", DefinitionType.ToString(CultureInfo.InvariantCulture));
            element.SetAttribute("section", SectionAddress.ToString(CultureInfo.InvariantCulture));
            element.SetAttribute("itemid", ItemId.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>An unreadable address fails the load.</summary>
        protected override bool Load(XmlNode controlnode)
        {
            if (!base.Load(controlnode)) return false;
            XmlElement element = (XmlElement)controlnode;
            int definitionType, sectionAddress;
            uint itemId;
            // All three must parse or the load fails; the properties are assigned only afterwards,
            // so a failed load leaves them unchanged. An empty or missing attribute fails, and
            // itemid rejects a negative number such as "-1".
            if (!int.TryParse(element.GetAttribute("definition"), NumberStyles.Integer, CultureInfo.InvariantCulture, out definitionType)
                || !int.TryParse(element.GetAttribute("section"), NumberStyles.Integer, CultureInfo.InvariantCulture, out sectionAddress)
                || !uint.TryParse(element.GetAttribute("itemid"), NumberStyles.Integer, CultureInfo.InvariantCulture, out itemId)) return false;
            DefinitionType = definitionType;
            SectionAddress = sectionAddress;
            ItemId = itemId;
            return true;
        }

        public override string ToString()
        {
            // For definition 3, section 16 and Id 7 this reads "ParameterInstanceControl D: 3, S:
            // 16, ID: 7:" followed by the parameter name.
            return string.Format("ParameterInstanceControl D: {0}, S: {1}, ID: {2}: {3}", DefinitionType, SectionAddress, ItemId, ParameterName);
        }
    }
}
