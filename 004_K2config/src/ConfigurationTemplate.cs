/*
 * Holds one template's layout and writes it to, or reads it from, an XML element. The layout is a
 * position, a size, a background color, an optional image and a list of child controls. The image
 * comes from the owning ConfigurationTemplateList's Images table: SetImage looks a name up there,
 * while SetExternalImage loads a bitmap file and registers it there under a name the parent
 * generates. Save puts the template's values as attributes on the node it is handed and then lets
 * each control append its own child element. Load reads the same attributes back, requires width
 * and height, and rebuilds controls from the node's children. Both SetImage and Load need the
 * parent given to the constructor, because SetImage throws when it is null.
 */
namespace K2config {
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Xml;

    using K2config.Controls;

    /// <summary>
    /// Represents a system configuration template.
    /// </summary>
    public class ConfigurationTemplate
        {
        /// <summary>
        /// The default is the system window color, but Load sets Transparent when the backcolor
        /// attribute is missing or unparsable, so a loaded template can differ from a new one.
        /// </summary>
        private System.Drawing.Color backColor = SystemColors.Window;
        /// <summary>
        /// Set once by the constructor. It supplies the image table and the unique image names, and
        /// SetImage refuses to work without it.
        /// </summary>
        private ConfigurationTemplateList parent;
        /// <summary>
        /// Exposed directly through Controls, so callers add and remove items on this same list.
        /// Save writes the controls in list order, and Load appends to the list without clearing
        /// it, so loading twice into one instance keeps the earlier controls.
        /// </summary>
        private List<ConfigurationTemplateControl> controls = new List<ConfigurationTemplateControl>();

        private int x;
        private int y;
        private int width;
        private int height;
        /// <summary>
        /// After SetImage, image and imageName are either both null or both set. isExternalImage is
        /// true only after a SetExternalImage call that got past every step.
        /// </summary>
        private System.Drawing.Image image;
        private string imageName;
        private bool isExternalImage;

        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigurationTemplate"/> class.
        /// </summary>
        public ConfigurationTemplate(ConfigurationTemplateList Parent)
            {
            this.parent = Parent;
            }
        /// <summary>
        /// Sets the image.
        /// </summary>
        /// <param name="imageName">Name of the image.</param>
        public void SetImage(string imageName)
            {
            // Image names are only meaningful in the parent's table, so without a parent there is
            // nothing to resolve against.
            if (this.Parent == null)
                {
                throw new System.InvalidOperationException("Parent is null");
                }
            // A null name clears both fields, so the template has no image.
            if (imageName == null)
                {
                this.image = null;
                this.imageName = null;
                }
            else
                {
                // TryGetValue leaves image null when the name is not a key of the table.
                this.Parent.Images.TryGetValue(imageName, out this.image);
                // The name is kept only if the lookup found an image. If "logo" has no entry,
                // ImageName becomes null and Save then writes an empty image attribute.
                this.imageName = (this.image == null) ? null : imageName;
                }
            // Reset in both branches, even when the lookup found nothing.
            this.isExternalImage = false;
            }
        /// <summary>
        /// Sets the external image.
        /// </summary>
        /// <param name="filename">The filename.</param>
        public void SetExternalImage(string filename)
            {
            // Declared outside the try so the catch can dispose a bitmap that was already created.
            Image image = null;
            try
                {
                // Throws when the file is missing or is not an image. At that point nothing on the
                // template or the parent has changed.
                image = new Bitmap(filename);
                // For example, "logo.png" gives the base name "logo".
                string imagename = System.IO.Path.GetFileNameWithoutExtension(filename);
                // Without a parent, the base name is used as it stands and the bitmap is not added
                // to any table, so a later SetImage with that name cannot find it.
                if (this.Parent != null)
                    {
                    imagename = this.Parent.GenerateUniqueImageName(imagename);
                    // If this or the name generation throws, the catch disposes the bitmap and
                    // rethrows. The template's fields keep their old values because they are
                    // assigned only below.
                    this.Parent.Images.Add(imagename, image);
                    }
                // The fields are written only after every fallible step has succeeded.
                this.imageName = imagename;
                this.image = image;
                this.isExternalImage = true;
                }
            catch
                {
                // Releases the GDI+ bitmap and the file it was opened from, because nothing else
                // holds a reference to it on this path.
                if (image != null)
                    {
                        image.Dispose();
                        image = null;
                    }
                // The bare throw keeps the original exception and its stack trace for the caller.
                throw;
                }
            }

