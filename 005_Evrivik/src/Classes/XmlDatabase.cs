/*
 * Stores several kinds of application data as separate XML entries inside one zip archive: binary
 * definitions and their list, config definitions, icons, enumerations, multi-language captions and
 * an id counter. Every public Save method builds a fresh XML document, fills it through the
 * matching protected Save helper, and then writes it into the archive with SaveXmlDocument. Every
 * public Load method clears its target, reads the entry back with LoadXmlDocument, and rebuilds
 * the objects node by node. Captions and descriptions pass through the shared in-memory language
 * table, so LoadObjectLanguages must run before other loads if translations are to replace the XML
 * text. Each archive operation opens, saves and disposes its own ZipFile, so no handle stays open
 * between calls.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;
using System.Linq;
using System.Globalization;
using System.IO;
using System.Drawing.Imaging;
using Ionic.Zip;
using Ionic.Zlib;
using Evrivik;
using Evrivik.Config5;
using System.Drawing;

namespace Evrivik.Classes
{
    /// <summary>
    /// Keeps the archive path, the two language ids, the id counter, the icon table and the
    /// language table as state shared by all calls. Public Save and Load methods pass their
    /// exceptions to OnXmlException. The constructor and the direct archive, id and language-table
    /// methods do not.
    /// </summary>
    public class XmlDatabase : IDisposable
    {
        #region Inner

        /// <summary>
        /// Holds a caption and a description for one object in one language. A null field means
        /// there is no text in that language, and the getters then return the caller's fallback. An
        /// empty string is a real value and is returned instead of the fallback.
        /// </summary>
        protected struct LanguageRecord
        {
            #region Public

            public string Caption;
            public string Description;

            public LanguageRecord(string caption, string description)
            {
                Caption = caption;
                Description = description;
            }

            #endregion

            #region Static

            /// <summary>
            /// GetLanguageRecord returns this when no record exists, so both GetObjectCaption and
            /// GetObjectDescription fall back to their default argument.
            /// </summary>
            public static readonly LanguageRecord Null = new LanguageRecord(null, null);
            public static readonly LanguageRecord Empty = new LanguageRecord(string.Empty, string.Empty);

            #endregion
        }

        /// <summary>
        /// Maps object id to language record, kept sorted, so SaveObjectLanguages writes records in
        /// ascending id order.
        /// </summary>
        protected class LanguageRecordList : SortedList<int, LanguageRecord>
        {
            #region Public

            public LanguageRecordList()
                : base()
            {
            }

            #endregion
        }

        #endregion

        #region List

        /// <summary>
        /// Names of the archive entries and XML elements used for binary definitions. The list and
        /// each definition are stored as separate entries.
        /// </summary>
        protected const string BinaryDefinitionListFileName = "binarydefinitions.xml";
        /// <summary>
        /// Filled with the definition Id formatted in the invariant culture, so id 12 becomes
        /// "binarydef-12.xml".
        /// </summary>
        protected const string BinaryDefinitionFileNameTemplate = "binarydef-{0}.xml";
        protected const string NodeDefinitionsName = "definitions";
        protected const string NodeFirmwaresName = "firmwares";
        protected const string NodeSuidMaskName = "suidmask";
        protected const string AttributeOffsetName = "offset";

        #endregion

        /// <summary>
        /// Filled with ConfDefinition.Type, giving one archive entry per definition type.
        /// </summary>
        protected const string Config5FileNameTemplate = "config-{0}.xml";
        protected const string NodeDefinitionName = "definition";
        protected const string NodeSectionsName = "sections";
        protected const string NodeSectionName = "section";
        protected const string NodeParametersName = "parameters";
        protected const string NodeParameterName = "parameter";
        protected const string NodeItemsName = "items";
        protected const string NodeItemName = "item";
        protected const string NodeFormatName = "format";
        protected const string NodeVisibilityConditionName = "visibility";
        protected const string NodeRangeCheckConditionName = "rangecheck";
        protected const string AttributeTypeName = "type";
        protected const string AttributeAddressName = "address";
        protected const string AttributeSizeName = "size";
        protected const string AttributeSettingsName = "settings";
        protected const string IconsFileName = "icons.xml";
        protected const string NodeIconsName = "icons";
        protected const string NodeIconName = "icon";
        /// <summary>
        /// Icon images keyed by icon id. AppendIcons treats each id as an index into an ImageList,
        /// and the ascending key order lets it pad gaps in sequence.
        /// </summary>
        private SortedList<int, Image> icons = new SortedList<int, Image>();
        /// <summary>
        /// This archive entry holds maxId as plain invariant decimal text rather than as XML.
        /// </summary>
        protected const string IdFileName = "maxid";
        protected const string NodeCaptionName = "caption";
        protected const string NodeDescriptionName = "description";
        protected const string NodeDataName = "data";
        protected const string AttributeIdName = "id";
        protected const string AttributeNameName = "name";
        protected const string AttributeIconIdName = "iconid";
        protected const string AttributeEnumIdName = "enumid";
        /// <summary>
        /// Message templates formatted with the missing or unexpected node or attribute name when
        /// an XmlException is thrown.
        /// </summary>
        protected const string MissingNode = "Missing `{0}` node !";
        protected const string MissingAttribute = "Missing `{0}` attribute !";
        protected const string InvalidNode = "Invalid node `{0}` !";

        #region Members

        /// <summary>
        /// Maps language id to the records of that language. It is filled by LoadObjectLanguages
        /// and AddObjectLanguage, and emptied by LoadObjectLanguages. Reading through
        /// GetLanguageRecords also adds an empty list for any unknown language, so lookups can grow
        /// this table.
        /// </summary>
        private SortedList<int, LanguageRecordList> records = new SortedList<int, LanguageRecordList>();

        /// <summary>
        /// The language whose records replace the XML caption and description text while loading.
        /// </summary>
        private int currentLanguageId;
        /// <summary>
        /// When it differs from the current language, saving writes this language's record text
        /// into the XML instead of the displayed text.
        /// </summary>
        private int defaultLanguageId;
        private string filename;
        /// <summary>
        /// The last id returned by GetNewId. The constructor reads it from the archive, and it is 0
        /// when the archive has no id entry.
        /// </summary>
        private int maxId;

        #endregion

        #region Protected (binary)

        #region save

        /// <summary>
        /// Writes one definition element per list entry, carrying id, name and iconid attributes
        /// plus caption and description children. The definitions element is appended to the
        /// document that owns parentNode, where it becomes the root when that document is fresh.
        /// </summary>
        protected void SaveBinaryDefinitionList(BinaryDefinitionList list, XmlNode parentNode)
        {
            if (list == null || parentNode == null)
                throw new ArgumentNullException();
            // XmlDocument.OwnerDocument is null, so a document passed in directly has to be used
            // as itself rather than through OwnerDocument.
            XmlDocument document = (parentNode is XmlDocument) ? (XmlDocument)parentNode : parentNode.OwnerDocument;
            XmlNode definitionsNode = document.CreateElement(NodeDefinitionsName);
            foreach (BinaryDefinition definition in list)
            {
                XmlNode definitionNode = document.CreateElement(NodeDefinitionName);
                SetAttribute(definitionNode, AttributeIdName, definition.Id);
                SetAttribute(definitionNode, AttributeNameName, definition.Name);
                SetAttribute(definitionNode, AttributeIconIdName, definition.IconId); // required for backward compatibility
                // The caption and description elements are always written, even when empty,
                // because LoadBinaryDefinitionList requires a caption element.
                SetChildNode(definitionNode, NodeCaptionName, definition.Caption, definition.Id, GetObjectCaption);
                SetChildNode(definitionNode, NodeDescriptionName, definition.Description, definition.Id, GetObjectDescription);
                definitionsNode.AppendChild(definitionNode);
            }
            document.AppendChild(definitionsNode);
        }

        /// <summary>
        /// Writes the parameters in OrderedParameters order, followed by the firmware masks. This
        /// content goes into the definition's own archive entry; the list entry carries only the
        /// header fields.
        /// </summary>
        protected void SaveBinaryDefinition(BinaryDefinition definition, XmlNode parentNode)
        {
            if (definition == null || parentNode == null)
                throw new ArgumentNullException();
            XmlDocument document = (parentNode is XmlDocument) ? (XmlDocument)parentNode : parentNode.OwnerDocument;
            XmlNode definitionNode = document.CreateElement(NodeDefinitionName);
            XmlNode parametersNode = document.CreateElement(NodeParametersName);
            foreach (BinaryParameter parameter in definition.OrderedParameters)
                SaveBinaryParameter(parameter, parametersNode);
            definitionNode.AppendChild(parametersNode);
            XmlNode firmwaresNode = document.CreateElement(NodeFirmwaresName);
            foreach (String firmware in definition.Firmwares)
                SetChildNode(firmwaresNode, NodeSuidMaskName, firmware.Trim(), true);
            definitionNode.AppendChild(firmwaresNode);
            parentNode.AppendChild(definitionNode);
        }

        /// <summary>
        /// Uses parentNode.OwnerDocument, so parentNode must be an element inside a document and
        /// not the document itself. Type and Settings are stored as their integer values.
        /// </summary>
        protected void SaveBinaryParameter(BinaryParameter parameter, XmlNode parentNode)
        {
            if (parentNode == null || parameter == null)
                throw new ArgumentNullException();
            XmlNode rootNode = parentNode.OwnerDocument.CreateElement(NodeParameterName);
            SetAttribute(rootNode, AttributeIdName, parameter.Id);
            SetAttribute(rootNode, AttributeNameName, parameter.Name);
            SetAttribute(rootNode, AttributeOffsetName, parameter.Offset);
            SetAttribute(rootNode, AttributeTypeName, (int)parameter.Type);
            SetAttribute(rootNode, AttributeSizeName, parameter.Size);
            // The enumid attribute is left out when it is 0. LoadBinaryParameter reads a missing
            // enumid as 0, so the value survives a save and load.
            if (parameter.EnumId != 0)
                SetAttribute(rootNode, AttributeEnumIdName, parameter.EnumId);
            SetAttribute(rootNode, AttributeSettingsName, (int)parameter.Settings);
            SetChildNode(rootNode, NodeCaptionName, parameter.Caption, parameter.Id, GetObjectCaption);
            SetChildNode(rootNode, NodeDescriptionName, parameter.Description, parameter.Id, GetObjectDescription);
            // The format element is written only when a Format object exists and its text is
            // non-empty. Otherwise loading returns an empty format string.
            if (parameter.Format != null) SetChildNode(rootNode, NodeFormatName, parameter.Format.Text, true);
            parentNode.AppendChild(rootNode);
        }

        #endregion

        #region load

        /// <summary>
        /// Expects a definitions element directly under parentNode, and leaves the list unchanged
        /// when there is none. Each child needs id and name attributes and a caption element. A
        /// missing iconid becomes -1 and a missing description becomes empty. Any missing required
        /// item throws an XmlException.
        /// </summary>
        protected void LoadBinaryDefinitionList(BinaryDefinitionList list, XmlNode parentNode)
        {
            if (list == null || parentNode == null)
                throw new ArgumentNullException();
            XmlNode definitionsNode = parentNode[NodeDefinitionsName];
            if (definitionsNode == null) return;
            foreach (XmlNode definitionNode in definitionsNode.ChildNodes)
            {
                // Each new definition is built with the list's EnumList, so every definition in
                // the list shares the same set of enumerations.
                BinaryDefinition definition = new BinaryDefinition(list.EnumList);
                definition.Id = (int)GetAttributeValue(definitionNode, AttributeIdName, typeof(int));
                definition.Name = (string)GetAttributeValue(definitionNode, AttributeNameName, typeof(string));
                definition.IconId = (int)GetAttributeValue(definitionNode, AttributeIconIdName, typeof(int), -1); // required for backward compatibility
                // The XML text is only the fallback. If the XML caption is "Main" and the current
                // language has a record with caption "Principal", the result is "Principal"; with
                // no record, the result is "Main".
                definition.Caption = GetObjectCaption(CurrentLanguageId, definition.Id, GetChildNodeValue(definitionNode, NodeCaptionName));
                definition.Description = GetObjectDescription(CurrentLanguageId, definition.Id, GetChildNodeValue(definitionNode, NodeDescriptionName, string.Empty));
                list.Add(definition);
            }
        }

        /// <summary>
        /// Reads the definition element under parentNode, adds each parameter through
        /// LoadBinaryParameter, and then replaces the firmware list. If the definition element is
        /// missing, the method returns before the firmware list is touched.
        /// </summary>
        protected void LoadBinaryDefinition(BinaryDefinition definition, XmlNode parentNode)
        {
            if (definition == null || parentNode == null)
                throw new ArgumentNullException();
            XmlNode definitionNode = parentNode[NodeDefinitionName];
            if (definitionNode == null) return;
            XmlNode parametersNode = definitionNode[NodeParametersName];
            if (parametersNode != null)
                foreach (XmlNode parameterNode in parametersNode.ChildNodes)
                    LoadBinaryParameter(definition, parameterNode);
            // The firmware list is cleared first so that reloading does not append the masks a
            // second time.
            definition.Firmwares.Clear();
            XmlNode firmwaresNode = definitionNode[NodeFirmwaresName];
            if (firmwaresNode != null)
                foreach (XmlNode firmwareNode in firmwaresNode.ChildNodes)
                {
                    string firmware = null;
                    // Masks are trimmed and empty ones are skipped, matching what
                    // SaveBinaryDefinition writes.
                    if (firmwareNode.InnerText != null) firmware = firmwareNode.InnerText.Trim();
                    if (!string.IsNullOrEmpty(firmware))
                        definition.Firmwares.Add(firmware);
                }
        }

        /// <summary>
        /// The element name must be "parameter", ignoring case. The id, name, type, size, offset
        /// and settings attributes and a caption element are required. enumid defaults to 0, and
        /// format and description default to empty. Text that cannot be converted to int makes
        /// Convert.ChangeType throw.
        /// </summary>
        protected void LoadBinaryParameter(BinaryDefinition definition, XmlNode rootNode)
        {
            if (definition == null || rootNode == null)
                throw new ArgumentNullException();
            if (!rootNode.Name.Equals(NodeParameterName, StringComparison.InvariantCultureIgnoreCase))
                throw new XmlException(string.Format(InvalidNode, rootNode.Name));
            int parameterId = (int)GetAttributeValue(rootNode, AttributeIdName, typeof(int));
            string name = (string)GetAttributeValue(rootNode, AttributeNameName, typeof(string));
            int type = (int)GetAttributeValue(rootNode, AttributeTypeName, typeof(int));
            int size = (int)GetAttributeValue(rootNode, AttributeSizeName, typeof(int));
            int offset = (int)GetAttributeValue(rootNode, AttributeOffsetName, typeof(int));
            int enumId = (int)GetAttributeValue(rootNode, AttributeEnumIdName, typeof(int), 0);
            int settings = (int)GetAttributeValue(rootNode, AttributeSettingsName, typeof(int));
            string format = GetChildNodeValue(rootNode, NodeFormatName, string.Empty);
            string caption = GetChildNodeValue(rootNode, NodeCaptionName);
            string description = GetChildNodeValue(rootNode, NodeDescriptionName, string.Empty);
            // Caption and description are resolved against the current language before they reach
            // AddParameter, so the definition holds the translated text.
            definition.AddParameter(parameterId, GetObjectCaption(CurrentLanguageId, parameterId, caption), name, type, size, offset, enumId, settings, format, GetObjectDescription(CurrentLanguageId, parameterId, description));
        }

        #endregion

        #region Public

        /// <summary>
        /// Writes the list as the binarydefinitions.xml entry, replacing any earlier entry.
        /// Exceptions go to OnXmlException.
        /// </summary>
        public void SaveBinaryDefinitionList(BinaryDefinitionList list)
        {
            try
            {
                XmlDocument document = CreateEmptyXmlDocument();
                SaveBinaryDefinitionList(list, document);
                SaveXmlDocument(document, BinaryDefinitionListFileName);
            }
            catch (Exception ex)
            {
                OnXmlException(ex);
            }
        }

        /// <summary>
        /// Writes the definition into its own entry, whose name comes from its Id, and then saves
        /// the parent list so that the list entry matches.
        /// </summary>
        public void SaveBinaryDefinition(BinaryDefinition definition)
        {
            try
            {
                XmlDocument document = CreateEmptyXmlDocument();
                SaveBinaryDefinition(definition, document);
                SaveXmlDocument(document, string.Format(CultureInfo.InvariantCulture, BinaryDefinitionFileNameTemplate, definition.Id));
            }
            catch (Exception ex)
            {
                OnXmlException(ex);
            }
            // This step is outside the try block. It therefore also runs after a failed definition
            // save when an XmlException handler consumed the error, and any exception it raises is
            // not caught here.
            if (definition.Parent != null)
                SaveBinaryDefinitionList(definition.Parent);
        }

        /// <summary>
        /// The list is cleared first, so when the archive has no list entry the result is an empty
        /// list.
        /// </summary>
        public void LoadBinaryDefinitionList(BinaryDefinitionList list)
        {
            try
            {
                list.Clear();
                XmlDocument document = LoadXmlDocument(BinaryDefinitionListFileName);
                if (document != null)
                    LoadBinaryDefinitionList(list, document);
            }
            catch (Exception ex)
            {
                OnXmlException(ex);
            }
        }

        /// <summary>
        /// The definition is cleared first. Initialize runs only when the definition's entry
        /// exists, so a definition with no saved file stays cleared and uninitialized.
        /// </summary>
        public void LoadBinaryDefinition(BinaryDefinition definition)
        {
            try
            {
                definition.Clear();
                XmlDocument document = LoadXmlDocument(string.Format(CultureInfo.InvariantCulture, BinaryDefinitionFileNameTemplate, definition.Id));
                if (document != null)
                {
                    LoadBinaryDefinition(definition, document);
                    definition.Initialize();
                }
            }
            catch (Exception ex)
            {
                OnXmlException(ex);
            }
        }

        /// <summary>
        /// Removes the language records of the definition and of each of its parameters from every
        /// language, and saves the language table. It then detaches the definition from its parent
        /// list, saves the list, and deletes the definition's entry. Each step rewrites the
        /// archive, so an exception partway through leaves the earlier steps saved. DeleteFile runs
        /// outside any try, so its exceptions reach the caller directly.
        /// </summary>
        public void RemoveBinaryDefinition(BinaryDefinition definition)
        {
            if (definition == null) return;
            RemoveObjectLanguages(definition.Id);
            // The parameters are enumerated while the definition is still intact, before it is
            // removed from its list.
            foreach (BinaryParameter parameter in definition.OrderedParameters)
                RemoveObjectLanguages(parameter.Id);
            SaveObjectLanguages();
            if (definition.Parent != null)
            {
                BinaryDefinitionList list = definition.Parent;
                list.Remove(definition);
                SaveBinaryDefinitionList(list);
            }
            DeleteFile(string.Format(CultureInfo.InvariantCulture, BinaryDefinitionFileNameTemplate, definition.Id));
        }

        #endregion

        #endregion

        #region Protected (config5)

        #region save

        /// <summary>
        /// Writes a definition element carrying a type attribute and a sections element that holds
        /// each section in turn.
        /// </summary>
        protected void SaveConfDefinition(ConfDefinition definition, XmlNode parentNode)
        {
            if (definition == null || parentNode == null)
                throw new ArgumentNullException();
            XmlDocument document = (parentNode is XmlDocument) ? (XmlDocument)parentNode : parentNode.OwnerDocument;
            XmlNode definitionNode = document.CreateElement(NodeDefinitionName);
            SetAttribute(definitionNode, AttributeTypeName, definition.Type);
            XmlNode sectionsNode = document.CreateElement(NodeSectionsName);
            foreach (ConfSection section in definition.Sections)
                SaveConfSection(section, sectionsNode);
            definitionNode.AppendChild(sectionsNode);
            parentNode.AppendChild(definitionNode);
        }

        /// <summary>
        /// Uses parentNode.OwnerDocument, so it must receive an element. Parameters are written
        /// before items, in the order that LoadConfSection needs to resolve item entries.
        /// </summary>
        protected void SaveConfSection(ConfSection section, XmlNode parentNode)
        {
            if (parentNode == null || section == null)
                throw new ArgumentNullException();
            XmlDocument document = parentNode.OwnerDocument;
            XmlNode sectionNode = document.CreateElement(NodeSectionName);
            SetAttribute(sectionNode, AttributeIdName, section.Id);
            SetAttribute(sectionNode, AttributeNameName, section.Name);
            SetAttribute(sectionNode, AttributeAddressName, section.Address);
            SetAttribute(sectionNode, AttributeIconIdName, section.IconId);
            SetChildNode(sectionNode, NodeCaptionName, section.Caption, section.Id, GetObjectCaption);
            SetChildNode(sectionNode, NodeDescriptionName, section.Description, section.Id, GetObjectDescription);
            XmlNode parametersNode = document.CreateElement(NodeParametersName);
            foreach (ConfParameter parameter in section.OrderedParameters)
                SaveConfParameter(parameter, parametersNode);
            sectionNode.AppendChild(parametersNode);
            XmlNode itemsNode = document.CreateElement(NodeItemsName);
            foreach (ConfItem item in section.Items)
                SaveConfItem(item, itemsNode);
            sectionNode.AppendChild(itemsNode);
            parentNode.AppendChild(sectionNode);
        }

        /// <summary>
        /// Writes the same layout as SaveBinaryParameter but without an offset attribute. enumid is
        /// left out when it is 0, and format is left out when it is absent or empty.
        /// </summary>
        protected void SaveConfParameter(ConfParameter parameter, XmlNode parentNode)
        {
            if (parentNode == null || parameter == null)
                throw new ArgumentNullException();
            XmlNode rootNode = parentNode.OwnerDocument.CreateElement(NodeParameterName);
            SetAttribute(rootNode, AttributeIdName, parameter.Id);
            SetAttribute(rootNode, AttributeNameName, parameter.Name);
            SetAttribute(rootNode, AttributeTypeName, (int)parameter.Type);
            SetAttribute(rootNode, AttributeSizeName, parameter.Size);
            if (parameter.EnumId != 0)
                SetAttribute(rootNode, AttributeEnumIdName, parameter.EnumId);
            SetAttribute(rootNode, AttributeSettingsName, (int)parameter.Settings);
            SetChildNode(rootNode, NodeCaptionName, parameter.Caption, parameter.Id, GetObjectCaption); // should not be omitted for back compatibility
            SetChildNode(rootNode, NodeDescriptionName, parameter.Description, parameter.Id, GetObjectDescription);
            if (parameter.Format != null) SetChildNode(rootNode, NodeFormatName, parameter.Format.Text, true);
            parentNode.AppendChild(rootNode);
        }

        /// <summary>
        /// Writes the item header, then one parameter element for each of the item's parameters.
        /// These elements carry only the parameter id and the item-specific default value,
        /// visibility condition and range-check condition. The parameter definitions themselves are
        /// stored in the section.
        /// </summary>
        protected void SaveConfItem(ConfItem item, XmlNode parentNode)
        {
            if (parentNode == null || item == null)
                throw new ArgumentNullException();
            XmlDocument document = parentNode.OwnerDocument;
            XmlNode itemNode = document.CreateElement(NodeItemName);
            SetAttribute(itemNode, AttributeIdName, item.Id);
            SetAttribute(itemNode, AttributeNameName, item.Name);
            SetAttribute(itemNode, AttributeAddressName, item.Address);
            SetAttribute(itemNode, AttributeIconIdName, item.IconId);
            SetAttribute(itemNode, AttributeSettingsName, (int)item.Settings);
            SetChildNode(itemNode, NodeCaptionName, item.Caption, item.Id, GetObjectCaption); // should not be omitted for back compatibility
            SetChildNode(itemNode, NodeDescriptionName, item.Description, item.Id, GetObjectDescription);
            XmlNode parametersNode = document.CreateElement(NodeParametersName);
            foreach (ConfParameter parameter in item.OrderedParameters)
            {
                XmlNode parameterNode = document.CreateElement(NodeParameterName);
                SetAttribute(parameterNode, AttributeIdName, parameter.Id);
                // DefaultValues, VisibilityConditions and RangeCheckConditions are all indexed by
                // parameter id.
                string defaultValue = item.DefaultValues[parameter.Id];
                // A float default is held in the current culture (ConfItem.AddParameter) and is
                // written in the invariant culture that loading parses.
                if (parameter.Type == ConfParameterType.Float && !string.IsNullOrEmpty(defaultValue)) defaultValue = Double.Parse(defaultValue).ToString(CultureInfo.InvariantCulture);
                // The default value goes into an element named "value", the same name used for
                // enum values. An empty default is left out and loads back as an empty string.
                if (!string.IsNullOrEmpty(defaultValue)) SetChildNode(parameterNode, NodeValueName, defaultValue, true);
                // Empty conditions are left out. LoadConfItem reads a missing condition as an
                // empty string, so its meaning is kept after loading.
                if (!string.IsNullOrEmpty(item.VisibilityConditions[parameter.Id])) SetChildNode(parameterNode, NodeVisibilityConditionName, item.VisibilityConditions[parameter.Id], true);
                if (!string.IsNullOrEmpty(item.RangeCheckConditions[parameter.Id])) SetChildNode(parameterNode, NodeRangeCheckConditionName, item.RangeCheckConditions[parameter.Id], true);
                parametersNode.AppendChild(parameterNode);
            }
            itemNode.AppendChild(parametersNode);
            parentNode.AppendChild(itemNode);
        }

        #endregion

        #region load

        /// <summary>
        /// Reads the definition element under parentNode and loads every section child. The
        /// definition is left unchanged when the definition element is missing.
        /// </summary>
        protected void LoadConfDefinition(ConfDefinition definition, XmlNode parentNode)
        {
            if (definition == null || parentNode == null)
                throw new ArgumentNullException();
            XmlNode definitionNode = parentNode[NodeDefinitionName];
            if (definitionNode == null) return;
            XmlNode sectionsNode = definitionNode[NodeSectionsName];
            if (sectionsNode != null)
                foreach (XmlNode sectionNode in sectionsNode.ChildNodes)
                    LoadConfSection(definition, sectionNode);
        }

        /// <summary>
        /// Creates the section through AddSection, then loads its parameters, then its items. Items
        /// look up their parameters in section.Parameters by id, so the parameters must already be
        /// present when items load. The element name must be "section", ignoring case.
        /// </summary>
        protected void LoadConfSection(ConfDefinition definition, XmlNode rootNode)
        {
            if (definition == null || rootNode == null)
                throw new ArgumentNullException();
            if (!rootNode.Name.Equals(NodeSectionName, StringComparison.InvariantCultureIgnoreCase))
                throw new XmlException(string.Format(InvalidNode, rootNode.Name));
            int sectionId = (int)GetAttributeValue(rootNode, AttributeIdName, typeof(int));
            string name = (string)GetAttributeValue(rootNode, AttributeNameName, typeof(string));
            int address = (int)GetAttributeValue(rootNode, AttributeAddressName, typeof(int));
            int iconId = (int)GetAttributeValue(rootNode, AttributeIconIdName, typeof(int));
            string caption = GetChildNodeValue(rootNode, NodeCaptionName);
            string description = GetChildNodeValue(rootNode, NodeDescriptionName, string.Empty);
            ConfSection section = definition.AddSection(sectionId, GetObjectCaption(CurrentLanguageId, sectionId, caption), name, address, iconId, GetObjectDescription(CurrentLanguageId, sectionId, description));
            // A section without a parameters element simply gets no parameters. The same applies
            // to items below.
            XmlNode parametersNode = rootNode[NodeParametersName];
            if (parametersNode != null)
                foreach (XmlNode parameterNode in parametersNode.ChildNodes)
                    LoadConfParameter(section, parameterNode);
            XmlNode itemsNode = rootNode[NodeItemsName];
            if (itemsNode != null)
                foreach (XmlNode itemNode in itemsNode.ChildNodes)
                    LoadConfItem(section, itemNode);
        }

        /// <summary>
        /// The element name must be "parameter", ignoring case. The id, name, type, size and
        /// settings attributes and a caption element are required. enumid defaults to 0, and format
        /// and description default to empty.
        /// </summary>
        protected void LoadConfParameter(ConfSection section, XmlNode rootNode)
        {
            if (rootNode == null || section == null)
                throw new ArgumentNullException();
            if (!rootNode.Name.Equals(NodeParameterName, StringComparison.InvariantCultureIgnoreCase))
                throw new XmlException(string.Format(InvalidNode, rootNode.Name));
            int parameterId = (int)GetAttributeValue(rootNode, AttributeIdName, typeof(int));
            string name = (string)GetAttributeValue(rootNode, AttributeNameName, typeof(string));
            int type = (int)GetAttributeValue(rootNode, AttributeTypeName, typeof(int));
            int size = (int)GetAttributeValue(rootNode, AttributeSizeName, typeof(int));
            int enumId = (int)GetAttributeValue(rootNode, AttributeEnumIdName, typeof(int), 0);
            int settings = (int)GetAttributeValue(rootNode, AttributeSettingsName, typeof(int));
            string format = GetChildNodeValue(rootNode, NodeFormatName, string.Empty);
            string caption = GetChildNodeValue(rootNode, NodeCaptionName);
            string description = GetChildNodeValue(rootNode, NodeDescriptionName, string.Empty);
            section.AddParameter(parameterId, GetObjectCaption(CurrentLanguageId, parameterId, caption), name, type, size, enumId, settings, format, GetObjectDescription(CurrentLanguageId, parameterId, description));
        }

        /// <summary>
        /// The element name must be "item", ignoring case. The id, name, address, iconid and
        /// settings attributes and a caption element are required. Each child under parameters
        /// attaches a section parameter to this item, along with the item's own default value and
        /// conditions.
        /// </summary>
        protected void LoadConfItem(ConfSection section, XmlNode rootNode)
        {
            if (section == null || rootNode == null)
                throw new ArgumentNullException();
            if (!rootNode.Name.Equals(NodeItemName, StringComparison.InvariantCultureIgnoreCase))
                throw new XmlException(string.Format(InvalidNode, rootNode.Name));
            int itemId = (int)GetAttributeValue(rootNode, AttributeIdName, typeof(int));
            string name = (string)GetAttributeValue(rootNode, AttributeNameName, typeof(string));
            int address = (int)GetAttributeValue(rootNode, AttributeAddressName, typeof(int));
            int iconId = (int)GetAttributeValue(rootNode, AttributeIconIdName, typeof(int));
            int settings = (int)GetAttributeValue(rootNode, AttributeSettingsName, typeof(int));
            string caption = GetChildNodeValue(rootNode, NodeCaptionName);
            string description = GetChildNodeValue(rootNode, NodeDescriptionName, string.Empty);
            ConfItem item = section.AddItem(itemId, GetObjectCaption(CurrentLanguageId, itemId, caption), name, address, iconId, settings, GetObjectDescription(CurrentLanguageId, itemId, description));
            XmlNode parametersNode = rootNode[NodeParametersName];
            if (parametersNode != null)
                foreach (XmlNode parameterNode in parametersNode.ChildNodes)
                {
                    // Unlike the other name checks in this class, this comparison is
                    // case-sensitive, so an element named "Parameter" is rejected here.
                    if (!parameterNode.Name.Equals(NodeParameterName))
                        throw new XmlException(string.Format(InvalidNode, parameterNode.Name));
                    int parameterId = (int)GetAttributeValue(parameterNode, AttributeIdName, typeof(int));
                    string defaultValue = GetChildNodeValue(parameterNode, NodeValueName, string.Empty);
                    string visibilityCondition = GetChildNodeValue(parameterNode, NodeVisibilityConditionName, string.Empty);
                    string rangeCheckCondition = GetChildNodeValue(parameterNode, NodeRangeCheckConditionName, string.Empty);
                    // A parameter id that yields null from the section's lookup is skipped
                    // silently, so no default value or conditions are stored for it.
                    ConfParameter parameter = section.Parameters[parameterId];
                    if (parameter != null)
                    {
                        item.AddParameter(parameter, defaultValue);
                        item.VisibilityConditions[parameter.Id] = visibilityCondition;
                        item.RangeCheckConditions[parameter.Id] = rangeCheckCondition;
                    }
                }
        }

        #endregion

        #region Public

        public void SaveConfDefinition(ConfDefinition definition)
        {
            try
            {
                XmlDocument document = CreateEmptyXmlDocument();
                SaveConfDefinition(definition, document);
                SaveXmlDocument(document, string.Format(CultureInfo.InvariantCulture, Config5FileNameTemplate, definition.Type));
            }
            catch (Exception ex)
            {
                OnXmlException(ex);
            }
        }

        public void LoadConfDefinition(ConfDefinition definition)
        {
            try
            {
                definition.RemoveAllSections();
                XmlDocument document = LoadXmlDocument(string.Format(CultureInfo.InvariantCulture, Config5FileNameTemplate, definition.Type));
                if (document != null)
                {
                    LoadConfDefinition(definition, document);
                    definition.Initialize();
                }
            }
            catch (Exception ex)
            {
                OnXmlException(ex);
            }
        }

        #endregion

        #endregion

        #region Protected (Icons)

        /// <summary>
        /// Adds new icon into the list.
        /// </summary>
        /// <param name="id">Icon Id (position in the ImageList).</param>
        /// <param name="image">Icon image.</param>
        public void AddIcon(int id, Image image)
        {
            // The indexer replaces any image already stored under the same id.
            icons[id] = image;
        }

        /// <summary>
        /// Removes icon from the list by Id.
        /// </summary>
        /// <param name="id">Icon Id (position in the ImageList).</param>
        public void RemoveIcon(int id)
        {
            // Removing an id that is not present leaves the list unchanged.
            icons.Remove(id);
        }

        #region save

        /// <summary>
        /// Saves list of icons into XML.
        /// </summary>
        /// <param name="parentNode">An XML node or document to save icons into.</param>
        protected void SaveIcons(XmlNode parentNode)
        {
            // Writes one icon element per stored image, in ascending id order. Each image is
            // PNG-encoded and stored as Base64 text.
            if (parentNode == null)
                throw new ArgumentNullException();
            XmlDocument document = (parentNode is XmlDocument) ? (XmlDocument)parentNode : parentNode.OwnerDocument;
            XmlNode iconsNode = document.CreateElement(NodeIconsName);
            foreach (KeyValuePair<int, Image> icon in icons)
            {
                XmlNode iconNode = document.CreateElement(NodeIconName);
                SetAttribute(iconNode, AttributeIdName, icon.Key);
                using (MemoryStream stream = new MemoryStream())
                {
                    // Every image is re-encoded as PNG, whatever format it was loaded from.
                    icon.Value.Save(stream, ImageFormat.Png);
                    iconNode.InnerText = Convert.ToBase64String(stream.ToArray());
                }
                iconsNode.AppendChild(iconNode);
            }
            parentNode.AppendChild(iconsNode);
        }

        #endregion

        #region load

        /// <summary>
        /// Loads icons from XML node.
        /// </summary>
        /// <param name="parentNode">An XML node or document to load icons from.</param>
        protected void LoadIcons(XmlNode parentNode)
        {
            if (parentNode == null)
                throw new ArgumentNullException();
            // Returns with no change when there is no icons element. Every child must be named
            // "icon", ignoring case, and must carry an id. A repeated id replaces the earlier
            // image through AddIcon.
            XmlNode iconsNode = parentNode[NodeIconsName];
            if (iconsNode == null) return;
            foreach (XmlNode iconNode in iconsNode.ChildNodes)
            {
                if (!iconNode.Name.Equals(NodeIconName, StringComparison.InvariantCultureIgnoreCase))
                    throw new XmlException(string.Format(InvalidNode, iconNode.Name));
                int id = (int)GetAttributeValue(iconNode, AttributeIdName, typeof(int));
                // The MemoryStream is not disposed here, because an image created by
                // Image.FromStream keeps reading from its stream while the image is alive.
                Image image = Image.FromStream(new MemoryStream(Convert.FromBase64String(iconNode.InnerText)));
                AddIcon(id, image);
            }
        }

        #endregion

        #region Public

        /// <summary>
        /// Saves icons from this.icons variable into XML file in the archive.
        /// </summary>
        public void SaveIcons()
        {
            try
            {
                XmlDocument document = CreateEmptyXmlDocument();
                SaveIcons(document);
                SaveXmlDocument(document, IconsFileName);
            }
            catch (Exception ex)
            {
                OnXmlException(ex);
            }
        }

        /// <summary>
        /// Loads icons from XML file into the list and appends them into a given ImageList control.
        /// </summary>
        /// <param name="imageList">ImageList control to add icons into. Cannot be null.</param>
        /// <param name="emptyImage">Image to use as an empty icon placeholder.</param>
        public void LoadIcons(ImageList imageList, Image emptyImage)
        {
            try
            {
                // The stored icons are cleared first. When the icons entry is missing, imageList
                // is left untouched.
                icons.Clear();
                XmlDocument document = LoadXmlDocument(IconsFileName);
                if (document != null)
                {
                    LoadIcons(document);
                    AppendIcons(imageList, emptyImage);
                }
            }
            catch (Exception ex)
            {
                OnXmlException(ex);
            }
        }

        /// <summary>
        /// Appends icons from this.icons variable into a given ImageList control.
        /// </summary>
        /// <param name="imageList">ImageList control to add icons into. Cannot be null.</param>
        /// <param name="emptyImage">Image to use as an empty icon placeholder.</param>
        public void AppendIcons(ImageList imageList, Image emptyImage)
        {
            // Places each icon at the index equal to its id. For example, if imageList holds 3
            // images and the icon ids are 1 and 5: id 1 replaces index 1; id 5 adds emptyImage at
            // 3 and 4 and then the icon at 5. The ascending key order means the padding never has
            // to overwrite a later icon.
            foreach (KeyValuePair<int, Image> icon in icons)
            {
                if (icon.Key < imageList.Images.Count)
                    imageList.Images[icon.Key] = icon.Value;
                else
                {
                    while (icon.Key > imageList.Images.Count)
                        imageList.Images.Add(emptyImage);
                    imageList.Images.Add(icon.Value);
                }
            }
        }

        #endregion

        #endregion

        #region Events

        /// <summary>
        /// XML exception event handler.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="ex">Exception.</param>
        public delegate void ExceptionEventHandler(object sender, Exception ex);

        /// <summary>
        /// Indicates that some exception is thrown during an XML operation.
        /// </summary>
        public event ExceptionEventHandler XmlException;

        #endregion

        #region Constructors

        /// <summary>
        /// Reads maxId from the archive immediately. A failure to open the archive or to parse the
        /// id entry is thrown from the constructor, because ReadMaxId is not wrapped by
        /// OnXmlException.
        /// </summary>
        public XmlDatabase(string filename, int currentLanguageId, int defaultLanguageId)
        {
            this.currentLanguageId = currentLanguageId;
            this.defaultLanguageId = defaultLanguageId;
            this.filename = filename;
            ReadMaxId();
        }

        #endregion

        #region Properties

        public string FileName { get { return filename; } }

        public int CurrentLanguageId { get { return currentLanguageId; } }

        public int DefaultLanguageId { get { return defaultLanguageId; } }

        /// <summary>
        /// Only GetNewId and ChangeMaxId change this value, and both write it back to the archive.
        /// </summary>
        public int MaxId { get { return maxId; } }

        #endregion

        #region Handlers

        /// <summary>
        /// Throws XML exception for the XmlException event.
        /// Throws any exception if XmlException is not defined.
        /// </summary>
        /// <param name="ex">Exception to throw.</param>
        protected void OnXmlException(Exception ex)
        {
            // When there are subscribers, the exception goes to them and the public method that
            // caught it returns normally. When there are none, it is thrown again to that method's
            // caller.
            if (XmlException != null)
                XmlException(this, ex);
            else
                throw ex;
        }

        /// <summary>
        /// These events forward DotNetZip progress and error events from every archive opened
        /// through OpenZipFile. The sender is the ZipFile instance.
        /// </summary>
        public event EventHandler<AddProgressEventArgs> AddProgress;
        public event EventHandler<SaveProgressEventArgs> SaveProgress;
        public event EventHandler<ZipErrorEventArgs> ZipError;

        protected void ZipFileAddProgress(object sender, AddProgressEventArgs e) { if (AddProgress != null) AddProgress(sender, e); }
        protected void ZipFileSaveProgress(object sender, SaveProgressEventArgs e) { if (SaveProgress != null) SaveProgress(sender, e); }
        protected void ZipFileZipError(object sender, ZipErrorEventArgs e) { if (ZipError != null) ZipError(sender, e); }

        #endregion

        #region Zip file

        /// <summary>
        /// Opens a new ZipFile on every call and attaches the three forwarders to it. Callers
        /// dispose it with using once their single operation is done.
        /// </summary>
        protected ZipFile OpenZipFile()
        {
            ZipFile result = new ZipFile(FileName);
            result.AddProgress += ZipFileAddProgress;
            result.SaveProgress += ZipFileSaveProgress;
            result.ZipError += ZipFileZipError;
            // Maximum compression is applied to the entries that are written when the archive is
            // saved.
            result.CompressionLevel = CompressionLevel.Level9;
            return result;
        }

        /// <summary>
        /// Returns true after removing the entry and rewriting the archive. Returns false without
        /// saving when no entry has that name.
        /// </summary>
        protected bool DeleteFile(string filename)
        {
            using (ZipFile zip = OpenZipFile())
            {
                if (zip[filename] != null)
                {
                    zip.RemoveEntry(filename);
                    zip.Save();
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Serializes the document into memory, stores those bytes under the entry name, replacing
        /// an existing entry or adding a new one, and rewrites the archive.
        /// </summary>
        protected void SaveXmlDocument(XmlDocument document, string filename)
        {
            using (ZipFile zip = OpenZipFile())
            {
                using (MemoryStream outStream = new MemoryStream())
                {
                    // Save the document
                    document.Save(outStream);

                    // Create a new entry inside the archive
                    if (zip.EntryFileNames.Contains(filename))
                        zip.UpdateEntry(filename, outStream.ToArray());
                    else
                        zip.AddEntry(filename, outStream.ToArray());
                    // Changes exist only in the ZipFile object until Save writes the archive to
                    // FileName.
                    zip.Save();
                }
            }
        }

        /// <summary>
        /// Returns null when the archive has no entry of that name. The public Load methods treat
        /// null as nothing saved yet and leave their cleared target empty.
        /// </summary>
        protected XmlDocument LoadXmlDocument(string filename)
        {
            XmlDocument result = null;
            using (ZipFile zip = OpenZipFile())
            {
                ZipEntry entry = zip[filename];
                if (entry != null)
                {
                    using (MemoryStream inStream = new MemoryStream())
                    {
                        entry.Extract(inStream);
                        // Extract leaves the position at the end of the stream, so it is reset to
                        // 0 before Load. Otherwise Load would start at the end and find no root
                        // element.
                        inStream.Position = 0;

                        // Load the document from XML
                        result = new XmlDocument();
                        result.Load(inStream);
                    }
                }
            }
            return result;
        }

        #endregion

        #region Max id

        /// <summary>
        /// Generates new unique identifier.
        /// </summary>
        /// <returns></returns>
        public int GetNewId()
        {
            // Increments and saves the counter before returning it, so each call rewrites the
            // archive. In an archive with no id entry the first id is 1. If maxId is 41, the call
            // saves and returns 42.
            maxId++;
            SaveMaxId();
            return maxId;
        }

        /// <summary>
        /// Changes max Id and saves it.
        /// </summary>
        /// <param name="newId"></param>
        public void ChangeMaxId(int newId)
        {
            // Any value is accepted. After it is lowered, GetNewId returns ids from that point
            // upward again.
            maxId = newId;
            SaveMaxId();
        }

        /// <summary>
        /// Saves max Id to the file.
        /// </summary>
        protected void SaveMaxId()
        {
            // Writes maxId as invariant decimal text. The id entry is removed and re-added rather
            // than updated in place.
            MemoryStream outStream = new MemoryStream();
            using (ZipFile zip = OpenZipFile())
            {
                using (StreamWriter writer = new StreamWriter(outStream))
                {
                    writer.Write(maxId.ToString(CultureInfo.InvariantCulture));
                    // Flush pushes the writer's buffered text into outStream. Without it, ToArray
                    // could return fewer bytes than were written.
                    writer.Flush();
                    if (zip.EntryFileNames.Contains(IdFileName))
                        zip.RemoveEntry(IdFileName);
                    zip.AddEntry(IdFileName, outStream.ToArray());
                    zip.Save();
                }
            }
        }

        /// <summary>
        /// Reads max Id from the file
        /// </summary>
        protected void ReadMaxId()
        {
            using (ZipFile zip = OpenZipFile())
            {
                ZipEntry entry = zip[IdFileName];
                if (entry != null)
                {
                    MemoryStream inStream = new MemoryStream();
                    using (StreamReader reader = new StreamReader(inStream))
                    {
                        entry.Extract(inStream);
                        inStream.Position = 0;
                        // Only the first line is parsed. An empty entry makes ReadLine return
                        // null, and non-numeric text makes int.Parse throw.
                        maxId = int.Parse(reader.ReadLine(), CultureInfo.InvariantCulture);
                    }
                }
                else maxId = 0;
            }
        }

        #endregion

        #region Protected (XML helpers)

        /// <summary>
        /// Creates an empty XML document.
        /// </summary>
        /// <returns></returns>
        protected XmlDocument CreateEmptyXmlDocument()
        {
            XmlDocument document = new XmlDocument();
            // Every saved document starts with an XML 1.0 declaration naming UTF-8 encoding.
            document.AppendChild(document.CreateXmlDeclaration("1.0", "utf-8", string.Empty));
            return document;
        }

        /// <summary>
        /// Adds a new attribute into an XML node.
        /// </summary>
        /// <param name="node">A node to add attribute into.</param>
        /// <param name="name">Attribute name.</param>
        /// <param name="value">Attribute value.</param>
        protected void SetAttribute(XmlNode node, string name, object value)
        {
            // Converts the value with the invariant culture, so a double 1.5 is written as "1.5"
            // on any system culture. A null value becomes an empty string.
            XmlAttribute attribute = node.OwnerDocument.CreateAttribute(name);
            attribute.Value = Convert.ToString(value, CultureInfo.InvariantCulture);
            node.Attributes.Append(attribute);
        }

        /// <summary>
        /// Adds a new child text node into an XML node.
        /// </summary>
        /// <param name="node">A node to add child text node into.</param>
        /// <param name="name">Child node name.</param>
        /// <param name="value">Child node value.</param>
        /// <param name="canOmit">Indicates whether the child node should not be added if value is null or empty.</param>
        protected void SetChildNode(XmlNode node, string name, string value, bool canOmit)
        {
            // With canOmit false, an empty element is written even for a null or empty value.
            // SaveObjectLanguages relies on this because LoadObjectLanguages requires both
            // children.
            if (!string.IsNullOrEmpty(value) || !canOmit)
            {
                XmlNode child = node.OwnerDocument.CreateElement(name);
                if (!string.IsNullOrEmpty(value)) child.InnerText = value;
                node.AppendChild(child);
            }
        }

        /// <summary>
        /// Adds or saves a new child text node into an XML node.
        /// </summary>
        /// <param name="node">A node to add child text node into.</param>
        /// <param name="name">Child node name.</param>
        /// <param name="value">Child node value.</param>
        /// <param name="id">Object identifier.</param>
        /// <param name="getLanguageString">Function to retrieve text from multi-language database.</param>
        protected void SetChildNode(XmlNode node, string name, string value, int id, ObjectLanguageString getLanguageString)
        {
            // Always writes the element. When the current and default languages differ, the text
            // is replaced by the default-language record if one exists. Example: default language
            // 1, current 2, object 7 showing "Deux". A language-1 record "One" gives XML text
            // "One"; with no such record, "Deux" is kept.
            XmlNode child = node.OwnerDocument.CreateElement(name);
            if (CurrentLanguageId != DefaultLanguageId)
                value = getLanguageString(DefaultLanguageId, id, value); // to avoid deletion of the caption when it is missing in current language
            if (!string.IsNullOrEmpty(value)) child.InnerText = value;
            node.AppendChild(child);
        }

        /// <summary>
        /// Gets XML attribute value.
        /// </summary>
        /// <param name="node">Parent node.</param>
        /// <param name="name">Attribute name.</param>
        /// <param name="type">Attribute type.</param>
        /// <returns>Attribute value converted to a specified type</returns>
        protected object GetAttributeValue(XmlNode node, string name, Type type)
        {
            // A missing attribute throws an XmlException naming it. Otherwise the text is
            // converted with the invariant culture, so "-1" becomes the int -1. For typeof(string)
            // the text is returned unchanged.
            XmlAttribute attribute = node.Attributes[name];
            if (attribute == null)
                throw new XmlException(string.Format(MissingAttribute, name));
            return Convert.ChangeType(attribute.Value, type, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Gets XML attribute value.
        /// </summary>
        /// <param name="node">Parent node.</param>
        /// <param name="name">Attribute name.</param>
        /// <param name="type">Attribute type.</param>
        /// <param name="defaultValue">Default value to return if attribute is missing.</param>
        /// <returns>Attribute value converted to a specified type, or default value</returns>
        protected object GetAttributeValue(XmlNode node, string name, Type type, object defaultValue)
        {
            // The default is returned as given, without conversion. Callers that cast the result
            // to int must therefore pass an int, such as -1 or 0.
            XmlAttribute attribute = node.Attributes[name];
            if (attribute == null)
                return defaultValue;
            return Convert.ChangeType(attribute.Value, type, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Gets XML child text node value.
        /// </summary>
        /// <param name="node">Parent node.</param>
        /// <param name="name">Child node name.</param>
        /// <returns>Child node value or empty string.</returns>
        protected string GetChildNodeValue(XmlNode node, string name)
        {
            // A missing child throws an XmlException. A present but empty element returns an empty
            // string.
            XmlNode child = node[name];
            if (child == null)
                throw new XmlException(string.Format(MissingNode, name));
            if (child.InnerText != null) return child.InnerText;
            return string.Empty;
        }

        /// <summary>
        /// Gets XML child text node value.
        /// </summary>
        /// <param name="node">Parent node.</param>
        /// <param name="name">Child node name.</param>
        /// <param name="defaultValue">Default value to return if attribute is missing.</param>
        /// <returns>Child node value or empty string.</returns>
        protected string GetChildNodeValue(XmlNode node, string name, string defaultValue)
        {
            // Only a missing child returns defaultValue. A present but empty element still returns
            // an empty string.
            XmlNode child = node[name];
            if (child == null)
                return defaultValue;
            if (child.InnerText != null) return child.InnerText;
            return string.Empty;
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// There is nothing to release, because each archive is opened and disposed inside the
        /// method that uses it.
        /// </summary>
        public void Dispose()
        {
        }

        #endregion

        #region protected (enums)

        #region Save

        /// <summary>
        /// Writes an enums element containing one enum element per entry, in the enum list's
        /// enumeration order.
        /// </summary>
        protected void SaveEnums(EnumList enumList, XmlNode parentNode)
        {
            if (parentNode == null || enumList == null)
                throw new ArgumentNullException();
            XmlDocument document = (parentNode is XmlDocument) ? (XmlDocument)parentNode : parentNode.OwnerDocument;
            XmlNode enumsNode = document.CreateElement(NodeEnumsName);
            foreach (Enum e in enumList)
                SaveEnum(e, enumsNode);
            parentNode.AppendChild(enumsNode);
        }

        /// <summary>
        /// Writes the enum's id and name, its caption and description through the language-aware
        /// SetChildNode, and a values element that holds each value.
        /// </summary>
        protected void SaveEnum(Enum enumeration, XmlNode parentNode)
        {
            if (parentNode == null || enumeration == null)
                throw new ArgumentNullException();
            XmlDocument document = (parentNode is XmlDocument) ? (XmlDocument)parentNode : parentNode.OwnerDocument;
            XmlNode enumNode = document.CreateElement(NodeEnumName);
            SetAttribute(enumNode, AttributeIdName, enumeration.Id);
            SetAttribute(enumNode, AttributeNameName, enumeration.Name);
            SetChildNode(enumNode, NodeCaptionName, enumeration.Caption, enumeration.Id, GetObjectCaption);
            SetChildNode(enumNode, NodeDescriptionName, enumeration.Description, enumeration.Id, GetObjectDescription);
            XmlNode valuesNode = document.CreateElement(NodeValuesName);
            foreach (EnumValue value in enumeration.Values)
                SaveEnumValue(enumeration.Id, value, valuesNode);
            enumNode.AppendChild(valuesNode);
            parentNode.AppendChild(enumNode);
        }

        /// <summary>
        /// Stores the value number, name, icon, both colors and an optional child enum id as
        /// attributes. Data is written only when non-empty. Each per-language caption is written as
        /// a caption element with a languageid attribute, kept inside this entry and separate from
        /// the language table.
        /// </summary>
        protected void SaveEnumValue(int enumId, EnumValue value, XmlNode parentNode)
        {
            if (parentNode == null || value == null)
                throw new ArgumentNullException();
            XmlDocument document = (parentNode is XmlDocument) ? (XmlDocument)parentNode : parentNode.OwnerDocument;
            XmlNode valueNode = document.CreateElement(NodeValueName);
            SetAttribute(valueNode, AttributeValueName, value.Value);
            SetAttribute(valueNode, AttributeNameName, value.Name);
            SetAttribute(valueNode, AttributeIconIdName, value.IconId);
            // Colors are stored as their signed ARGB integer, so opaque red is written as -65536.
            // LoadEnumValue rebuilds the color with Color.FromArgb.
            SetAttribute(valueNode, AttributeForeColorName, value.ForeColor.ToArgb());
            SetAttribute(valueNode, AttributeBackColorName, value.BackColor.ToArgb());
            if (value.ChildEnumId != 0)
                SetAttribute(valueNode, AttributeEnumIdName, value.ChildEnumId);
            SetChildNode(valueNode, NodeDataName, value.Data, true);
            foreach (KeyValuePair<int, string> pair in value.Languages)
            {
                XmlNode captionNode = document.CreateElement(NodeCaptionName);
                SetAttribute(captionNode, AttributeLanguageIdName, pair.Key);
                if (!string.IsNullOrEmpty(pair.Value)) captionNode.InnerText = pair.Value;
                valueNode.AppendChild(captionNode);
            }
            parentNode.AppendChild(valueNode);
        }

        #endregion

        #region Load

        /// <summary>
        /// Uses two passes over the same nodes. The first creates every enum and the second fills
        /// in the values. A value whose enumid refers to another enum can therefore find it even
        /// when that enum appears later in the file.
        /// </summary>
        protected void LoadEnums(EnumList enumList, XmlNode parentNode)
        {
            if (parentNode == null || enumList == null)
                throw new ArgumentNullException();
            XmlNode enumsNode = parentNode[NodeEnumsName];
            if (enumsNode == null) return;
            foreach (XmlNode enumNode in enumsNode.ChildNodes)
                LoadEnum(enumList, enumNode);
            foreach (XmlNode enumNode in enumsNode.ChildNodes)
                LoadEnumValues(enumList, enumNode);
        }

        /// <summary>
        /// The element name must be "enum", ignoring case, and the id and name attributes are
        /// required. Unlike the other loaders here, a missing caption is allowed and becomes empty.
        /// </summary>
        protected void LoadEnum(EnumList enumList, XmlNode rootNode)
        {
            if (rootNode == null || enumList == null)
                throw new ArgumentNullException();
            if (!rootNode.Name.Equals(NodeEnumName, StringComparison.InvariantCultureIgnoreCase))
                throw new XmlException(string.Format(InvalidNode, rootNode.Name));
            int enumId = (int)GetAttributeValue(rootNode, AttributeIdName, typeof(int));
            string name = (string)GetAttributeValue(rootNode, AttributeNameName, typeof(string));
            string caption = GetChildNodeValue(rootNode, NodeCaptionName, string.Empty);
            string description = GetChildNodeValue(rootNode, NodeDescriptionName, string.Empty);
            enumList.Add(enumId, GetObjectCaption(CurrentLanguageId, enumId, caption), name, GetObjectDescription(CurrentLanguageId, enumId, description));
        }

        /// <summary>
        /// Finds the enum that the first pass created for this id. Values are loaded only when the
        /// enum found has that same id and a values element exists.
        /// </summary>
        protected void LoadEnumValues(EnumList enumList, XmlNode rootNode)
        {
            if (rootNode == null || enumList == null)
                throw new ArgumentNullException();
            if (!rootNode.Name.Equals(NodeEnumName, StringComparison.InvariantCultureIgnoreCase))
                throw new XmlException(string.Format(InvalidNode, rootNode.Name));
            int enumId = (int)GetAttributeValue(rootNode, AttributeIdName, typeof(int));
            Enum enumeration = enumList.EnumIds[enumId];
            XmlNode valuesNode = rootNode[NodeValuesName];
            if (enumeration.Id == enumId && valuesNode != null)
                foreach (XmlNode valueNode in valuesNode.ChildNodes)
                    LoadEnumValue(enumeration, valueNode);
        }

        /// <summary>
        /// Adds the value with an empty caption and then applies each caption element through
        /// SetValueCaption, passing the current language. The value, name, iconid, forecolor and
        /// backcolor attributes are required. A missing enumid gives 0 to GetById. Any child other
        /// than caption or data throws.
        /// </summary>
        protected void LoadEnumValue(Enum enumeration, XmlNode rootNode)
        {
            if (enumeration == null || rootNode == null)
                throw new ArgumentNullException();
            if (!rootNode.Name.Equals(NodeValueName, StringComparison.InvariantCultureIgnoreCase))
                throw new XmlException(string.Format(InvalidNode, rootNode.Name));
            int value = (int)GetAttributeValue(rootNode, AttributeValueName, typeof(int));
            string name = (string)GetAttributeValue(rootNode, AttributeNameName, typeof(string));
            int iconId = (int)GetAttributeValue(rootNode, AttributeIconIdName, typeof(int));
            int foreColor = (int)GetAttributeValue(rootNode, AttributeForeColorName, typeof(int));
            int backColor = (int)GetAttributeValue(rootNode, AttributeBackColorName, typeof(int));
            int enumId = (int)GetAttributeValue(rootNode, AttributeEnumIdName, typeof(int), 0);
            string data = GetChildNodeValue(rootNode, NodeDataName, string.Empty);
            enumeration.Values.Add(value, string.Empty, name, iconId, Color.FromArgb(foreColor), Color.FromArgb(backColor), data, enumeration.EnumList.GetById(enumId));
            // This loop sees every child node, so an XML comment inside a value element would be
            // rejected as an invalid node.
            foreach (XmlNode node in rootNode.ChildNodes)
            {
                if (node.Name.Equals(NodeCaptionName, StringComparison.InvariantCultureIgnoreCase))
                {
                    int languageId = (int)GetAttributeValue(node, AttributeLanguageIdName, typeof(int));
                    string caption = node.InnerText;
                    enumeration.SetValueCaption(value, languageId, caption, CurrentLanguageId);
                }
                else if (!node.Name.Equals(NodeDataName, StringComparison.InvariantCultureIgnoreCase))
                    throw new XmlException(string.Format(InvalidNode, node.Name));
            }
        }

        #endregion

        #region Public

        /// <summary>
        /// Saves enums from provided enum list.
        /// </summary>
        /// <param name="enumList"></param>
        public void SaveEnums(EnumList enumList)
        {
            // Writes the enumerations as the enums.xml entry. Exceptions go to OnXmlException.
            try
            {
                XmlDocument document = CreateEmptyXmlDocument();
                SaveEnums(enumList, document);
                SaveXmlDocument(document, EnumsFileName);
            }
            catch (Exception ex)
            {
                OnXmlException(ex);
            }
        }

        /// <summary>
        /// Loads enums into the provided list.
        /// </summary>
        /// <param name="enumList"></param>
        public void LoadEnums(EnumList enumList)
        {
            // The list is cleared first, so when the entry is missing the result is an empty list.
            try
            {
                enumList.Clear();
                XmlDocument document = LoadXmlDocument(EnumsFileName);
                if (document != null)
                {
                    LoadEnums(enumList, document);
                }
            }
            catch (Exception ex)
            {
                OnXmlException(ex);
            }
        }

        #endregion

        #region Constants

        /// <summary>
        /// "value" serves both as the element name for enum values and item defaults and as the
        /// attribute name for an enum value's number.
        /// </summary>
        protected const string EnumsFileName = "enums.xml";
        protected const string NodeEnumsName = "enums";
        protected const string NodeEnumName = "enum";
        protected const string NodeValuesName = "values";
        protected const string NodeValueName = "value";
        protected const string AttributeValueName = "value";
        protected const string AttributeForeColorName = "forecolor";
        protected const string AttributeBackColorName = "backcolor";
        protected const string AttributeLanguageIdName = "languageid";

        #endregion

        #endregion

        #region protected (languages)

        /// <summary>
        /// An unknown language gets a new empty list, which is added to the table.
        /// SaveObjectLanguages then writes an empty language element for it.
        /// </summary>
        protected LanguageRecordList GetLanguageRecords(int languageId)
        {
            LanguageRecordList languageRecords;
            if (!records.TryGetValue(languageId, out languageRecords))
            {
                languageRecords = new LanguageRecordList();
                records.Add(languageId, languageRecords);
            }
            return languageRecords;
        }

        /// <summary>
        /// Returns LanguageRecord.Null when the object has no record in that language. Like every
        /// read, it also registers the language if it is new.
        /// </summary>
        protected LanguageRecord GetLanguageRecord(int languageId, int id)
        {
            LanguageRecordList languageRecords = GetLanguageRecords(languageId);
            LanguageRecord record;
            if (!languageRecords.TryGetValue(id, out record))
                record = LanguageRecord.Null;
            return record;
        }

        /// <summary>
        /// Adds new language record.
        /// </summary>
        /// <param name="languageId">Language identifier to add record into.</param>
        /// <param name="id">Object identifier.</param>
        /// <param name="caption">Object caption.</param>
        /// <param name="description">Object description.</param>
        public void AddObjectLanguage(int languageId, int id, string caption, string description)
        {
            LanguageRecordList languageRecords = GetLanguageRecords(languageId);
            // The indexer replaces any earlier record for the same object in that language.
            languageRecords[id] = new LanguageRecord(caption, description);
        }

        /// <summary>
        /// Adds new records for all languages.
        /// </summary>
        /// <param name="id">Object identifier.</param>
        /// <param name="caption">Object caption.</param>
        /// <param name="description">Object description.</param>
        public void AddObjectLanguages(int id, string caption, string description)
        {
            // Writes the same caption and description into every language already present in the
            // table. When no language has been registered yet, nothing is added.
            foreach (KeyValuePair<int, LanguageRecordList> pair in records)
                pair.Value[id] = new LanguageRecord(caption, description);
        }

        /// <summary>
        /// Removes all records of a specified language.
        /// </summary>
        /// <param name="languageId">Language identifier to remove records from.</param>
        public void RemoveLanguage(int languageId)
        {
            records.Remove(languageId);
        }

        /// <summary>
        /// Removes a language record.
        /// </summary>
        /// <param name="languageId">Language identifier to remove record from.</param>
        /// <param name="id">Object identifier.</param>
        public void RemoveObjectLanguage(int languageId, int id)
        {
            // ContainsKey is checked first so that the lookup does not create a language. A
            // language whose last record is removed is dropped from the table.
            if (records.ContainsKey(languageId))
            {
                LanguageRecordList list = GetLanguageRecords(languageId);
                list.Remove(id);
                if (list.Count == 0)
                    records.Remove(languageId);
            }
        }

        /// <summary>
        /// Removes all language records of the specified identifier from all languages.
        /// </summary>
        /// <param name="id">Object identifier.</param>
        public void RemoveObjectLanguages(int id)
        {
            // Unlike RemoveObjectLanguage, this leaves languages in place even when they become
            // empty.
            foreach (KeyValuePair<int, LanguageRecordList> pair in records)
                pair.Value.Remove(id);
        }

        /// <summary>
        /// A record with caption "" returns "" rather than defaultCaption. Only a missing record,
        /// or a null caption, returns the fallback.
        /// </summary>
        public string GetObjectCaption(int languageId, int id, string defaultCaption)
        {
            string result = GetLanguageRecord(languageId, id).Caption;
            return (result == null) ? defaultCaption : result;
        }

        public string GetObjectDescription(int languageId, int id, string defaultDescription)
        {
            string result = GetLanguageRecord(languageId, id).Description;
            return (result == null) ? defaultDescription : result;
        }

        /// <summary>
        /// Writes a records element holding one language element per language, each containing
        /// record elements in ascending id order. Caption and description elements are always
        /// written, even for null values.
        /// </summary>
        protected void SaveObjectLanguages(XmlNode parentNode)
        {
            if (parentNode == null)
                throw new ArgumentNullException();
            XmlDocument document = (parentNode is XmlDocument) ? (XmlDocument)parentNode : parentNode.OwnerDocument;
            XmlNode recordsRootNode = document.CreateElement(NodeRecordsName);
            foreach (KeyValuePair<int, LanguageRecordList> pair in records)
            {
                XmlNode languageNode = document.CreateElement(NodeLanguageName);
                SetAttribute(languageNode, AttributeIdName, pair.Key);
                foreach (KeyValuePair<int, LanguageRecord> record in pair.Value)
                {
                    XmlNode recordNode = document.CreateElement(NodeRecordName);
                    SetAttribute(recordNode, AttributeIdName, record.Key);
                    // A null caption or description is saved as an empty element and loads back as
                    // an empty string. After a reload, that record therefore overrides the
                    // fallback text.
                    SetChildNode(recordNode, NodeCaptionName, record.Value.Caption, false);
                    SetChildNode(recordNode, NodeDescriptionName, record.Value.Description, false);
                    languageNode.AppendChild(recordNode);
                }
                recordsRootNode.AppendChild(languageNode);
            }
            parentNode.AppendChild(recordsRootNode);
        }

        /// <summary>
        /// Every language element must carry an id. Every record element inside it must carry an id
        /// and have both caption and description children. Any other element name throws. Records
        /// are merged through AddObjectLanguage, so a duplicate id keeps the last one.
        /// </summary>
        protected void LoadObjectLanguages(XmlNode parentNode)
        {
            if (parentNode == null)
                throw new ArgumentNullException();
            XmlNode recordsRootNode = parentNode[NodeRecordsName];
            if (recordsRootNode == null) return;
            foreach (XmlNode languageNode in recordsRootNode.ChildNodes)
            {
                if (!languageNode.Name.Equals(NodeLanguageName, StringComparison.InvariantCultureIgnoreCase))
                    throw new XmlException(string.Format(InvalidNode, languageNode.Name));
                int languageId = (int)GetAttributeValue(languageNode, AttributeIdName, typeof(int));
                foreach (XmlNode recordNode in languageNode.ChildNodes)
                {
                    if (!recordNode.Name.Equals(NodeRecordName, StringComparison.InvariantCultureIgnoreCase))
                        throw new XmlException(string.Format(InvalidNode, recordNode.Name));
                    int id = (int)GetAttributeValue(recordNode, AttributeIdName, typeof(int));
                    string caption = GetChildNodeValue(recordNode, NodeCaptionName);
                    string description = GetChildNodeValue(recordNode, NodeDescriptionName);
                    AddObjectLanguage(languageId, id, caption, description);
                }
            }
        }

        /// <summary>
        /// Writes the whole language table as the languages.xml entry. Exceptions go to
        /// OnXmlException.
        /// </summary>
        public void SaveObjectLanguages()
        {
            try
            {
                XmlDocument document = CreateEmptyXmlDocument();
                SaveObjectLanguages(document);
                SaveXmlDocument(document, LanguagesFileName);
            }
            catch (Exception ex)
            {
                OnXmlException(ex);
            }
        }

        /// <summary>
        /// Replaces the table with the saved records. Loads that resolve captions against the
        /// current language only see translations that are loaded before them.
        /// </summary>
        public void LoadObjectLanguages()
        {
            try
            {
                records.Clear();
                XmlDocument document = LoadXmlDocument(LanguagesFileName);
                if (document != null)
                    LoadObjectLanguages(document);
            }
            catch (Exception ex)
            {
                OnXmlException(ex);
            }
        }

        /// <summary>
        /// Copies one language's captions and descriptions into the caller's lists, overwriting
        /// matching keys. When doClear is true, the lists are emptied first. TryGetValue is used so
        /// that an unknown language is not created; such a language leaves the lists as they are
        /// after the optional clear.
        /// </summary>
        public void AppendObjectLanguages(int languageId, SortedList<int, string> captions, SortedList<int, string> descriptions, bool doClear)
        {
            if (doClear)
            {
                captions.Clear();
                descriptions.Clear();
            }
            LanguageRecordList languageRecords;
            if (this.records.TryGetValue(languageId, out languageRecords))
                foreach (KeyValuePair<int, LanguageRecord> pair in languageRecords)
                {
                    captions[pair.Key] = pair.Value.Caption;
                    descriptions[pair.Key] = pair.Value.Description;
                }
        }

        protected const string LanguagesFileName = "languages.xml";
        protected const string NodeRecordsName = "records";
        protected const string NodeLanguageName = "language";
        protected const string NodeRecordName = "record";

        /// <summary>
        /// Matches the signatures of GetObjectCaption and GetObjectDescription, which the Save
        /// helpers pass to SetChildNode to fetch default-language text.
        /// </summary>
        protected delegate string ObjectLanguageString(int languageId, int id, string defaultValue);

        #endregion
    }
}
