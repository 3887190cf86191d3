/*
 * Keeps a registry of device information records keyed by name, the rules that map device SUIDs
 * onto them, software version mappings and localized system setting keys, all filled from a
 * Devices.xml entry read out of a password-protected zip archive. LoadFromFile drives the parse:
 * it optionally calls Clear, then walks the top-level elements and fills the name dictionary, the
 * ordered relation list, the SW mapping list and the system setting dictionary. CreateDeviceType
 * later scans the relations in file order and pairs the first matching caption and image with the
 * named record, or with the default record. Count, Names, Add, Get, Remove and Clear go through a
 * ReaderWriterLock: readers share it, and Add, Remove and Clear hold it exclusively.
 */
using System;
using System.IO;
using System.Xml;
using System.Text;
using System.Threading;
using System.Collections.Generic;
using Evrivik.Classes;
using Enum = System.Enum;

namespace Evrivik.Devices
{
    public class DeviceInformationManager
    {
        /// <summary>
        /// Held as reader by Count, Names and Get and as writer by Add, Remove and Clear; Clear
        /// also empties the relations and system setting keys while holding it.
        /// </summary>
        private ReaderWriterLock rwlock = new ReaderWriterLock();
        /// <summary>
        /// Records keyed by their Name. Add overwrites a record with the same name, but the XML
        /// loader inserts with Dictionary.Add and so throws ArgumentException on a name repeated in
        /// the file or already present when loading without clearing.
        /// </summary>
        private Dictionary<string, DeviceInformation> list = new Dictionary<string, DeviceInformation>();
        /// <summary>
        /// Mask rules in the order they were read. The order matters because CreateDeviceType
        /// returns on the first mask that matches.
        /// </summary>
        private List<DeviceInformationRelation> relations = new List<DeviceInformationRelation>();
        /// <summary>
        /// Returned by CreateDeviceType for SUIDs that match no rule and for rules whose
        /// information name is not in the dictionary.
        /// </summary>
        private DeviceInformation defaultInformation = DeviceInformation.Default;
        private List<SWMappingElement> SW_mappingList = new List<SWMappingElement>();

        /// <summary>
        /// EVRIVIK SW mapping for supported EVRIVIK version from SW version.
        /// </summary>
        public List<SWMappingElement> SwMappingElement
        {
            // Returns the list itself rather than a copy, so entries added or removed by callers
            // are seen by this manager too.
            get { return SW_mappingList; }
        }

        public DeviceInformationManager() : this(DeviceInformation.Default)
        {
        }

        public DeviceInformationManager(DeviceInformation Default)
        {
            // Stored as given, with no null check; it becomes the fallback for every
            // CreateDeviceType call.
            this.defaultInformation = Default;
        }
        
        public int Count
        {
            get
            {
                this.rwlock.AcquireReaderLock(Timeout.Infinite);
                try
                {
                    return this.list.Count;
                }
                finally
                {
                    this.rwlock.ReleaseReaderLock();
                }
            }
        }

        public string[] Names 
        {
            get
            {
                this.rwlock.AcquireReaderLock(Timeout.Infinite);
                try
                {
                    // Copies the keys into a new array under the read lock, so the caller can
                    // iterate this snapshot after the lock is released without seeing later Add or
                    // Remove calls.
                    string[] ret = new string[this.list.Count];
                    this.list.Keys.CopyTo(ret, 0);
                    return ret;
                }
                finally
                {
                    this.rwlock.ReleaseReaderLock();
                }
            }
        }

        public DeviceInformation DefaultInformation
        {
            get
            {
                return this.defaultInformation;
            }
        }

        public void Add(DeviceInformation information)
        {
            if (information == null)
            {
                throw new ArgumentNullException("Parameter information is null !");
            }

            this.rwlock.AcquireWriterLock(Timeout.Infinite);
            try
            {
                // The indexer assignment inserts or overwrites, so adding a record whose name
                // already exists replaces the old one instead of throwing.
                this.list[information.Name] = information;
            }
            finally
            {
                this.rwlock.ReleaseWriterLock();
            }
        }

