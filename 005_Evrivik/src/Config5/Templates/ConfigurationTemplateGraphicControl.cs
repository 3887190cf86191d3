/*
 * Holds the settings of a text-and-image template control, copies them onto a design panel and
 * stores them in an XML element. UpdateControl lets the base class set up the panel first, then
 * shows the text with its alignment, font and colour, and uses the image looked up by name in the
 * parent's parent as the background. SaveNode and Load run the base class first and then use the
 * same attribute names, so a saved control loads back with the same values.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using System.Xml;

namespace Evrivik.Config5.Templates
{
    /// <summary>
    /// A template control drawn on the template's background: a text in a font, colour and alignment, over an image
    /// of the template list named by <see cref="ImageName"/>.
    /// </summary>
    public class ConfigurationTemplateGraphicControl : ConfigurationTemplateBaseControl
    {
        /// <summary>
        /// Setters turn null into these defaults, so Text and Font never return null; only
        /// ImageName may be null.
        /// </summary>
        private string text = string.Empty;
        private Font font = DefaultFont;
        private Color foreColor = SystemColors.WindowText;
        private HorizontalAlignment textAlign = HorizontalAlignment.Center;
        private TextImageRelation textImageRelation = TextImageRelation.Overlay;
        private string imageName;

        public ConfigurationTemplateGraphicControl(ConfigurationTemplate Parent) : base(Parent)
        {
        }

        public static Font DefaultFont
        {
            // A new control and a null Font assignment both get the standard WinForms control
            // font.
            get { return Control.DefaultFont; }
        }

        public string Text
        {
            get { return text; }
            set { text = value ?? string.Empty; }
        }

        public Font Font
        {
            get { return font; }
            set { font = value ?? DefaultFont; }
        }

        public Color ForeColor
        {
            get { return foreColor; }
            set { foreColor = value; }
        }

        public HorizontalAlignment TextAlign
        {
            get { return textAlign; }
            set { textAlign = value; }
        }

        public TextImageRelation TextImageRelation
        {
            get { return textImageRelation; }
            set { textImageRelation = value; }
        }

        /// <summary>The name of the image in the template list's images, or null.</summary>
        public string ImageName
        {
            get { return imageName; }
            // Empty and null are both stored as null, so an empty image attribute loads as no
            // image and saves back as empty.
            set { imageName = string.IsNullOrEmpty(value) ? null : value; }
        }

        /// <summary>The image named by ImageName in the template list, or null.</summary>
        public Image Image
        {
            get
            {
                Image image = null;
                // With no name, or no parent or parent's parent, no lookup is made and image stays
                // null.
                if (ImageName != null && Parent != null && Parent.Parent != null) Parent.Parent.Images.TryGetValue(ImageName, out image);
                return image;
            }
        }

        protected override string XmlNodeName
        {
            get { return "graphiccontrol"; }
        }

        public override void UpdateControl(ConfigurationTemplateDesignPanel Control)
        {
            if (Control == null) return;
            // The base update runs first, so the settings below win over anything it sets on the
            // same properties.
            base.UpdateControl(Control);
            Control.TextVisible = true;
            Control.Text = Text;
            Control.TextAlign = TextAlign;
            Control.Font = Font;
            Control.ForeColor = ForeColor;
            // The image is looked up again on every update rather than stored.
            Control.BackgroundImage = Image;
        }

        protected override void SaveNode(XmlNode controlNode)
        {
            base.SaveNode(controlNode);
            // The node must be an element; the cast throws InvalidCastException otherwise.
            XmlElement element = (XmlElement)controlNode;
            element.SetAttribute("text", Text);
            element.SetAttribute("font", Font.Name);
            // Invariant culture keeps the decimal point, so 10.5 is written as "10.5" on any
            // machine and parsed back the same way by Load.
            element.SetAttribute("fontsize", Font.Size.ToString(CultureInfo.InvariantCulture));
            // Combined styles are written as flag names, such as "Bold, Italic", which
            // Enum.TryParse in Load reads back.
            element.SetAttribute("fontstyle", Font.Style.ToString());
            // Stored as the signed 32-bit ARGB value: opaque red, 0xFFFF0000, is written as
            // -65536.
            element.SetAttribute("forecolor", ForeColor.ToArgb().ToString(CultureInfo.InvariantCulture));
            element.SetAttribute("textalign", TextAlign.ToString());
            element.SetAttribute("textimagerelation", TextImageRelation.ToString());
            element.SetAttribute("image", ImageName ?? string.Empty);
        }

        /// <summary>Missing or unreadable attributes keep the defaults of a new control.</summary>
        protected override bool Load(XmlNode controlnode)
        {
            if (!base.Load(controlnode)) return false;
            XmlElement element = (XmlElement)controlnode;
            Text = element.GetAttribute("text");
            float size;
            FontStyle style;
            // An empty or unknown style leaves style at its default, Regular.
            System.Enum.TryParse(element.GetAttribute("fontstyle"), out style);
            // The font is replaced only when a family name is present and the size parses;
            // otherwise the current font stays as it was.
            if (element.HasAttribute("font") && float.TryParse(element.GetAttribute("fontsize"), NumberStyles.Float, CultureInfo.InvariantCulture, out size))
                Font = new Font(element.GetAttribute("font"), size, style);
            int argb;
            // A missing or unreadable colour keeps the current colour.
            if (int.TryParse(element.GetAttribute("forecolor"), NumberStyles.Integer, CultureInfo.InvariantCulture, out argb)) ForeColor = Color.FromArgb(argb);
            TextAlign = Utils.Enum.TryParse<HorizontalAlignment>(element.GetAttribute("textalign"), HorizontalAlignment.Center);
            TextImageRelation = Utils.Enum.TryParse<TextImageRelation>(element.GetAttribute("textimagerelation"), TextImageRelation.Overlay);
            // A missing attribute reads as empty, which ImageName turns into null.
            ImageName = element.GetAttribute("image");
            return true;
        }

        public override string ToString()
        {
            return "GraphicControl";
        }
    }
}
