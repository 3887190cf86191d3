namespace Evrivik.Config5.Templates
    {
    using System;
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
        Guid guid;
        ConfigurationTemplateListType type;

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
        /// Gets or sets the Guid of the template list.
        /// </summary>
        public Guid Guid
            {
            get { return this.guid; }
            set { this.guid = value; }
            }

        /// <summary>
        /// Gets or sets the type of the template list.
        /// </summary>
        public ConfigurationTemplateListType Type
            {
            get { return this.type; }
            set { this.type = value; }
            }

        /// <summary>
        /// Gets or sets the size of the template list file, in bytes.
        /// </summary>
        public long Size { get; set; }

        /// <summary>
        /// Gets or sets the tag of the folder the file was found in.
        /// </summary>
        public object Tag { get; set; }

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
            // A missing or unreadable Guid or type reads as Guid.Empty or the first type.
            node = rootnode["guid"];
            if (node == null || !Guid.TryParse(node.InnerText, out this.guid))
                {
                this.guid = Guid.Empty;
                }
            node = rootnode["type"];
            this.type = Evrivik.Utils.Enum.TryParse<ConfigurationTemplateListType>(node != null ? node.InnerText : null, default(ConfigurationTemplateListType));
            }
        }
    }
