using System.Windows.Forms;
using System.Xml;
using System.Globalization;

namespace Evrivik.Config5.Templates
{
    /// <summary>
    /// Контрол шаблона отображения информации о значении точки ввода-вывода в виде графика.
    /// </summary>
    public class MonitoringTemplateChartControl : MonitoringTemplateDataPointBaseControl
    {
        /// <summary>
        /// This is the default history length. It is used when the attribute is missing or fails to
        /// parse.
        /// </summary>
        private const int DefaultMaxValueCount = 50;

        private int maxValueCount = DefaultMaxValueCount;

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="Parent">Родительский конфигурационный шаблон</param>
        public MonitoringTemplateChartControl(ConfigurationTemplate Parent)
            : base(Parent)
        {
            Width = 240; Height = 120;
        }

        /// <summary>
        /// Максимальное количество отображаемых значений на графике
        /// </summary>
        public int MaxValueCount
        {
            get { return maxValueCount; }
            set { maxValueCount = value; }
        }

        /// <summary>
        /// Возвращает имя ноды контрола шаблона в XML
        /// </summary>
        protected override string XmlNodeName
        {
            get { return "chartcontrol"; }
        }

        /// <summary>
        /// [Перегружено]
        /// Формирует XML-описание для параметров контрола
        /// </summary>
        /// <param name="controlNode">Нода, содержащая описание параметров контрола</param>
        protected override void SaveNode(XmlNode controlNode)
        {
            base.SaveNode(controlNode);
            XmlAttribute attribute = controlNode.OwnerDocument.CreateAttribute("maxvaluecount");
            // The invariant culture keeps the saved files the same across system locales.
            attribute.Value = MaxValueCount.ToString(CultureInfo.InvariantCulture);
            controlNode.Attributes.Append(attribute);
        }

        /// <summary>
        /// [Перегружено]
        /// Загружает XML-описание для параметров контрола
        /// </summary>
        /// <param name="controlnode">Нода, содержащая описание параметров контрола</param>
        /// <returns>true - загрузка прошла успешно, false - фатальная ошибка загрузки параметров контрола</returns>
        protected override bool Load(XmlNode controlnode)
        {
            if (!base.Load(controlnode)) return false;
            XmlAttribute attribute = controlnode.Attributes["maxvaluecount"];
            if (attribute != null)
            {
                int value;
                // A missing or unreadable value falls back to 50. Zero or negative values are
                // accepted as they are.
                if (int.TryParse(attribute.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
                    MaxValueCount = value;
                else MaxValueCount = DefaultMaxValueCount;
            }
            else MaxValueCount = DefaultMaxValueCount;
            return true;
        }

        /// <summary>
        /// [Перегружено]
        /// Строковое представление объекта
        /// </summary>
        /// <returns>Строковое представление объекта</returns>
        public override string ToString()
        {
            return string.Format("ChartControl IOA: {0}", IOA);
        }
    }
}
