using System.Windows.Forms;
using Evrivik.Devices;

namespace Evrivik.Config5.Templates
{
    /// <summary>
    /// Defines a <see cref="MonitoringTemplateControlSet"/>'s control to represent a numeric value.
    /// </summary>
    public class MonitoringTemplateNumericValueControl : MonitoringTemplateDataPointBaseControl
    {
        /// <summary>
        /// Creates a new instance of <see cref="MonitoringTemplateNumericValueControl"/>.
        /// </summary>
        /// <param name="Parent">The parent.</param>
        public MonitoringTemplateNumericValueControl(ConfigurationTemplate Parent) : base(Parent)
        {
            // Default size of a new numeric value control in pixels; a loaded control may carry
            // other values.
            this.Width = 160;
            this.Height = 24;
        }

        /// <summary>
        /// Gets the name of this node in the XML settings file stream.
        /// </summary>
        protected override string XmlNodeName
        {
            get { return "numericvaluecontrol"; }
        }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>A string that represents the current object.</returns>
        public override string ToString()
        {
            // Overrides the base text so the design panel names this control type and shows only
            // the IOA.
            return string.Format("NumericValueControl IOA: {0}", this.IOA);
        }
    }
}
