/*
 * Keeps a set of configuration templates together with the images they use. Templates are stored
 * two ways: by name, and by a confType, section address and item address, held in three nested
 * sorted lists. The three-key indexer creates missing levels when a template is assigned, and
 * RemoveTemplate removes levels once they are empty, so empty levels do not remain.
 * CreateXmlDocument writes a "templatelist" element holding the header attributes and every
 * template. ParseXmlDocument clears both template stores, reads the header, any "images" element
 * and then the templates back. CreateInformationXmlDocument writes the header values alone as a
 * separate small document.
 */
namespace Evrivik.Config5.Templates
    {
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.IO;
    using System.IO.Compression;
    using System.Xml;

    /// <summary>
    /// Represents a list of Configuration templates.
    /// </summary>
    public class ConfigurationTemplateList
        {
        /// <summary>
        /// The innermost level of the address store, mapping an item address to a template.
        /// </summary>
        private sealed class ConfItemConfigurationTemplateList : SortedList<int, ConfigurationTemplate>
            {
            }

        /// <summary>
        /// The middle level, mapping a section address to the item level below it.
        /// </summary>
        private sealed class ConfSectionConfItemConfigurationTemplateList : SortedList<int, ConfItemConfigurationTemplateList>
            {
            }
        private string caption = string.Empty;
        private string name = string.Empty;
        private string description = string.Empty;
        /// <summary>
        /// Each new list gets a fresh Guid. ParseXmlDocument replaces it with the stored one, or
        /// with Guid.Empty when none can be read.
        /// </summary>
        private Guid guid = Guid.NewGuid();
        /// <summary>
        /// Configuration is both the default for a new list and the fallback when the type
        /// attribute cannot be read.
        /// </summary>
        private ConfigurationTemplateListType type = ConfigurationTemplateListType.Configuration;

        /// <summary>
        /// Templates kept by name (ConfigurationTemplate.Name), the way every list type but Items finds them.
        /// </summary>
        private SortedList<string, ConfigurationTemplate> templates = new SortedList<string, ConfigurationTemplate>();

        /// <summary>
        /// All three levels sort ascending, so CreateXmlDocument and RemoveUnusedImages visit
        /// templates in confType, then section, then item order.
        /// </summary>
        private SortedList<int /*(int)ConfigurationType*/ /*confType*/, ConfSectionConfItemConfigurationTemplateList> list = new SortedList<int, ConfSectionConfItemConfigurationTemplateList>();
        /// <summary>
        /// Keys must match exactly: ConfigurationTemplate.SetImage looks names up here, and
        /// GenerateUniqueImageName checks for names already taken.
        /// </summary>
        private SortedList<string /*resource name*/, System.Drawing.Image> images = new SortedList<string, System.Drawing.Image>();

        /// <summary>
        /// Gets or sets the caption of this configuration template.
        /// </summary>
        /// <value>The caption.</value>
        public string Caption
            {
            get
                {
                return this.caption;
                }
            set
                {
                this.caption = value;
                }
            }

        /// <summary>
        /// Gets or sets the name of this configuration template.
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
                this.name = value;
                }
            }

        /// <summary>
        /// Gets or sets the description of this configuration template.
        /// </summary>
        /// <value>The description.</value>
        public string Description
            {
            get
                {
                return this.description;
                }
            set
                {
                this.description = value;
                }
            }

        /// <summary>
        /// Gets or sets the Guid that identifies this template list; a new list gets a new one.
        /// </summary>
        public Guid Guid
            {
            get { return this.guid; }
            set { this.guid = value; }
            }

        /// <summary>
        /// Gets or sets the type of this template list.
        /// </summary>
        public ConfigurationTemplateListType Type
            {
            get { return this.type; }
            set { this.type = value; }
            }

        /// <summary>
        /// Gets the names of the templates kept by name, in order.
        /// </summary>
        public IList<string> TemplateNames
            {
            // Keys is a read-only view that follows later changes to the store.
            get { return this.templates.Keys; }
            }

        /// <summary>
        /// Apply/Retrieve a template by its name; null when there is none, and assigning null removes it.
        /// </summary>
        public ConfigurationTemplate this[string templateName]
            {
            get
                {
                ConfigurationTemplate template = null;
                // Checked because SortedList.TryGetValue throws on a null key. A null name
                // therefore just gives null.
                if (templateName != null)
                    {
                    this.templates.TryGetValue(templateName, out template);
                    }
                return template;
                }
            set
                {
                if (value == null)
                    {
                    // Removing a name that is not present does nothing.
                    this.templates.Remove(templateName);
                    }
                else
                    {
                    // Replaces any template already stored under that name.
                    this.templates[templateName] = value;
                    }
                }
            }

        /// <summary>
        /// Apply/Retrieve a Configuration template.
        /// </summary>
        /// <param name="confType">Value representing the Configutation Type.</param>
        /// <param name="sectionAddress">Section address.</param>
        /// <param name="itemAddress">Item address.</param>
        /// <returns>Configuratiuon Template.</returns>
        public ConfigurationTemplate this[int confType, int sectionAddress, int itemAddress]
            {
            get
                {
                ConfSectionConfItemConfigurationTemplateList listByConfType;
                // The getter returns null when any level is missing, and never creates levels.
                if (list.TryGetValue(confType, out listByConfType))
                    {
                    ConfItemConfigurationTemplateList listBySectionAddress;
                    if (listByConfType.TryGetValue(sectionAddress, out listBySectionAddress))
                        {
                        ConfigurationTemplate template;
                        // TryGetValue leaves template null when the item address is absent.
                        listBySectionAddress.TryGetValue(itemAddress, out template);
                        return template;
                        }
                    else
                        {
                        return null;
                        }
                    }
                else
                    {
                    return null;
                    }
                }
            set
                {
                // Assigning null removes the entry through RemoveTemplate, which also prunes
                // levels that become empty.
                if (value == null)
                    {
                    this.RemoveTemplate(confType, sectionAddress, itemAddress);
                    return;
                    }
                ConfSectionConfItemConfigurationTemplateList listByConfType;
                // The levels are created only here. For example, the first assignment to [2,16,3]
                // creates the confType 2 list and its section 16 list, then stores the template at
                // item 3.
                if (!list.TryGetValue(confType, out listByConfType))
                    {
                    listByConfType = new ConfSectionConfItemConfigurationTemplateList();
                    list[confType] = listByConfType;
                    }
                ConfItemConfigurationTemplateList listBySectionAddress;
                if (!listByConfType.TryGetValue(sectionAddress, out listBySectionAddress))
                    {
                    listBySectionAddress = new ConfItemConfigurationTemplateList();
                    listByConfType[sectionAddress] = listBySectionAddress;
                    }
                // Replaces any template already at that item address.
                listBySectionAddress[itemAddress] = value;
                }
            }
        /// <summary>
        /// Gets the images.
        /// </summary>
        /// <value>The images.</value>
        public SortedList<string, System.Drawing.Image> Images
            {
            get
                {
                return this.images;
                }
            }
        
        /// <summary>
        /// Generates a unique image name.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns></returns>
        public string GenerateUniqueImageName(string name)
            {
            // The suffix is always added to the original name, never to a previous attempt. For
            // example, if "logo" and "logo (1)" are taken, the result is "logo (2)".
            string imagename = name;
            int i = 1;
            while (this.Images.ContainsKey(imagename))
                {
                imagename = name + " (" + (i++) + ")";
                }
            return imagename;
            }

        /// <summary>
        /// Removes the template.
        /// </summary>
        /// <param name="confType">Value representing the Configutation Type ( EEPROM_Config, EEPROM_Setup,...).</param>
        /// <param name="sectionAddress">Section address.</param>
        /// <param name="itemAddress">Item address.</param>
        /// <returns>True in case of success, false otherwise.</returns>
        public bool RemoveTemplate(int confType, int sectionAddress, int itemAddress)
            {
            ConfSectionConfItemConfigurationTemplateList listByConfType;
            if (!list.TryGetValue(confType, out listByConfType))
                {
                return false;
                }
            ConfItemConfigurationTemplateList listBySectionAddress;
            if (!listByConfType.TryGetValue(sectionAddress, out listBySectionAddress))
                {
                return false;
                }
            // success is false when the item was not present, but the emptiness checks below still
            // run.
            bool success = listBySectionAddress.Remove(itemAddress);
            // A level that becomes empty is removed, first the section and then the confType, so
            // no empty level is left behind.
            if (listBySectionAddress.Count == 0)
                {
                listByConfType.Remove(sectionAddress);
                if (listByConfType.Count == 0)
                    {
                    list.Remove(confType);
                    }
                }
            return success;
            }

        /// <summary>
        /// Removes the unused images.
        /// </summary>
        public void RemoveUnusedImages()
            {
            // Collects the image names of both the addressed and the named templates. Duplicates
            // are harmless because only membership is tested.
            List<string> usedimages = new List<string>();
            foreach (KeyValuePair<int, ConfSectionConfItemConfigurationTemplateList> kvp in list)
                {
                foreach (KeyValuePair<int, ConfItemConfigurationTemplateList> kvp1 in kvp.Value)
                    {
                    foreach (KeyValuePair<int, ConfigurationTemplate> kvp2 in kvp1.Value)
                        {
                        if (kvp2.Value.ImageName != null)
                            {
                            usedimages.Add(kvp2.Value.ImageName);
                            }
                        }
                    }
                }
            foreach (ConfigurationTemplate template in this.templates.Values)
                {
                if (template.ImageName != null)
                    {
                    usedimages.Add(template.ImageName);
                    }
                }
            // The unused names are gathered first and removed afterwards, because removing from a
            // SortedList while enumerating it throws InvalidOperationException.
            List<string> unusedImages = new List<string>();
            foreach (KeyValuePair<string, Image> kvp in this.Images)
                {
                if (usedimages.IndexOf(kvp.Key) < 0)
                    {
                    unusedImages.Add(kvp.Key);
                    }
                }
            foreach (string s in unusedImages)
                {
                this.Images.Remove(s);
                }
            }
        
        /// <summary>
        /// Creates the XML document.
        /// </summary>
        /// <returns></returns>
        public XmlDocument CreateXmlDocument()
            {
            XmlDocument document = new XmlDocument();
            // The declaration is added before the root element so it comes first in the document.
            document.AppendChild(
                document.CreateXmlDeclaration("1.0", "utf-8", string.Empty));
            XmlNode templateListNode = document.CreateElement("templatelist");
            XmlAttribute att1 = document.CreateAttribute("caption");
            att1.Value = this.Caption;
            templateListNode.Attributes.Append(att1);
            att1 = document.CreateAttribute("name");
            att1.Value = this.Name;
            templateListNode.Attributes.Append(att1);
            att1 = document.CreateAttribute("description");
            att1.Value = this.Description;
            templateListNode.Attributes.Append(att1);
            att1 = document.CreateAttribute("guid");
            // Written in the default hyphenated form, which Guid.TryParse in ParseXmlDocument
            // accepts.
            att1.Value = this.Guid.ToString();
            templateListNode.Attributes.Append(att1);
            att1 = document.CreateAttribute("type");
            // Written as the enum member name, the text that ParseXmlDocument passes to the enum
            // parser.
            att1.Value = this.Type.ToString();
            templateListNode.Attributes.Append(att1);
            document.AppendChild(templateListNode);
            // The images are not written here: ConfigurationTemplatesManager keeps them as files of
            // the archive's "images" folder.

            //save all templates
            XmlNode templatesNode = document.CreateElement("templates");
            // The addressed templates are written first. Each gets definition (the confType key),
            // section and item attributes, and the template then writes its own content onto the
            // element.
            foreach (KeyValuePair<int, ConfSectionConfItemConfigurationTemplateList> kvp in list)
                {
                foreach (KeyValuePair<int, ConfItemConfigurationTemplateList> kvp1 in kvp.Value)
                    {
                    foreach (KeyValuePair<int, ConfigurationTemplate> kvp2 in kvp1.Value)
                        {
                        XmlNode templateNode = document.CreateElement("template");
                        att1 = document.CreateAttribute("definition");
                        att1.Value = kvp.Key.ToString();
                        templateNode.Attributes.Append(att1);
                        att1 = document.CreateAttribute("section");
                        att1.Value = kvp1.Key.ToString();
                        templateNode.Attributes.Append(att1);
                        att1 = document.CreateAttribute("item");
                        att1.Value = kvp2.Key.ToString();
                        templateNode.Attributes.Append(att1);
                        kvp2.Value.Save(templateNode);
                        templatesNode.AppendChild(templateNode);
                        }
                    }
                }
            // The named templates follow, each with a name attribute. ParseXmlDocument treats any
            // template element that has a name attribute as named, so the two kinds do not get
            // mixed up on reading.
            foreach (KeyValuePair<string, ConfigurationTemplate> kvp in this.templates)
                {
                XmlNode templateNode = document.CreateElement("template");
                att1 = document.CreateAttribute("name");
                att1.Value = kvp.Key;
                templateNode.Attributes.Append(att1);
                kvp.Value.Save(templateNode);
                templatesNode.AppendChild(templateNode);
                }
            // The "templates" element is appended to the root even when both stores are empty.
            templateListNode.AppendChild(templatesNode);

            //return
            return document;
            }

        /// <summary>
        /// Parses the XML document.
        /// </summary>
        /// <param name="document">The document.</param>
        public void ParseXmlDocument(XmlDocument document)
            {
            // Images are kept: ConfigurationTemplatesManager loads them from the archive before the
            // templates, which look their images up by name.
            this.list.Clear();
            // Both stores are cleared before anything is read, so an early return leaves the list
            // without templates.
            this.templates.Clear();

            // The indexer finds the first child element with that name. If there is none, only the
            // templates have been cleared and the header values stay as they were.
            XmlNode templatelistNode = document["templatelist"];
            if (templatelistNode == null)
                {
                return;
                }
            XmlAttribute att;
            att = templatelistNode.Attributes["caption"];
            // Caption and then name are required. When one is missing the method returns after any
            // caption already read, with the templates still cleared.
            if (att != null && att.Value != null)
                {
                this.Caption = att.Value;
                }
            else
                {
                return;
                }
            att = templatelistNode.Attributes["name"];
            if (att != null && att.Value != null)
                {
                this.Name = att.Value;
                }
            else
                {
                return;
                }
            att = templatelistNode.Attributes["description"];
            if (att != null && att.Value != null)
                {
                this.Description = att.Value;
                }
            else
                {
                this.Description = string.Empty;
                }
            att = templatelistNode.Attributes["guid"];
            // TryParse writes into the field directly. A missing or invalid value gives
            // Guid.Empty, not the Guid the list had before.
            if (att == null || !Guid.TryParse(att.Value, out this.guid))
                {
                this.guid = Guid.Empty;
                }
            att = templatelistNode.Attributes["type"];
            // Passes Configuration as the value to fall back on when the attribute is missing or
            // unreadable.
            this.Type = Evrivik.Utils.Enum.TryParse<ConfigurationTemplateListType>(att != null ? att.Value : null, ConfigurationTemplateListType.Configuration);

            //read images
            XmlNode imagesNode = templatelistNode["images"];
            // The images element is optional. Each image node with a non-empty name attribute is
            // decoded from the Base64 text it holds.
            if (imagesNode != null)
                {
                for (XmlNode imageNode = imagesNode.FirstChild; imageNode != null; imageNode = imageNode.NextSibling)
                    {
                    att = imageNode.Attributes["name"];
                    if (att != null && att.Value != null && att.Value.Length > 0)
                        {
                        string imagename = att.Value;
                        // Convert.FromBase64String and the Bitmap constructor throw on bad data,
                        // which ends the parse with the templates already cleared.
                        System.IO.MemoryStream ms = new MemoryStream(System.Convert.FromBase64String(imageNode.InnerText));
                        Image image = new Bitmap(ms);
                        // The Bitmap keeps reading from its stream, so the stream is kept alive on
                        // the image's Tag, as ConfigurationTemplatesManager does.
                        image.Tag = ms;
                        // The indexer replaces an image that already has the same name instead of
                        // throwing.
                        this.Images[imagename] = image;
                        }
                    }
                }

            //read templates
            XmlNode templatesNode = templatelistNode["templates"];
            if (templatesNode != null)
                {
                // The walk starts at the first "template" element and then visits every later
                // sibling, whatever its name.
                for (XmlNode templateNode = templatesNode["template"]; templateNode != null;
                    templateNode = templateNode.NextSibling)
                    {
                    att = templateNode.Attributes["name"];
                    // A name attribute marks a named template. continue skips the address parsing
                    // whether or not Load succeeds.
                    if (att != null)
                        {
                        ConfigurationTemplate named = new ConfigurationTemplate(this, att.Value);
                        if (named.Load(templateNode))
                            {
                            // The template is stored under the Name it reports after loading,
                            // through the named indexer.
                            this[named.Name] = named;
                            }
                        continue;
                        }
                    att = templateNode.Attributes["definition"];
                    int definition;
                    // All three of definition, section and item have to parse as integers. An
                    // element without them is skipped without any error.
                    if (att != null && int.TryParse(att.Value, out definition))
                        {
                        att = templateNode.Attributes["section"];
                        int section;
                        if (att != null && int.TryParse(att.Value, out section))
                            {
                            att = templateNode.Attributes["item"];
                            int item;
                            if (att != null && int.TryParse(att.Value, out item))
                                {
                                ConfigurationTemplate template = new ConfigurationTemplate(this, definition, section, item);
                                if (template.Load(templateNode))
                                    {
                                    // The three-key setter creates the levels. A second element
                                    // with the same address replaces the first.
                                    this[definition, section, item] = template;
                                    }
                                }
                            }
                        }
                    }
                }
            }

        /// <summary>
        /// Creates the information XML document.
        /// </summary>
        /// <returns></returns>
        public XmlDocument CreateInformationXmlDocument()
            {
            // A small document holding only caption, name, description, guid and type, each as the
            // text of a child of "information".
            // ConfigurationTemplateListInformation.ParseInformationXmlDocument reads these same
            // element names back.
            XmlDocument document = new XmlDocument();
            document.AppendChild(
                document.CreateXmlDeclaration("1.0", "utf-8", string.Empty));
            XmlNode rootnode = document.CreateElement("information");

            XmlNode node = document.CreateElement("caption");
            XmlText text = document.CreateTextNode(this.Caption);
            node.AppendChild(text);
            rootnode.AppendChild(node);

            node = document.CreateElement("name");
            text = document.CreateTextNode(this.Name);
            node.AppendChild(text);
            rootnode.AppendChild(node);

            node = document.CreateElement("description");
            text = document.CreateTextNode(this.Description);
            node.AppendChild(text);
            rootnode.AppendChild(node);

            node = document.CreateElement("guid");
            node.AppendChild(document.CreateTextNode(this.Guid.ToString()));
            rootnode.AppendChild(node);

            node = document.CreateElement("type");
            node.AppendChild(document.CreateTextNode(this.Type.ToString()));
            rootnode.AppendChild(node);

            // The root is attached only after its children, once the declaration is already the
            // document's first node.
            document.AppendChild(rootnode);
            return document;
            }
        }
    }