        /// <summary>
        /// Gets the parent.
        /// </summary>
        /// <value>The parent.</value>
        public ConfigurationTemplateList Parent
            {
            get
                {
                return this.parent;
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
        /// Gets the image.
        /// </summary>
        /// <value>The image.</value>
        public Image Image
            {
            get
                {
                return this.image;
                }
            }
        /// <summary>
        /// Gets the name of the image.
        /// </summary>
        /// <value>The name of the image.</value>
        public string ImageName
            {
            get
                {
                return this.imageName;
                }
            }

        /// <summary>
        /// Gets a value indicating whether this instance is external image.
        /// </summary>
        /// <value><c>true</c> if this instance is external image; otherwise, <c>false</c>.</value>
        public bool IsExternalImage
            {
            get
                {
                return this.isExternalImage;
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
        /// Gets the controls.
        /// </summary>
        /// <value>The controls.</value>
        public List<ConfigurationTemplateControl> Controls
            {
            get
                {
                return this.controls;
                }
            }
        /// <summary>
        /// Writes six attributes on rootnode: width, height, image, x, y and backcolor. The numbers
        /// are formatted with the current culture, which is also what Load parses with. The control
        /// elements are appended after the attributes, in list order.
        /// </summary>
        internal protected void Save(XmlNode rootnode)
            {
            XmlDocument document = rootnode.OwnerDocument;
            XmlAttribute at1 = document.CreateAttribute("width");
            at1.Value = Width.ToString();
            rootnode.Attributes.Append(at1);
            at1 = document.CreateAttribute("height");
            at1.Value = Height.ToString();
            rootnode.Attributes.Append(at1);
            at1 = document.CreateAttribute("image");
            // A null image name is written as an empty string, so the attribute is always present.
            at1.Value = (ImageName == null) ? string.Empty : ImageName;
            rootnode.Attributes.Append(at1);
            at1 = document.CreateAttribute("x");
            at1.Value = X.ToString();
            rootnode.Attributes.Append(at1);
            at1 = document.CreateAttribute("y");
            at1.Value = Y.ToString();
            rootnode.Attributes.Append(at1);
            at1 = document.CreateAttribute("backcolor");
            // ToArgb gives a signed 32-bit value. For example, opaque white (ARGB FFFFFFFF) is
            // written as -1.
            at1.Value = BackColor.ToArgb().ToString();
            rootnode.Attributes.Append(at1);
            // Each control creates and appends its own child element under rootnode. Save adds no
            // wrapper element.
            foreach (ConfigurationTemplateControl control in this.Controls)
                {
                control.Save(rootnode);
                }
            }

        /// <summary>
        /// Returns false as soon as width or height is missing or not an integer. Fields read
        /// before that point keep their new values: if height fails, width has already been
        /// overwritten. x and y fall back to 0, and the image and color have their own fallbacks.
        /// </summary>
        internal protected bool Load(XmlNode rootnode)
            {
            XmlAttribute att = rootnode.Attributes["width"];
            // TryParse writes straight into the field and stores 0 there when it fails.
            if (att == null || !int.TryParse(att.Value, out this.width))
                {
                return false;
                }
            att = rootnode.Attributes["height"];
            if (att == null || !int.TryParse(att.Value, out this.height))
                {
                return false;
                }
            att = rootnode.Attributes["x"];
            if (att == null || !int.TryParse(att.Value, out this.x))
                {
                this.x = 0;
                }
            att = rootnode.Attributes["y"];
            if (att == null || !int.TryParse(att.Value, out this.y))
                {
                this.y = 0;
                }
            // Goes through SetImage, so Load throws when the template has no parent. An image name
            // missing from the parent's table loads as no image.
            att = rootnode.Attributes["image"];
            if (att == null)
                {
                SetImage(null);
                }
            else
                {
                SetImage(att.Value);
                }
            att = rootnode.Attributes["backcolor"];
            if (att == null)
                {
                // The fallback is Transparent, not the SystemColors.Window default the field
                // starts with.
                BackColor = System.Drawing.Color.Transparent;
                }
            else if (int.TryParse(att.Value, out int colorValue))
                {
                // FromArgb reverses ToArgb, so -1 comes back as opaque white.
                BackColor = System.Drawing.Color.FromArgb(colorValue);
                }
            else
                {
                BackColor = System.Drawing.Color.Transparent;
                }

            // Every child node, including text and comment nodes, goes to CreateFrom. CreateFrom
            // returns null for names it does not map to a control, and those nodes are skipped.
            for (XmlNode node = rootnode.FirstChild; node != null; node = node.NextSibling)
                {
                ConfigurationTemplateControl control = ConfigurationTemplateControl.CreateFrom(node, this);
                if (control != null)
                    {
                    // CreateFrom returns a control even when that control's own Load returned
                    // false, so partly read controls are still added.
                    this.Controls.Add(control);
                    }
                }

            // Reaching here means width and height were read. Everything else had a fallback.
            return true;
            }
        }
    }