        /// <summary>
        /// Gets information associated with specified name.
        /// </summary>
        /// <param name="name">Name of information.</param>
        /// <returns>Returns DeviceInformation object, null if information is not found.</returns>
        public DeviceInformation Get(string name)
        {
            this.rwlock.AcquireReaderLock(Timeout.Infinite);
            DeviceInformation ret;
            try
            {
                // TryGetValue leaves ret null when the name is absent, and that null is what the
                // method returns; a null name makes the dictionary throw ArgumentNullException.
                this.list.TryGetValue(name, out ret);
            }
            finally
            {
                this.rwlock.ReleaseReaderLock();
            }
            return ret;
        }

        /// <summary>
        /// Removes information associated with specified name.
        /// </summary>
        /// <param name="name">Name of information.</param>
        public void Remove(string name)
        {
            this.rwlock.AcquireWriterLock(Timeout.Infinite);
            try
            {
                // Removing a name that is not present does nothing.
                this.list.Remove(name);
            }
            finally
            {
                this.rwlock.ReleaseWriterLock();
            }
        }

        /// <summary>
        /// Clears information, relations and system setting keys.
        /// </summary>
        public void Clear()
        {
            this.rwlock.AcquireWriterLock(Timeout.Infinite);
            try
            {
                this.list.Clear();
                this.relations.Clear();
                this.mSystemSettingKeys.Clear();
            }
            finally
            {
                this.rwlock.ReleaseWriterLock();
            }
        }

        public DeviceType CreateDeviceType(SUID suid)
        {
            if (suid == null)
            {
                // Without a SUID the type gets an empty caption, no image and the default record.
                return new DeviceType(string.Empty, null, this.DefaultInformation);
            }

            // Device type in format 0xAAAABBCCDDEE
            string type = suid.ToString();

            // Find available type
            foreach(DeviceInformationRelation relation in this.relations)
            {
                // Each relation's mask is checked in file order and the first match wins, so a
                // later, more specific mask never overrides an earlier broader one.
                if (suid.CheckMask(relation.SUIDMask))
                {
                    DeviceInformation information;
                    // A relation naming an unknown record still supplies its caption and image,
                    // only paired with the default record.
                    if (!this.list.TryGetValue(relation.InformationName, out information))
                    {
                        // Associated information is not found
                        information = this.DefaultInformation;
                    }

                    // Return desired type
                    return new DeviceType(relation.Caption, relation.ImageName, information);
                }
            }

            // Create device type
            return new DeviceType(type, null, this.DefaultInformation);
        }

        /// <summary>
        /// Load data from file.
        /// </summary>
        /// <param name="filename">Load data from specified file.</param>
        public void LoadFromFile(string filename, string systemSettingId)
        {
            // Always clears the existing records, relations and system setting keys before
            // loading.
            LoadFromFile(filename, true, systemSettingId);
        }

