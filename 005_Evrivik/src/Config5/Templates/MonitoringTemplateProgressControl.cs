using System.Windows.Forms;
using Evrivik.Devices;
using System.Xml;
using System.Globalization;

namespace Evrivik.Config5.Templates
{
	/// <summary>
	/// Defines a <see cref="MonitoringTemplateControlSet"/>'s control to represent
	/// a progress bar.
	/// </summary>
	public class MonitoringTemplateProgressControl : MonitoringTemplateDataPointBaseControl
    {
        /// <summary>
        /// Creates a new instance of <see cref="MonitoringTemplateProgressControl"/>.
        /// </summary>
        /// <param name="Parent">The parent.</param>
        public MonitoringTemplateProgressControl(ConfigurationTemplate Parent) : base(Parent)
        {
            this.Width = 160;
            this.Height = 16;
        }

        /// <summary>
        /// Gets or sets the minimum value of
        /// the progress bar.
        /// </summary>
        public double Minimum
        {
            get
            {
                return this.minimum;
            }
            set
            {
                this.minimum = value;
            }
        }
        private double minimum;

        /// <summary>
        /// Gets or sets the maximum value of the progress bar.
        /// </summary>
        public double Maximum
        {
            get
            {
                return this.maximum;
            }
            set
            {
                this.maximum = value;
            }
        }
        /// <summary>
        /// A new control runs from 0 to 100, but Load uses double.MinValue and double.MaxValue when
        /// an attribute is missing or invalid.
        /// </summary>
        private double maximum = 100;

        /// <summary>
        /// Gets or sets whether a vertical progress bar shall be used.
        /// </summary>
        public bool IsVertical
        {
            get
            {
                return this.isVertical;
            }
            set
            {
                this.isVertical = value;
            }
        }
        private bool isVertical;

        /// <summary>
        /// Gets the name of this node in the XML settings file stream.
        /// </summary>
        protected override string XmlNodeName
        {
            get { return "progresscontrol"; }
        }

        /// <summary>
        /// Saves this <see cref="ConfigurationTemplateGraphicControl"/> instance.
        /// </summary>
        /// <param name="controlNode">XML element representintg this <see cref="ConfigurationTemplateGraphicControl"/> instance.</param>
        protected override void SaveNode(XmlNode controlNode)
        {
            // Save base class properties
            base.SaveNode(controlNode);

            // Save this class' properties
            XmlDocument doc = controlNode.OwnerDocument;

            XmlAttribute xmlAttribute = doc.CreateAttribute("minimum");
            // Invariant culture keeps the decimal point stable across locales, matching the
            // invariant parse in Load.
            xmlAttribute.Value = this.Minimum.ToString(CultureInfo.InvariantCulture);
            controlNode.Attributes.Append(xmlAttribute);

            xmlAttribute = doc.CreateAttribute("maximum");
            xmlAttribute.Value = this.Maximum.ToString(CultureInfo.InvariantCulture);
            controlNode.Attributes.Append(xmlAttribute);

            // "vertical" is written only when true; Load treats a missing attribute as false.
            if (this.IsVertical)
            {
                xmlAttribute = doc.CreateAttribute("vertical");
                xmlAttribute.Value = bool.TrueString.ToLowerInvariant();
                controlNode.Attributes.Append(xmlAttribute);
            }
        }

        /// <summary>
        /// Loads the specified <see cref="ConfigurationTemplateGraphicControl"/> from the specified XML node.
        /// </summary>
        /// <param name="controlnode">The node to read out.</param>
        /// <returns>True if loading succeeds.</returns>
        protected override bool Load(XmlNode controlnode)
        {
            // Read out base class properties
            if (!base.Load(controlnode))
            {
                return false;
            }

            // Read out this class' properties
            XmlAttribute xmlAttribute = controlnode.Attributes["minimum"];
            if (xmlAttribute != null)
            {
                double min;
                if (double.TryParse(xmlAttribute.Value, NumberStyles.Float,
                    CultureInfo.InvariantCulture, out min))
                {
                    this.Minimum = min;
                }
                else
                {
                    // A fallback of the full double range makes the span overflow to infinity, so
                    // SetValue then disables the bar.
                    this.Minimum = double.MinValue;
                }
            }
            else
            {
                this.Minimum = double.MinValue;
            }

            xmlAttribute = controlnode.Attributes["maximum"];
            if (xmlAttribute != null)
            {
                double max;
                if (double.TryParse(xmlAttribute.Value, NumberStyles.Float,
                    CultureInfo.InvariantCulture, out max))
                {
                    this.Maximum = max;
                }
                else
                {
                    this.Maximum = double.MaxValue;
                }
            }
            else
            {
                this.Maximum = double.MaxValue;
            }

            xmlAttribute = controlnode.Attributes["vertical"];
            // Only the exact lower-case text "true" counts; "True" or "1" reads as horizontal.
            this.IsVertical = (xmlAttribute != null) && (xmlAttribute.Value != null)
                && bool.TrueString.ToLowerInvariant().Equals(xmlAttribute.Value);
            return true;
        }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>A string that represents the current object.</returns>
        public override string ToString()
        {
            return string.Format("ProgressControl IOA: {0}", this.IOA);
        }
    }
}
