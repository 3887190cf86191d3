/*
 * A control is a named rectangle inside a template, with a position, a size and a background
 * color. It is stored as one child element of the template's XML node. Save creates the element
 * named by XmlNodeName and fills it through the virtual SaveNode; Load reads the attributes back.
 * Both are virtual, so subclasses can add attributes of their own. The static CreateFrom chooses
 * the class from the element name and loads it, and this is how ConfigurationTemplate.Load
 * rebuilds its controls. CreateControl builds a ResizablePanel for display, and UpdateControl
 * copies the bounds, color and name onto a panel.
 */
namespace K2config {
    using System.Drawing;
    using System.Globalization;
    using System.Xml;
    using K2config.Controls;

    /// <summary>
    /// Class representing a Configuration Template control.
    /// </summary>
    public class ConfigurationTemplateControl {
        /// <summary>
        /// The template that owns this control. It is set once by the constructor and has no
        /// setter.
        /// </summary>
        private ConfigurationTemplate parent;
        /// <summary>
        /// Never null: the Name setter turns null into an empty string.
        /// </summary>
        private string name = string.Empty;
        private int x;
        private int y;
        private int width;
        private int height;
        /// <summary>
        /// Starts as Transparent, the same value Load uses when backcolor is missing or unreadable.
        /// </summary>
        private System.Drawing.Color backColor = Color.Transparent;

        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigurationTemplateControl"/> class.
        /// </summary>
        public ConfigurationTemplateControl(ConfigurationTemplate Parent)
            {
            this.parent = Parent;
            }
        /// <summary>
        /// Gets the parent.
        /// </summary>
        /// <value>The parent.</value>
        public ConfigurationTemplate Parent
            {
            get
                {
                return this.parent;
                }
            }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name
            {
            get
                {
                return this.name;
                }
            set
                {
                // Storing an empty string instead of null means SaveNode always writes a name
                // attribute. Load still rejects an empty name.
                this.name = (value == null) ? string.Empty : value;
                }
            }

        /// <summary>
        /// Gets or sets the x.
        /// </summary>
        /// <value>The x.</value>
        public int X
            {
            get
                {
                return this.x;
                }
            set
                {
                this.x = value;
                }
            }

        /// <summary>
        /// Gets or sets the y.
        /// </summary>
        /// <value>The y.</value>
        public int Y
            {
            get
                {
                return this.y;
                }
            set
                {
                this.y = value;
                }
            }

        /// <summary>
        /// Gets or sets the width.
        /// </summary>
        /// <value>The width.</value>
        public int Width
            {
            get
                {
                return this.width;
                }
            set
                {
                this.width = value;
                }
            }
        /// <summary>
        /// Gets or sets the height.
        /// </summary>
        /// <value>The height.</value>
        public int Height
            {
            get
                {
                return this.height;
                }
            set
                {
                this.height = value;
                }
            }

        /// <summary>
        /// Gets or sets the color of the back.
        /// </summary>
        /// <value>The color of the back.</value>
        public System.Drawing.Color BackColor
            {
            get
                {
                return this.backColor;
                }
            set
                {
                this.backColor = value;
                }
            }
        /// <summary>
        /// The element is created with the subclass's XmlNodeName. SaveNode fills its attributes,
        /// and the element is then added as the last child of rootnode.
        /// </summary>
        internal protected virtual void Save(XmlNode rootnode)
            {
            XmlDocument document = rootnode.OwnerDocument;
            XmlNode controlNode = document.CreateElement(this.XmlNodeName);
            SaveNode(controlNode);
            rootnode.AppendChild(controlNode);
            }
        /// <summary>
        /// Writes name, x, y, width, height and backcolor. An override can call this and then add
        /// its own attributes to the same element.
        /// </summary>
        protected virtual void SaveNode(System.Xml.XmlNode controlNode)
            {
            XmlDocument document = controlNode.OwnerDocument;
            XmlAttribute att = document.CreateAttribute("name");
            att.Value = this.Name;
            controlNode.Attributes.Append(att);
            att = document.CreateAttribute("x");
            // Formatted with CurrentCulture, and Load reads with int.TryParse, which also uses the
            // current culture, so a save and a load under the same culture agree.
            att.Value = this.X.ToString(CultureInfo.CurrentCulture);
            controlNode.Attributes.Append(att);
            att = document.CreateAttribute("y");
            att.Value = this.Y.ToString(CultureInfo.CurrentCulture);
            controlNode.Attributes.Append(att);
            att = document.CreateAttribute("width");
            att.Value = this.Width.ToString(CultureInfo.CurrentCulture);
            controlNode.Attributes.Append(att);
            att = document.CreateAttribute("height");
            att.Value = this.Height.ToString(CultureInfo.CurrentCulture);
            controlNode.Attributes.Append(att);
            att = document.CreateAttribute("backcolor");
            // Stored as signed ARGB. For example, opaque black is -16777216 (FF000000).
            att.Value = this.BackColor.ToArgb().ToString(CultureInfo.CurrentCulture);
            controlNode.Attributes.Append(att);

            }
        /// <summary>
        /// Requires a non-empty name and integer width and height, and returns false at the first
        /// one that fails. Values read before the failure stay set. x and y fall back to 0 and the
        /// color to Transparent.
        /// </summary>
        protected virtual bool Load(XmlNode controlnode)
            {
            XmlAttribute att = controlnode.Attributes["name"];
            // A missing, null or empty name rejects the element before any field is changed.
            if (att == null || att.Value == null || att.Value.Length == 0)
                {
                return false;
                }
            // The name is kept even if width or height then fails.
            this.Name = att.Value;
            att = controlnode.Attributes["width"];
            // On failure TryParse leaves 0 in the field before the method returns.
            if (att == null || !int.TryParse(att.Value, out this.width))
                {
                return false;
                }
            att = controlnode.Attributes["height"];
            if (att == null || !int.TryParse(att.Value, out this.height))
                {
                return false;
                }
            att = controlnode.Attributes["x"];
            if (att == null || !int.TryParse(att.Value, out this.x))
                {
                this.x = 0;
                }
            att = controlnode.Attributes["y"];
            if (att == null || !int.TryParse(att.Value, out this.y))
                {
                this.y = 0;
                }
            // A missing or non-integer backcolor falls back to Transparent.
            att = controlnode.Attributes["backcolor"];
            if (att == null)
                {
                BackColor = System.Drawing.Color.Transparent;
                }
            else if (int.TryParse(att.Value, out int colorValue))
                {
                // FromArgb reverses the ToArgb value that SaveNode wrote.
                BackColor = System.Drawing.Color.FromArgb(colorValue);
                }
            else
                {
                BackColor = System.Drawing.Color.Transparent;
                }
            return true;
            }