        /// <summary>
        /// Load data from file.
        /// </summary>
        /// <param name="filename">Load data from specified file.</param>
        /// <param name="clear">Clear existing DeviceInformation.</param>
        public void LoadFromFile(string filename, bool clear, string systemSettingId)
        {
            if (filename == null)
            {
                throw new ArgumentNullException("Parameter filename cannot be null !");
            }

            // Starts as an empty document, so when the archive has no Devices.xml entry there is
            // no Devices element and the method returns after the optional Clear.
            XmlDocument mdoc = new XmlDocument();

            // Open file using zip archive
            // select entry
            using (Ionic.Zip.ZipFile zip = Ionic.Zip.ZipFile.Read(filename))
            {
                // Only this one entry of the archive is read; any other entries are ignored.
                Ionic.Zip.ZipEntry entry = zip["Devices.xml"];
                if (entry != null)
                {
					// Load entry to memory
                    using (MemoryStream instream = new MemoryStream())
                    {
                        // Extraxt @InStream from encrypted archive 
                        entry.Password = "<zip-password>";
                        // The entry is decompressed into memory with the password set on the line
                        // above, and the stream must be rewound before parsing because extraction
                        // leaves its position at the end.
                        entry.Extract(instream);
						
						// Load entry
                        instream.Position = 0;
                        mdoc = new XmlDocument();
                        // With no resolver, the parser does not fetch external DTDs or entities
                        // that the document refers to.
                        mdoc.XmlResolver = null;
                        mdoc.Load(instream);
                    }
                }
            }

            // Clearing comes after the archive was read, so a file that cannot be opened or
            // extracted leaves the current data in place; it comes before the XML content is
            // checked, so a file with no Devices element leaves the data empty.
            if (clear == true)
            {
                this.Clear();
            }

            // Only a root element named exactly Devices is parsed, because this indexer matches
            // names with case, unlike the comparisons of child names below.
            XmlNode node = mdoc["Devices"];
            if (node == null)
            {
                return;
            }

            // Parse nodes
            for (XmlNode element = node.FirstChild; element != null; element = element.NextSibling)
            {
                // Top-level element names are compared ignoring case, and elements with any other
                // name are skipped.
                if (element.Name.Equals("DeviceInformation", StringComparison.InvariantCultureIgnoreCase))
                {
                    // Each record starts with no functions and is filled from its child nodes
                    // before it is added to the dictionary.
                    DeviceInformation information = new DeviceInformation(new DeviceFunction[] { });
                    XmlAttribute attribute;

                    // Get name
                    attribute = element.Attributes["name"];
                    if (attribute != null)
                    {
                        information.Name = attribute.Value;
                    }
                    else
                    {
                        // A record without a name aborts the whole load; records and relations
                        // already added during this call stay in place.
                        throw new DeviceInformationException("Missing name attribute for DeviceInformation node.");
                    }

                    // Go through child nodes
                    for (System.Xml.XmlNode child = element.FirstChild; child != null; child = child.NextSibling)
                    {
                        if (child.Name.Equals("SupportedFunctions", StringComparison.InvariantCultureIgnoreCase))
                        {
                            // Go through supported function
                            for (XmlNode function = child.FirstChild; function != null; function = function.NextSibling)
                            {
                                try
                                {
                                    // Every child node of SupportedFunctions is parsed as a
                                    // DeviceFunction name, ignoring case; a name that is not a
                                    // member raises ArgumentException, which is reported below as
                                    // an unknown node.
                                    DeviceFunction func = (DeviceFunction)Enum.Parse(typeof(DeviceFunction), function.Name, true);
                                    information[func] = true;

                                    List<string> drives;
                                    // Only the two file system functions carry Drive children;
                                    // each Drive name is appended to the record's internal or
                                    // external drive list, and other child names are skipped.
                                    if (func == DeviceFunction.FileSystemInternal)
                                    {
                                        drives = information.InternalDrives;
                                    }
                                    else if (func == DeviceFunction.FileSystemExternal)
                                    {
                                        drives = information.ExternalDrives;
                                    }
                                    else
                                    {
                                        drives = null;
                                    }

                                    // Go through supported drives
                                    if (drives != null)
                                    {
                                        for (XmlNode drive = function.FirstChild; drive != null; drive = drive.NextSibling)
                                        {
                                            if (drive.Name.Equals("Drive", StringComparison.InvariantCultureIgnoreCase))
                                            {
                                                attribute = drive.Attributes["name"];
                                                if (attribute != null)
                                                {
                                                    drives.Add(attribute.Value);
                                                }
                                                else
                                                {
                                                    // DeviceInformationException is not an
                                                    // ArgumentException, so this error passes through
                                                    // the catch clauses below unchanged instead of being
                                                    // reported as an unknown node.
                                                    throw new DeviceInformationException("Missing name attribute for Drive node.");
                                                }
                                            }
                                        }
                                    }
                                }
                                catch (ArgumentException)
                                {
                                    throw new DeviceInformationException(string.Format("Unknown node name \"{0}\".", function.Name));
                                }
                                catch (Exception)
                                {
                                    throw;
                                }
                            }
                        }
                        else if (child.Name.Equals("Actions", StringComparison.InvariantCultureIgnoreCase))
                        {
                            for (XmlNode action = child.FirstChild; action != null; action = action.NextSibling)
                            {
                                // Children of Actions other than Action elements are skipped.
                                if (action.Name.Equals("Action", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    try
                                    {
                                        DeviceActionMode mode;
                                        attribute = action.Attributes["Mode"];
                                        if (attribute != null)
                                        {
                                            // Unlike function names, Mode and Type values are
                                            // matched with case; Mode is optional and falls back
                                            // to Read.
                                            mode = (DeviceActionMode)Enum.Parse(typeof(DeviceActionMode), attribute.Value);
                                        }
                                        else
                                        {
                                            mode = DeviceActionMode.Read;
                                        }

                                        DeviceActionType type;
                                        attribute = action.Attributes["Type"];
                                        if (attribute != null)
                                        {
                                            type = (DeviceActionType)Enum.Parse(typeof(DeviceActionType), attribute.Value);
                                        }
                                        else
                                        {
                                            // Type has no default, so an Action without it stops
                                            // the load.
                                            throw new DeviceInformationException("Missing action type attribute");
                                        }

                                        DeviceAction deviceAction = new DeviceAction(mode, type);
                                        information.Actions.Add(deviceAction);
                                    }
                                    catch (DeviceInformationException)
                                    {
                                        throw;
                                    }
                                    catch (Exception e)
                                    {
                                        // Any other failure here, such as a Mode or Type value
                                        // that is not an enum member, is wrapped with the file
                                        // name and the original exception as inner exception.
                                        throw new DeviceInformationException(string.Format("Error parsing file {0}", filename), e);
                                    }
                                }
                            }
                        }
                    }

                    // Add information to list of available information
                    this.list.Add(information.Name, information);
                }
                else if (element.Name.Equals("SUIDMappings", StringComparison.InvariantCultureIgnoreCase))
                {
                    // Parse relations
                    for (XmlNode mapping = element.FirstChild; mapping != null; mapping = mapping.NextSibling)
                    {
                        // Every child node of SUIDMappings becomes a relation; its node name
                        // chooses the mask layout: suid2, suid3, or the five-part layout for any
                        // other name.
                        bool suid2 = "suid2".Equals(mapping.Name, StringComparison.InvariantCultureIgnoreCase);
                        bool suid3 = "suid3".Equals(mapping.Name, StringComparison.InvariantCultureIgnoreCase);

                        // The mask is the concatenation of one component per attribute, each made
                        // by SUID.GetMaskComponent with the maximum length of its field, so the
                        // order of the Append calls fixes where each field sits in the mask.
                        StringBuilder mask = new StringBuilder();
                        if (suid2)
                        {
                            mask.Append(this.GetMaskElement(mapping, "product", SUID.MaxProductLength));
                            mask.Append(this.GetMaskElement(mapping, "series", SUID.MaxSeriesLength));
                            mask.Append(this.GetMaskElement(mapping, "order", SUID.MaxOrderLength));
                            mask.Append(this.GetMaskElement(mapping, "hardware", SUID.MaxHardwareLength));
                        }
						else if (suid3)
						{
							mask.Append(this.GetMaskElement(mapping, "product", SUID.MaxProductLength));
							// A literal two-character 00 is placed between the product and order
							// number components in this layout.
							mask.Append("00");
							mask.Append(this.GetMaskElement(mapping, "ordernumber", SUID.MaxOrderNumberLength));
						}
                        else
                        {
                            mask.Append(this.GetMaskElement(mapping, "product", SUID.MaxProductLength));
                            mask.Append(this.GetMaskElement(mapping, "subtype", SUID.MaxSubTypeLength));
                            mask.Append(this.GetMaskElement(mapping, "major", SUID.MaxMajorLength));
                            mask.Append(this.GetMaskElement(mapping, "minor", SUID.MaxMinorLength));
                            mask.Append(this.GetMaskElement(mapping, "release", SUID.MaxReleaseLength));
                        }

                        DeviceInformationRelation relation = new DeviceInformationRelation();
                        XmlAttribute attribute;

                        // Device caption
                        // Caption is essential
                        attribute = mapping.Attributes["caption"];
                        if (attribute != null)
                        {
                            relation.Caption = attribute.Value;
                        }
                        else
                        {
                            // caption and deviceinformation are required on every mapping and
                            // either one missing aborts the load; image is optional and stays null
                            // when absent.
                            throw new DeviceInformationException("Missing caption attribute for SUIDMappings node.");
                        }

                        // Information
                        // Information name is essential
                        attribute = mapping.Attributes["deviceinformation"];
                        if (attribute != null)
                        {
                            relation.InformationName = attribute.Value;
                        }
                        else
                        {
                            throw new DeviceInformationException("Missing deviceinformation attribute for SUIDMappgins node.");
                        }

                        // Image name
                        attribute = mapping.Attributes["image"];
                        if (attribute != null)
                        {
                            relation.ImageName = attribute.Value;
                        }

                        // Mask
                        relation.SUIDMask = mask.ToString();

                        // Add relation
                        this.relations.Add(relation);
                    }
                }
                else if (element.Name.Equals("SWMappings", StringComparison.InvariantCultureIgnoreCase))
                {
                    // EVRIVIK SW mapping for supported EVRIVIK version from SW version.
                    for (XmlNode mapping = element.FirstChild; mapping != null; mapping = mapping.NextSibling)
                    {
                        // Any child name other than suid2 is recorded as Type_SUID, suid3
                        // included.
                        bool suid2 = (mapping.Name != null) && mapping.Name.Equals("suid2", StringComparison.InvariantCultureIgnoreCase);
                        SWMappingElement sw_element = new SWMappingElement();
                        sw_element.suidType =  suid2 ? SWMappingElement.Type_SUID2 : SWMappingElement.Type_SUID ;
                        
                        XmlAttribute attribute;

                        attribute = mapping.Attributes["EVRIVIK"];
                        if (attribute != null)
                        {
                            sw_element.EVRIVIK = attribute.Value;
                        }
                        else
                        {
                            // A missing attribute is stored as the string "0" rather than null, so
                            // consumers never see null in EVRIVIK or SW.
                            sw_element.EVRIVIK = "0";
                        }

                        attribute = mapping.Attributes["SW"];
                        if (attribute != null )
                        {
                            sw_element.SW = attribute.Value;
                        }
                        else
                        {
                            sw_element.SW = "0";
                        }

                        // Add SWMapping to SWMapping list
                        this.SW_mappingList.Add(sw_element);
                    }
                }
                // Support for system settings
                else if (element.Name.Equals("SystemSettings", StringComparison.InvariantCultureIgnoreCase))
                {
                    // Which keys are loaded depends on the caller's id, so the same file can give
                    // different key values for different products.
                    ParseSystemSettings(element, systemSettingId);
                }

            }

            return;
        }

        // Parse all system settings tags
        private void ParseSystemSettings(XmlNode nodeSystemSettings, string systemSettingId)
        {
            // Load key-value pairs for the default system setting
            for (XmlNode child = nodeSystemSettings.FirstChild; child != null; child = child.NextSibling)
            {
                // Default keys are added without replacing and the matching product keys with
                // replacing, so product values win whichever of the two sections comes first in
                // the file.
                if (child.Name.Equals("DefaultSystemSetting", StringComparison.InvariantCultureIgnoreCase))
                {
                    // Don't allow replace key string value provided by product family section
                    ParseSystemSetting(child, false);
                }
                // Load key-value pairs from the system setting associated with product
                else if (child.Name.Equals("SystemSetting", StringComparison.InvariantCultureIgnoreCase) && systemSettingId != null)
                {
                    // The Id attribute must equal systemSettingId exactly, including case; with a
                    // null id no SystemSetting section is read.
                    XmlAttribute attribute = child.Attributes["Id"];
                    if (attribute != null && string.Equals(attribute.Value, systemSettingId))
                    {
                        // Allow replace key string value provided by product family section
                        ParseSystemSetting(child, true);
                    }
                }
            }
        }

        // Parse all key-value pairs in a system setting tag
        private void ParseSystemSetting(XmlNode nodeSystemSetting, bool replaceExisting)
        {
            // Only Key children with a Name attribute count; the value is the element's whole
            // inner text, and Language, when present, chooses the culture it is stored under.
            for (XmlNode child = nodeSystemSetting.FirstChild; child != null; child = child.NextSibling)
            {
                if (child.Name.Equals("Key", StringComparison.InvariantCultureIgnoreCase))
                {
                    XmlAttribute attribute = null;

                    attribute = child.Attributes["Name"];

                    if (attribute != null)
                    {
                        string KeyName = attribute.Value;
                        string KeyValue = child.InnerText;
                        string KeyCulture = null;

                        attribute = child.Attributes["Language"];
                        if (attribute != null)
                        {
                            KeyCulture = attribute.Value;
                        }

                        AddSystemSettingKey(KeyName, KeyValue, KeyCulture, replaceExisting);
                    }
                }
            }
        }

        // Relation between SUID mask and device information
        private class DeviceInformationRelation
        {
            public string Caption = string.Empty;
            public string InformationName = string.Empty;
            /// <summary>
            /// Stays null when the mapping has no image attribute and is handed to DeviceType as
            /// is.
            /// </summary>
            public string ImageName = null;
            public string SUIDMask = string.Empty;
        }

        /// <summary>
        /// A missing node or attribute is passed on as a null value, leaving SUID.GetMaskComponent
        /// to decide what an absent field contributes to the mask at the given width.
        /// </summary>
        private string GetMaskElement(XmlNode node, string attribute, int maxlength)
        {
            if (node == null)
            {
                return SUID.GetMaskComponent(null, maxlength);
            } 
            XmlAttribute xmlAttribute = node.Attributes[attribute];
            if (xmlAttribute == null)
            {
                return SUID.GetMaskComponent(null, maxlength);
            }
            return SUID.GetMaskComponent(xmlAttribute.Value, maxlength);
        }

        // Dictionary with all system setting keys
        // Data format: [Key name] = ([LCID] = [Value])
        private readonly SortedDictionary<string, SortedDictionary<int, string>> mSystemSettingKeys = new SortedDictionary<string, SortedDictionary<int, string>>();

        public string GetSystemSettingKeyValue(string KeyName)
        {
            // Uses the current UI culture as the starting point of the lookup.
            return GetSystemSettingKeyValue(KeyName, null);
        }

        public string GetSystemSettingKeyValue(string KeyName, System.Globalization.CultureInfo Culture)
        {
            // get dictionary with all localizations
            SortedDictionary<int, string> KeyLocalizations = null;

            // An unknown key name returns null before any culture is considered.
            if (!mSystemSettingKeys.TryGetValue(KeyName, out KeyLocalizations))
            {
                return null;
            }
            
            if (Culture == null)
            {
                Culture = System.Globalization.CultureInfo.CurrentUICulture;
            }

            string KeyValue = null;

            KeyLocalizations.TryGetValue(Culture.LCID, out KeyValue);

            // Falls back through parent cultures until a value is found or the invariant culture
            // has been tried; for example, a request for de-AT checks de-AT, then de, then the
            // invariant entry that keys without a Language are stored under.
            while (KeyValue == null && Culture.LCID != System.Globalization.CultureInfo.InvariantCulture.LCID)
            {
                // Get parent culture, if KeyValue is not found for specified culture
                Culture = Culture.Parent;

                KeyLocalizations.TryGetValue(Culture.LCID, out KeyValue);
            }

            // Null means no value exists for the requested culture, any of its parents, or the
            // invariant culture.
            return KeyValue;
        }

        private void AddSystemSettingKey(string KeyName, string KeyValue, string KeyCulture, bool ReplaceExisting)
        {
            // get dictionary with all localizations
            SortedDictionary<int, string> KeyLocalizations = null;

            // The key name is registered before its culture is resolved, so a new key whose
            // Language cannot be resolved stays registered with no values, and lookups for it
            // return null.
            if (!mSystemSettingKeys.TryGetValue(KeyName, out KeyLocalizations))
            {
                KeyLocalizations = new SortedDictionary<int, string>();
                mSystemSettingKeys.Add(KeyName, KeyLocalizations);
            }

            // get LCID
            int LCID;

            if (KeyCulture == null)
            {
                LCID = System.Globalization.CultureInfo.InvariantCulture.LCID;
            }
            else
            {
                System.Globalization.CultureInfo cul;
                try
                {
                    // An unknown culture name makes GetCultureInfo throw CultureNotFoundException,
                    // which is an ArgumentException, and the value is dropped without an error.
                    cul = System.Globalization.CultureInfo.GetCultureInfo(KeyCulture);
                }
                catch (ArgumentException)
                {
                    return;
                }
                if (cul != null)
                {
                    LCID = cul.LCID;
                }
                else
                {
                    return;
                }
            }

            // set key value in dictionary
            if (ReplaceExisting)
            {
                // Product values overwrite; default values only fill cultures not set yet, so
                // within the default section the first value for a culture is kept and later
                // duplicates are ignored, while in the product section the last one wins.
                KeyLocalizations[LCID] = KeyValue;
            }
            else
            {
                if (!KeyLocalizations.ContainsKey(LCID))
                {
                    KeyLocalizations[LCID] = KeyValue;
                }
            }
        }
    }

