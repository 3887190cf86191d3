using System.Xml;
using System.Globalization;

namespace Evrivik.Config5.Templates
{
    /// <summary>
    /// Контрол шаблона конфигурации для задания значения объекта конфигурации.
    /// </summary>
    public class ConfigurationTemplateItemControl : ConfigurationTemplateBaseControl
    {

        public int DefinitionType
        {
            get; set;
        }

        public int SectionAddress
        {
            get; set;
        }

        public uint ItemId
        {
            get; set;
        }
        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="Parent">Родительский конфигурационный шаблон</param>
        public ConfigurationTemplateItemControl(ConfigurationTemplate Parent)
            : base(Parent)
        {
            Width = 180; Height = 45;
        }

        /// <summary>
        /// Тег имени ноды XML-файла описания параметров контрола
        /// </summary>
        protected override string XmlNodeName
        {
            // This node name is what saved templates use to recognise this control type, so
            // changing it makes existing files unreadable.
            get { return "checkboxcontrolc"; }
        }

        /// <summary>
        /// Формирует XML-описание для параметров контрола
        /// </summary>
        /// <param name="controlNode">Нода, содержащая описание параметров контрола</param>
        protected override void SaveNode(XmlNode controlNode)
        {
            base.SaveNode(controlNode);
            XmlDocument doc = controlNode.OwnerDocument;
            // All three attributes are written with the invariant culture, so they parse back the
            // same way on any locale.
            XmlAttribute attribute = doc.CreateAttribute("definition");
            attribute.Value = DefinitionType.ToString(CultureInfo.InvariantCulture);
            controlNode.Attributes.Append(attribute);
            attribute = doc.CreateAttribute("section");
            attribute.Value = SectionAddress.ToString(CultureInfo.InvariantCulture);
            controlNode.Attributes.Append(attribute);
            attribute = doc.CreateAttribute("itemid");
            attribute.Value = ItemId.ToString(CultureInfo.InvariantCulture);
            controlNode.Attributes.Append(attribute);
        }

        /// <summary>
        /// Загружает XML-описание для параметров контрола
        /// </summary>
        /// <param name="controlnode">Нода, содержащая описание параметров контрола</param>
        /// <returns>true - загрузка прошла успешно, false - фатальная ошибка загрузки параметров контрола</returns>
        protected override bool Load(XmlNode controlnode)
        {
            if (!base.Load(controlnode)) return false;
            XmlAttribute attribute = controlnode.Attributes["definition"];
            // A missing or unparsable attribute falls back to 0 instead of failing the load. Only
            // a failure in the base load returns false.
            if (attribute == null) DefinitionType = 0;
            else
                try { DefinitionType = int.Parse(attribute.Value, CultureInfo.InvariantCulture); }
                catch { DefinitionType = 0; }
            attribute = controlnode.Attributes["section"];
            if (attribute == null) SectionAddress = 0;
            else
                try { SectionAddress = int.Parse(attribute.Value, CultureInfo.InvariantCulture); }
                catch { SectionAddress = 0; }
            attribute = controlnode.Attributes["itemid"];
            if (attribute == null) ItemId = 0;
            else
                try { ItemId = uint.Parse(attribute.Value, CultureInfo.InvariantCulture); }
                catch { ItemId = 0; }
            return true;
        }

        /// <summary>
        /// Обновляет внешний вид контрола
        /// </summary>
        /// <param name="Control">Пользовательский контрол</param>
        public override void UpdateControl(ConfigurationTemplateDesignPanel Control)
        {
            if (Control == null) return;
            base.UpdateControl(Control);
            // The label always reflects the section and item so each one can be identified on the
            // design surface.
            Control.Text = string.Format("Section: {0}, ItemId: {1}", SectionAddress, ItemId);
            Control.TextVisible = true;
        }

        /// <summary>Возвращает строку, описывающую компонент.</summary>
        /// <returns>Строковое значение, описывающую компонент.</returns>
        public override string ToString()
        {
            return string.Format("CheckBoxCValueControl");
        }
    }
}
