namespace K2config
    {
    using System.Xml;

    /// <summary>
    /// Represents summary information about template list.
    /// </summary>
    public class ConfigurationTemplateListInformation
        {
        string filename = string.Empty;
        string caption = string.Empty;
        string name = string.Empty;
        string description = string.Empty;

        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigurationTemplateListInformation"/> class.
        /// </summary>
        /// <param name="filename">The filename.</param>
        public ConfigurationTemplateListInformation(string filename)
            {
            this.filename = filename;
            }

        /// <summary>
        /// Gets the filename.
        /// </summary>
        /// <value>The filename.</value>
        public string Filename
            {
            get { return this.filename; }
            }

        /// <summary>
        /// Gets or sets the caption.
        /// </summary>
        /// <value>The caption.</value>
        public string Caption
            {
            get { return this.caption; }
            set { this.caption = value; }
            }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name
            {
            get { return this.name; }
            set { this.name = value; }
            }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>The description.</value>
        public string Description
            {
            get { return this.description; }
            set { this.description = value; }
            }

        /// <summary>
        /// Parses the information XML document.
        /// </summary>
        /// <param name="document">The document.</param>
        public void ParseInformationXmlDocument(XmlDocument document)
            {
            XmlNode rootnode = document["information"];
            if (rootnode == null)
                {
                return;
                }
            XmlNode node = rootnode["caption"];
            if (node != null && node.InnerText != null)
                {
                this.caption = node.InnerText;
                }
            else
                {
                this.caption = string.Empty;
                }
            node = rootnode["name"];
            if (node != null && node.InnerText != null)
                {
                this.name = node.InnerText;
                }
            else
                {
                this.name = string.Empty;
                }
            node = rootnode["description"];
            if (node != null && node.InnerText != null)
                {
                this.description = node.InnerText;
                }
            else
                {
                this.description = string.Empty;
                }
            }
        }
    }