    /// <summary>
    /// One SWMappings child as LoadFromFile fills it: the SUID flavour taken from the node name and
    /// the EVRIVIK and SW attribute strings.
    /// </summary>
    public class SWMappingElement
    {
        public const int Type_SUID = 0;
        public const int Type_SUID2 = 1;

        public int suidType;
        public string EVRIVIK = string.Empty;
        public string SW = string.Empty;
    }

    public class DeviceType
    {
        private string imageName;
        private DeviceInformation information;
        private string caption = string.Empty;

        /// <summary>
        /// Internal, so code outside this assembly gets device types only from CreateDeviceType.
        /// </summary>
        internal DeviceType(string caption, string imageName, DeviceInformation information)
        {
            this.caption = caption;
            this.imageName = imageName;
            this.information = information;
        }

        public string Caption
        {
            get { return this.caption; }
        }

        public string ImageName
        {
            get { return this.imageName; }
        }

        public DeviceInformation Information
        {
            get { return this.information; }
        }
    }

    /// <summary>
    /// Derives from XmlException, so a handler for XmlException catches these load errors as well
    /// as the XmlException that XmlDocument.Load raises for malformed XML.
    /// </summary>
    public class DeviceInformationException : XmlException
    {
        public DeviceInformationException()
            : base()
        { 
        }

        public DeviceInformationException(string message)
            : base(message)
        { 
        }

        public DeviceInformationException(string message, Exception innerException)
            : base(message, innerException)
        { 
        }
    }
}