        /// <summary>
        /// Creates the control.
        /// </summary>
        /// <param name="designMode">if set to <c>true</c> [design mode].</param>
        /// <returns>System.Windows.Forms.Control.</returns>
        public virtual ResizablePanel CreateControl(bool designMode)
            {
            // IsDesignMode is set before UpdateControl runs. The panel then gets its bounds, color
            // and name from this control.
            ResizablePanel control = new ResizablePanel();
            control.IsDesignMode = designMode;
            this.UpdateControl(control);
            return control;
            }
        /// <summary>
        /// Updates the control.
        /// </summary>
        /// <param name="Control">The control.</param>
        public virtual void UpdateControl(ResizablePanel Control)
            {
            // A null panel is ignored without an exception.
            if (Control != null)
                {
                // Takes the stored values as they stand. For example, X=10, Y=20, Width=100 and
                // Height=30 place a 100×30 panel at (10,20).
                Control.SetBounds(this.X, this.Y, this.Width, this.Height);
                Control.BackColor = this.BackColor;
                // Copies Name, which is never null.
                Control.Name = Name;
                }
            }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>A <see cref="System.String" /> that represents this instance.</returns>
        public override string ToString()
            {
            // Always returns the same text, whatever the control's name or position.
            return "Control";
            }
        /// <summary>
        /// The element name Save writes. CreateFrom has to map it back to this class, or a saved
        /// control of that class is dropped when the template is loaded.
        /// </summary>
        protected virtual string XmlNodeName
            {
            get
                {
                return "control";
                }
            }
        /// <summary>
        /// Creates from.
        /// </summary>
        /// <param name="controlnode">The controlnode.</param>
        /// <param name="Parent">The parent.</param>
        /// <returns>ConfigurationTemplateControl.</returns>
        public static ConfigurationTemplateControl CreateFrom(XmlNode controlnode, ConfigurationTemplate Parent)
            {
            // A null node gives null, which ConfigurationTemplate.Load skips.
            if (controlnode == null)
                {
                return null;
                }
            ConfigurationTemplateControl control;
            // The comparison ignores case, so "Control" and "CONTROL" load as well as the
            // "control" that Save writes.
            if (controlnode.Name.Equals("control", System.StringComparison.InvariantCultureIgnoreCase))
                {
                control = new ConfigurationTemplateControl(Parent);
                }
            else if (controlnode.Name.Equals("textcontrol", System.StringComparison.InvariantCultureIgnoreCase))
                {
                control = new ConfigurationTemplateTextControl(Parent);
                }
            else if (controlnode.Name.Equals("imagecontrol", System.StringComparison.InvariantCultureIgnoreCase))
                {
                control = new ConfigurationTemplateImageControl(Parent);
                }
            else if (controlnode.Name.Equals("parametercontrol", System.StringComparison.InvariantCultureIgnoreCase))
                {
                control = new ConfigurationTemplateParameterControl(Parent);
                }
            else
                {
                // Any other name gives null and no control is created, including "#text" and
                // "#comment" for text and comment nodes.
                return null;
                }
            // Load is virtual, so each subclass reads its own attributes. Its return value is
            // ignored, so a control that failed to load fully is still returned.
            control.Load(controlnode);
            return control;
            }
        }
    }
