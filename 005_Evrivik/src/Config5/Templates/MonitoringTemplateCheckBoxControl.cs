using System.Xml;

namespace Evrivik.Config5.Templates
{
    /// <summary>
    /// Контрол шаблона отображения информации о значении цифрового параметра в виде чек-бокса.
    /// </summary>
    public class MonitoringTemplateCheckBoxControl : MonitoringTemplateDataPointBaseControl
    {
        /// <summary>
        /// This is the raw value that is taken as the checked state.
        /// </summary>
        public string CheckedValue { get; set; }

        /// <summary>
        /// Текст надписи, отображаемый, если пришло истинное состояние параметра
        /// </summary>
        public string CheckedText { get; set; }

        /// <summary>
        /// This is the raw value that is taken as the unchecked state.
        /// </summary>
        public string UncheckedValue { get; set; }

        /// <summary>
        /// Текст надписи, отображаемый, если пришло ложное состояние параметра
        /// </summary>
        public string UncheckedText { get; set; }

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="Parent">Родительский конфигурационный шаблон</param>
        public MonitoringTemplateCheckBoxControl(ConfigurationTemplate Parent)
            : base(Parent)
        {
            Width = 180; Height = 30;
        }

        /// <summary>
        /// Тег имени ноды XML-файла описания параметров контрола
        /// </summary>
        protected override string XmlNodeName
        {
            get { return "checkboxcontrol"; }
        }

        /// <summary>
        /// Формирует XML-описание для параметров контрола
        /// </summary>
        /// <param name="controlNode">Нода, содержащая описание параметров контрола</param>
        protected override void SaveNode(XmlNode controlNode)
        {
            base.SaveNode(controlNode);
            XmlDocument doc = controlNode.OwnerDocument;
            XmlAttribute attribute = doc.CreateAttribute("checkedtext");
            // Null values are written as empty attributes, so after reloading they come back as
            // empty strings instead of null.
            attribute.Value = CheckedText;
            controlNode.Attributes.Append(attribute);
            attribute = doc.CreateAttribute("checkedvalue");
            attribute.Value = CheckedValue;
            controlNode.Attributes.Append(attribute);
            attribute = doc.CreateAttribute("uncheckedtext");
            attribute.Value = UncheckedText;
            controlNode.Attributes.Append(attribute);
            attribute = doc.CreateAttribute("uncheckedvalue");
            attribute.Value = UncheckedValue;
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
            XmlAttribute attribute = controlnode.Attributes["checkedtext"];
            // When an attribute is missing, the property keeps the value it had before loading
            // instead of being reset.
            if (attribute != null)
            {
                CheckedText = attribute.Value;
            }
            attribute = controlnode.Attributes["checkedvalue"];
            if (attribute != null)
            {
                CheckedValue = attribute.Value;
            }
            attribute = controlnode.Attributes["uncheckedtext"];
            if (attribute != null)
            {
                UncheckedText = attribute.Value;
            }
            attribute = controlnode.Attributes["uncheckedvalue"];
            if (attribute != null)
            {
                UncheckedValue = attribute.Value;
            }
            return true;
        }

        /// <summary>
        /// Строковое представление объекта
        /// </summary>
        /// <returns>Строковое представление объекта</returns>
        public override string ToString()
        {
            return string.Format("CheckBoxValueControl IOA: {0}", IOA);
        }
    }
}
