using Evrivik.Devices;
using System.Xml;
using System.Globalization;

namespace Evrivik.Config5.Templates
{
    /// <summary>
    /// Base class for classes displaying a <see cref="DataPoint"/> value or state.
    /// </summary>
    public class MonitoringTemplateDataPointBaseControl : ConfigurationTemplateGraphicControl
    {
        /// <summary>
        /// Creates a new instance of <see cref="MonitoringTemplateDataPointBaseControl"/>.
        /// </summary>
        /// <param name="Parent">The parent.</param>
        public MonitoringTemplateDataPointBaseControl(ConfigurationTemplate Parent) : base(Parent) { }

        /// <summary>
        /// The <see cref="Evrivik.Devices.DataPoint"/>.IOA used/monitored by this control.
        /// </summary>
        public uint IOA
        {
            get
            {
                return this.ioa;
            }
            set
            {
                this.ioa = value;
            }
        }
        private uint ioa;

        /// <summary>
        /// The <see cref="LabelParameterRelation"/> value used by this control.
        /// </summary>
        public LabelParameterRelation LabelParameterRelation
        {
            get
            {
                return this.labelParameterRelation;
            }
            set
            {
                this.labelParameterRelation = value;
            }
        }
        /// <summary>
        /// A new control places the label above the value, while Load falls back to
        /// LabelBeforeParameter when the attribute is missing or cannot be parsed, so defaults
        /// differ between new and loaded controls.
        /// </summary>
        private LabelParameterRelation labelParameterRelation = LabelParameterRelation.LabelAboveParameter;

        /// <summary>
        /// The <see cref="DataPoint"/>.DataPointType written to the command
        /// when the user interacts with this control
        /// via the GUI (i.e. checking a <see cref="System.Windows.Forms.CheckBox"/>)
        /// </summary>
        public DataPointType? DataPointType
        {
            get
            {
                return this.dataPointType;
            }
            set
            {
                this.dataPointType = value;
            }
        }
        /// <summary>
        /// Null means no data point type is set; SaveNode then writes no "datapointtype" attribute
        /// and Load reads the missing attribute back as null.
        /// </summary>
        private DataPointType? dataPointType;

        /// <summary>
        /// Gets the name of this node in the XML settings file stream.
        /// </summary>
        protected override string XmlNodeName
        {
            get { return "datapointbasecontrol"; }
        }

        /// <summary>
        /// Creates the design panel which representates this control in the <see cref="ConfigurationTemplateManager"/> design panel.
        /// </summary>
        /// <param name="designMode">True if the Templates are about to be edited.
        /// False if the view is about to be displayed in normal mode.</param>
        /// <returns>The created design panel.</returns>
        public override ConfigurationTemplateDesignPanel CreateControl(bool designMode)
        {
            ConfigurationTemplateDesignPanel designPanel = base.CreateControl(designMode);
            designPanel.TextVisible = true;
            designPanel.Text = this.ToString();
            return designPanel;
        }

        /// <summary>
        /// Updates the associated design panel with the new attribute values of this control. 
        /// </summary>
        /// <param name="Control">The design panel.</param>
        public override void UpdateControl(ConfigurationTemplateDesignPanel Control)
        {
            if (Control == null)
            {
                return;
            }

            base.UpdateControl(Control);

            Control.Text = this.ToString();
            Control.TextVisible = true;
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

            XmlAttribute xmlAttribute = doc.CreateAttribute("ioa");
            // IOA is written with the invariant culture so the file reads back the same on any
            // system locale.
            xmlAttribute.Value = this.IOA.ToString(CultureInfo.InvariantCulture);
            controlNode.Attributes.Append(xmlAttribute);

            xmlAttribute = doc.CreateAttribute("labelparameterrelation");
            xmlAttribute.Value = this.LabelParameterRelation.ToString();
            controlNode.Attributes.Append(xmlAttribute);

            // The attribute is only written when a type is set, which keeps a null round trip:
            // Load turns a missing attribute back into null.
            if (this.DataPointType != null)
            {
                xmlAttribute = doc.CreateAttribute("datapointtype");
                xmlAttribute.Value = this.DataPointType.ToString();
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

            XmlAttribute xmlAttribute = controlnode.Attributes["ioa"];
            // The "ioa" attribute is required; a missing or unparsable value fails the whole load,
            // unlike the optional attributes below.
            if (xmlAttribute == null)
            {
                return false;
            }

            uint ioa;
            if (uint.TryParse(xmlAttribute.Value, NumberStyles.Number,
                CultureInfo.InvariantCulture, out ioa))
            {
                this.IOA = ioa;
            }
            else
            {
                return false;
            }

            xmlAttribute = controlnode.Attributes["labelparameterrelation"];
            if (xmlAttribute != null)
            {
                // An unknown text falls back to LabelBeforeParameter instead of failing the load.
                LabelParameterRelation = Utils.Enum.TryParse<LabelParameterRelation>(xmlAttribute.Value,
                    LabelParameterRelation.LabelBeforeParameter);
            }
            else
            {
                this.LabelParameterRelation = LabelParameterRelation.LabelBeforeParameter;
            }

            xmlAttribute = controlnode.Attributes["datapointtype"];
            if (xmlAttribute != null)
            {
                // Parsing ignores case, and an unknown name resets the type to null instead of
                // failing the load.
                try
                {
                    this.DataPointType = (DataPointType)System.Enum.Parse(typeof(DataPointType),
                        xmlAttribute.Value, true);
                }
                catch
                {
                    this.DataPointType = null;
                }
            }
            else
            {
                this.DataPointType = null;
            }
            return true;
        }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>A string that represents the current object.</returns>
        public override string ToString()
        {
            return string.Format("DataPointValueControl IOA: {0}, Type: {1}", this.IOA, this.DataPointType);
        }
    }
}
