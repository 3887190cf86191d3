using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

namespace Evrivik.Classes
{
	/// <summary>Parameter with "Value" value.</summary>
	public class Parameter
	{
		private string name;
		/// <summary>
		/// Starts empty, so Value is null only if a caller assigns null.
		/// </summary>
		private string value = "";
		private byte[] data;

		public Parameter(string name)
		{
			this.name = name;
		}

		/// <summary>Parameter name.</summary>
		public string Name { get { return name; } }
		/// <summary>Parameter value.</summary>
		public string Value { get { return value; } set { this.value = value; } }
		/// <summary>Integer value.</summary>
		public long LongValue
		{
			get
			{
				// Text that does not parse as an integer reads as 0. This includes the empty
				// string and numbers outside the long range. The invariant culture keeps the
				// stored form independent of the machine's locale.
				try { return Int64.Parse(value, System.Globalization.CultureInfo.InvariantCulture); }
				catch { return 0; }
			}
			set
			{
				this.value = value.ToString("G", System.Globalization.CultureInfo.InvariantCulture);
			}
		}
		/// <summary>Floating point value.</summary>
		public double DoubleValue
		{
			get
			{
				// Unparsable text reads as 0. The invariant culture always uses '.', so "1.5"
				// written on one machine reads back the same on another.
				try { return Double.Parse(value, System.Globalization.CultureInfo.InvariantCulture); }
				catch { return 0; }
			}
			set
			{
				// Stores only the text form, so LongValue and DoubleValue share one string. A
				// value of 3 set through LongValue reads back as 3.0 through DoubleValue.
				this.value = value.ToString("G", System.Globalization.CultureInfo.InvariantCulture);
			}
		}

		/// <summary>Binary data.</summary>
		public byte[] Data
		{
			// Data is kept apart from Value, and setting one never clears the other. When Data is
			// non-null the XML writer saves only Data.
			get { return data; }
			set { data = value; }
		}
	}

	/// <summary>Settings section containing parameters.</summary>
	public class Section : IEnumerable
	{
		private string name;
		/// <summary>
		/// Keys use the default case-sensitive comparison, so "Port" and "port" are different
		/// parameters.
		/// </summary>
		private Dictionary<string, Parameter> parameters;

		public Section(string name)
		{
			this.name = name;
			this.parameters = new Dictionary<string, Parameter>();
		}

		/// <summary>Section name.</summary>
		public string Name { get { return name; } }

		/// <summary>Settings parameter.</summary>
		/// <param name="name">Parametr name.</param>
		/// <returns>Parameter object or null if parameter doesn't exists.</returns>
		public Parameter this[string name]
		{get{ return GetParameter(name, false);}}

		/// <summary>Erases all parameters in the section.</summary>
		public void Clear()
		{
			parameters.Clear();
		}

		/// <summary>Loads section's parameter names.</summary>
		/// <returns>Array of names for all parameters in the section.</returns>
		public string[] ReadParameters()
		{
			// Returns a copy, so callers may erase parameters while looping over the result.
			string[] names = new string[parameters.Keys.Count];
			parameters.Keys.CopyTo(names, 0);
			return names;
		}

		/// <summary>Erases parameter from the section.</summary>
		/// <param name="parameterName">Name of the parameter to be erased.</param>
		public bool EraseParameter(string parameterName)
		{
			// A null name yields false instead of the exception Dictionary.Remove would throw.
			if (parameterName != null) return parameters.Remove(parameterName);
			return false;
		}

		/// <summary>Gets section's parameter object.</summary>
		/// <param name="paramName">Parameter name.</param>
		/// <param name="createNew">If true new parameter object will be automatically created for specified parameter name when none found in this section.</param>
		/// <returns>Parameter object.</returns>
		internal Parameter GetParameter(string paramName, bool createNew)
		{
			Parameter param;
			// A null paramName throws ArgumentNullException from the dictionary.
			if (!parameters.TryGetValue(paramName, out param))
			{
				if (createNew)
				{
					param = new Parameter(paramName);
					parameters.Add(paramName, param);
				}
				else
					param = null;
			}
			return param;
		}

		System.Collections.IEnumerator IEnumerable.GetEnumerator()
		{
			// Yields Parameter objects, not names. Changing the section during enumeration throws
			// InvalidOperationException.
			foreach (string name in this.parameters.Keys)
				yield return this.parameters[name];
		}
	}

	/// <summary>CSettings collection.</summary>
	/// <example>
	/// CSettings collection is an object that stores boolean, integer, floating point and string parameters devided in sections.
	/// You can save all these paremeters in any file using SaveAs method.
	/// </example>
	public class Settings
	{
		/// <summary>Collection of settings sections.</summary>
		protected Dictionary<string, Section> sections;

		/// <summary>Constructs `empty` settings.</summary>
		/// <remarks>If you need to initialize CSettings with data you have to call one of the LoadFrom or LoadFromString methods.</remarks>
		public Settings()
		{
			// Section names are case-sensitive keys as well.
			sections = new Dictionary<string, Section>();
		}

		/// <summary>Settings section.</summary>
		/// <param name="name">Section name.</param>
		/// <returns>Section object for specified name or null if section doesn't exists.</returns>
		public Section this[string name]
		{get{ return GetSection(name, false);}}


		/// <summary>Erases all parameters in the object.</summary>
		public void Clear()
		{
			sections.Clear();
		}

		/// <summary>Checks if section already exists.</summary>
		/// <param name="sectionName">Section name.</param>
		/// <returns>True if section name is in the Settings collection, otherwise - false.</returns>
		public virtual bool SectionExists(string sectionName)
		{
			return sections.ContainsKey(sectionName);
		}

		/// <summary>Checks if parameter exists in the section.</summary>
		/// <param name="sectionName">Section name.</param>
		/// <param name="paramName">Parameter name.</param>
		/// <returns>True if the section holds the parameter, otherwise - false.</returns>
		public virtual bool ParameterExists(string sectionName, string paramName)
		{
			return GetParameter(sectionName, paramName, false) != null;
		}

		/// <summary>Erases section.</summary>
		/// <param name="sectionName">Section name.</param>
		public virtual void EraseSection(string sectionName)
		{
			sections.Remove(sectionName);
		}

		/// <summary>Erases parameter from specified section.</summary>
		/// <param name="sectionName">Section name.</param>
		/// <param name="parameterName">Name of the parameter to be erased.</param>
		public virtual bool EraseParameter(string sectionName, string parameterName)
		{
			// Looks the section up without creating it, so erasing from a missing section adds
			// nothing.
			Section section = this[sectionName];
			if (section != null) return section.EraseParameter(parameterName);
			return false;
		}

		/// <summary>Loads section names.</summary>
		/// <returns>Array of names for all sections in the collection.</returns>
		public virtual string[] ReadSections()
		{
			string[] names = new string[sections.Keys.Count];
			sections.Keys.CopyTo(names, 0);
			return names;
		}
		
		/// <summary>Gets integer parameter from section.</summary>
		/// <param name="sectionName">Section name.</param>
		/// <param name="paramName">Parameter name.</param>
		/// <param name="defaultValue">Default value.</param>
		/// <returns>Returns parameter value or default value if parameter can't be found.</returns>
		public int GetInteger(string sectionName, string paramName, int defaultValue)
		{
			// Narrows the long without a range check. Outside a checked context 4294967297 becomes
			// 1.
			return (int)GetLong(sectionName, paramName, defaultValue);
		}

		/// <summary>Gets integer parameter from section.</summary>
		/// <param name="sectionName">Section name.</param>
		/// <param name="paramName">Parameter name.</param>
		/// <returns>Returns parameter value or "0".</returns>
		public int GetInteger(string sectionName, string paramName)
		{
			return GetInteger(sectionName, paramName, 0);
		}

		/// <summary>Sets integer parameter from section.</summary>
		/// <param name="sectionName">Section name.</param>
		/// <param name="paramName">Parameter name.</param>
		/// <param name="value">Parameter value.</param>
		public void SetInteger(string sectionName, string paramName, int value)
		{
			SetLong(sectionName, paramName, value);
		}

		/// <summary>Gets integer parameter from section.</summary>
		/// <param name="sectionName">Section name.</param>
		/// <param name="paramName">Parameter name.</param>
		/// <param name="defaultValue">Default value.</param>
		/// <returns>Returns parameter value or default value if parameter can't be found.</returns>
		public long GetLong(string sectionName, string paramName, long defaultValue)
		{
			// A present but unparsable value gives 0, not defaultValue. The default applies only
			// when the section or parameter is missing.
			Parameter param = GetParameter(sectionName, paramName, false);
			if (param != null)
				return param.LongValue;
			else
				return defaultValue;
		}

		/// <summary>Gets integer parameter from section.</summary>
		/// <param name="sectionName">Section name.</param>
		/// <param name="paramName">Parameter name.</param>
		/// <returns>Returns parameter value or "0".</returns>
		public long GetLong(string sectionName, string paramName)
		{
			return GetLong(sectionName, paramName, 0);
		}

		/// <summary>Sets integer parameter from section.</summary>
		/// <param name="sectionName">Section name.</param>
		/// <param name="paramName">Parameter name.</param>
		/// <param name="value">Parameter value.</param>
		public virtual void SetLong(string sectionName, string paramName, long value)
		{
			// Creates the section and parameter when missing, so setters never fail on a new name.
			Parameter param = GetParameter(sectionName, paramName, true);
			param.LongValue = value;
		}

		/// <summary>Gets boolean parameter from section.</summary>
		/// <param name="sectionName">Section name.</param>
		/// <param name="paramName">Parameter name.</param>
		/// <returns>Returns parameter value or "false" if parameter can't be found.</returns>
		public bool GetBool(string sectionName, string paramName)
		{
			return GetBool(sectionName, paramName, false);
		}

		/// <summary>Gets boolean parameter from section.</summary>
		/// <param name="sectionName">Section name.</param>
		/// <param name="paramName">Parameter name.</param>
		/// <param name="defaultValue">Default value.</param>
		/// <returns>Returns parameter value or default value if parameter can't be found.</returns>
		public bool GetBool(string sectionName, string paramName, bool defaultValue)
		{
			// Stored as 1 or 0. Any stored number above 0 reads as true. Negatives and unparsable
			// text read as false, even when defaultValue is true.
			return (GetLong(sectionName, paramName, Convert.ToInt64(defaultValue)) > 0);
		}

		/// <summary>Sets boolean parameter from section.</summary>
		/// <param name="sectionName">Section name.</param>
		/// <param name="paramName">Parameter name.</param>
		/// <param name="value">Parameter value.</param>
		public void SetBool(string sectionName, string paramName, bool value)
		{
			SetLong(sectionName, paramName, Convert.ToInt64(value));
		}

		/// <summary>Gets floating point parameter from section.</summary>
		/// <param name="sectionName">Section name.</param>
		/// <param name="paramName">Parameter name.</param>
		/// <param name="defaultValue">Default value.</param>
		/// <returns>Returns parameter value or default value if parameter can't be found.</returns>
		public float GetFloat(string sectionName, string paramName, float defaultValue)
		{
			// The double is narrowed to float, so any precision beyond float is dropped.
			return (float)GetDouble(sectionName, paramName, defaultValue);
		}

		/// <summary>Gets floating point parameter from section.</summary>
		/// <param name="sectionName">Section name.</param>
		/// <param name="paramName">Parameter name.</param>
		/// <returns>Returns parameter value or "0".</returns>
		public float GetFloat(string sectionName, string paramName)
		{
			return GetFloat(sectionName, paramName,  0);
		}

		/// <summary>Sets floating point parameter from section.</summary>
		/// <param name="sectionName">Section name.</param>
		/// <param name="paramName">Parameter name.</param>
		/// <param name="value">Parameter value.</param>
		public void SetFloat(string sectionName, string paramName, float value)
		{
			SetDouble(sectionName, paramName, value);
		}

		/// <summary>Gets floating point parameter from section.</summary>
		/// <param name="sectionName">Section name.</param>
		/// <param name="paramName">Parameter name.</param>
		/// <param name="defaultValue">Default value.</param>
		/// <returns>Returns parameter value or default value if parameter can't be found.</returns>
		public double GetDouble(string sectionName, string paramName, double defaultValue)
		{
			// As with GetLong, unparsable text yields 0 rather than defaultValue.
			Parameter param = GetParameter(sectionName, paramName, false);
			if (param != null)
				return param.DoubleValue;
			else
				return defaultValue;
		}

		/// <summary>Gets floating point parameter from section.</summary>
		/// <param name="sectionName">Section name.</param>
		/// <param name="paramName">Parameter name.</param>
		/// <returns>Returns parameter value or "0".</returns>
		public double GetDouble(string sectionName, string paramName)
		{
			return GetDouble(sectionName, paramName, 0);
		}

		/// <summary>Sets floating point parameter from section.</summary>
		/// <param name="sectionName">Section name.</param>
		/// <param name="paramName">Parameter name.</param>
		/// <param name="value">Parameter value.</param>
		public virtual void SetDouble(string sectionName, string paramName, double value)
		{
			Parameter param = GetParameter(sectionName, paramName, true);
			param.DoubleValue = value;
		}

		/// <summary>Gets string parameter from section.</summary>
		/// <param name="sectionName">Section name.</param>
		/// <param name="paramName">Parameter name.</param>
		/// <param name="defaultValue">Default value.</param>
		/// <returns>Returns parameter value or defaultValue if parameter can't be found.</returns>
		public string GetString(string sectionName, string paramName, string defaultValue)
		{
			Parameter param = GetParameter(sectionName, paramName, false);
			if (param != null)
				return param.Value;
			else
				return defaultValue;
		}

		/// <summary>Gets string parameter from section.</summary>
		/// <param name="sectionName">Section name.</param>
		/// <param name="paramName">Parameter name.</param>
		/// <returns>Returns parameter value or empty string if parameter can't be found.</returns>
		public string GetString(string sectionName, string paramName)
		{
			return GetString(sectionName, paramName, string.Empty);
		}

		/// <summary>Sets string parameter from section.</summary>
		/// <param name="sectionName">Section name.</param>
		/// <param name="paramName">Parameter name.</param>
		/// <param name="value">Parameter value.</param>
		public virtual void SetString(string sectionName, string paramName, string value)
		{
			Parameter param = GetParameter(sectionName, paramName, true);
			param.Value = value;
		}

		/// <summary>Gets Guid parameter from section.</summary>
		/// <param name="sectionName">Section name.</param>
		/// <param name="paramName">Parameter name.</param>
		/// <param name="defaultValue">Default value.</param>
		/// <returns>Returns parameter value or defaultValue if parameter can't be found.</returns>
		public Guid GetGuid(string sectionName, string paramName, Guid defaultValue)
		{
			Parameter param = GetParameter(sectionName, paramName, false);
			if (param != null)
			{
				// Text that is not a valid Guid falls back to defaultValue, unlike the numeric
				// getters.
				try{return new Guid(param.Value);}
				catch{return defaultValue;}
			}
			else
				return defaultValue;
		}
		
		/// <summary>Sets Guid parameter from section.</summary>
		/// <param name="sectionName">Section name.</param>
		/// <param name="paramName">Parameter name.</param>
		/// <param name="value">Parameter value.</param>
		public virtual void SetGuid(string sectionName, string paramName, Guid value)
		{
			Parameter param = GetParameter(sectionName, paramName, true);
			// The default Guid format has hyphens, and the Guid(string) constructor reads it back.
			param.Value = value.ToString();
		}

		/// <summary>Gets blob parameter from section.</summary>
		/// <param name="sectionName">Section name.</param>
		/// <param name="paramName">Parameter name.</param>
		/// <param name="defaultValue">Default value.</param>
		/// <returns>Returns parameter value or defaultValue if parameter can't be found.</returns>
		public byte[] GetData(string sectionName, string paramName, byte[] defaultValue)
		{
			// A parameter created only through SetString has null Data, so this returns null
			// rather than defaultValue.
			Parameter param = GetParameter(sectionName, paramName, false);
			if (param != null)
				return param.Data;
			else
				return defaultValue;
		}

		/// <summary>Gets blob parameter from section.</summary>
		/// <param name="sectionName">Section name.</param>
		/// <param name="paramName">Parameter name.</param>
		/// <returns>Returns parameter value or null if parameter can't be found.</returns>
		public byte[] GetData(string sectionName, string paramName)
		{
			return GetData(sectionName, paramName, null);
		}
		
		/// <summary>Sets blob parameter from section.</summary>
		/// <param name="sectionName">Section name.</param>
		/// <param name="paramName">Parameter name.</param>
		/// <param name="value">Parameter value.</param>
		public virtual void SetData(string sectionName, string paramName, byte[] value)
		{
			Parameter param = GetParameter(sectionName, paramName, true);
			param.Data = value;
		}


		/// <summary>Gets section's object.</summary>
		/// <param name="sectionName">Section name.</param>
		/// <returns>Section object or null if section doesn't exists.</returns>
		private Section GetSection(string sectionName, bool createNew)
		{
			Section section;
			// A null sectionName throws ArgumentNullException from the dictionary.
			if (!sections.TryGetValue(sectionName, out section))
			{
				if (createNew)
				{
					section = new Section(sectionName);
					sections.Add(sectionName, section);
				}
				else
					section = null;
			}
			return section;
		}

		/// <summary>Gets section's parameter object.</summary>
		/// <param name="sectionName">Section name.</param>
		/// <param name="paramName">Parameter name.</param>
		/// <returns>Parameter object.</returns>
		private Parameter GetParameter(string sectionName, string paramName, bool createNew)
		{
			Section section = GetSection(sectionName, createNew);
			// With createNew false, a missing section gives null without a parameter lookup.
			return ((section != null) ? section.GetParameter(paramName, createNew) : null);
		}


		/// <summary>Creates XmlDocument object and fills it with settings data.</summary>
		/// <returns>XmlDocument object.</returns>
		protected XmlDocument CreateXmlDocument(bool createXmlDecl)
		{
			// Layout: a settings root holding section elements with a name attribute, each holding
			// param elements with a name attribute and the value as text. A param with Data gets
			// type="binary" and Base64 text. Elements follow dictionary enumeration order, and
			// empty sections are still written.
			XmlDocument doc = new XmlDocument();
			
			/* XML declaration */
			if (createXmlDecl)
				doc.AppendChild(doc.CreateXmlDeclaration("1.0", "utf-8", string.Empty));

			/* Write settings tag */
			XmlNode node = doc.CreateElement("settings");
			doc.AppendChild(node);

			foreach (string sectionName in ReadSections())
			{
				Section section = this[sectionName];
				if (section != null)
				{
					/* Create section tag */
					XmlNode secNode = doc.CreateElement("section");
					XmlAttribute attr = doc.CreateAttribute("name");
					attr.Value = section.Name;
					secNode.Attributes.Append(attr);

					foreach (string paramName in section.ReadParameters())
					{
						Parameter param = section[paramName];
						if (param != null)
						{
							XmlNode prmNode = doc.CreateElement("param");
							XmlText prmText = doc.CreateTextNode(string.Empty);
							
							attr = doc.CreateAttribute("name");
							attr.Value = param.Name;
							prmNode.Attributes.Append(attr);

							// Binary wins: Value is not written for a parameter that has Data.
							if (param.Data != null)
							{
								attr = doc.CreateAttribute("type");
								attr.Value = "binary";
								prmNode.Attributes.Append(attr);
								prmText.Value = Convert.ToBase64String(param.Data);
							}
							else
							{
								prmText.Value = param.Value;
							}

							prmNode.AppendChild(prmText);

							/* Save parameter */
							secNode.AppendChild(prmNode);
						}
					}

					/* Save section */
					node.AppendChild(secNode);
				}
			}

			return doc;
		}

		/// <summary>Saves all parameters to file.</summary>
		/// <param name="filename">File name to save settings to.</param>
		public void SaveAs(string filename)
		{
			// Only the file form gets a UTF-8 declaration; SaveAsString omits it.
			XmlDocument doc = CreateXmlDocument(true);
			doc.Save(filename);
		}

		/// <summary>Creates XML document with parameters data and returns XML string.</summary>
		/// <returns>XML string.</returns>
		public string SaveAsString()
		{
			XmlDocument doc = CreateXmlDocument(false);
			StringWriter sw = new StringWriter();
			doc.Save(sw);
			return sw.ToString();
		}


		/// <summary>Loads settings data from XmlDocument.</summary>
		protected void ParseXmlDocument(XmlDocument document)
		{
			// Loading replaces everything already held, so nothing is merged.
			Clear();

			XmlNode node = document["settings"];

			// Children of the root count as sections by their name attribute alone. The element
			// name is not checked, and children without a name attribute are skipped.
			for (XmlNode secNode = node.FirstChild; secNode != null; secNode = secNode.NextSibling)
			{
				XmlAttribute attr = (secNode.Attributes != null) ? secNode.Attributes["name"] : null;
				if (attr != null)
				{
					string secName = attr.Value;

					for (XmlNode prmNode = secNode.FirstChild; prmNode != null; prmNode = prmNode.NextSibling)
					{
						attr = (prmNode.Attributes != null) ? prmNode.Attributes["name"] : null;
						if (attr != null)
						{
							string paramName = attr.Value;
							string paramValue = prmNode.InnerText;
							// Only the exact text "binary" marks Base64 data, and invalid Base64
							// throws FormatException. A repeated parameter name overwrites the
							// earlier value, and repeated sections merge.
							XmlAttribute typeAttr = prmNode.Attributes["type"];
							if (typeAttr != null && typeAttr.Value == "binary")
							{
								SetData(secName, paramName, Convert.FromBase64String(paramValue));
							}
							else
							{
								SetString(secName, paramName, paramValue);
							}
						}
					}
				}
			}
		}

		/// <summary>Loads settings data from file.</summary>
		/// <param name="filename">File name to load data from.</param>
		public void LoadFrom(string filename)
		{
			XmlDocument document = new XmlDocument();
			// With no resolver, external DTDs and entities are not fetched during the load.
			document.XmlResolver = null;
			try
			{
				// Only IO failures, such as a missing file or folder, are ignored, and they leave
				// the current settings untouched. Malformed XML throws XmlException.
				document.Load(filename);
			}
			catch(System.IO.IOException)
			{
				return;
			}
			ParseXmlDocument(document);
		}

		/// <summary>Loads settings data from string.</summary>
		/// <param name="xmldata">String containing XML document with settings data.</param>
		public void LoadFromString(string xmldata)
		{
			// Drops any text before the first '<', so "OK <settings>..." becomes "<settings>...".
			// With no '<' at all the string is parsed as is and fails.
			int idx = xmldata.IndexOf('<');
			if (idx > 0)
			{
				xmldata = xmldata.Substring(idx);
			}

			XmlDocument document = new XmlDocument();
			document.XmlResolver = null;
			try
			{
				document.LoadXml(xmldata);
			}
			catch
			{
				// Any parse error is ignored and leaves the current settings unchanged.
				return;
			}
			ParseXmlDocument(document);
		}
	}

	public class XmlSettings : Settings
	{
		private string filename;

		/// <summary>
		/// With the empty name nothing is loaded until FileName is set.
		/// </summary>
		public XmlSettings()
			: this(string.Empty)
		{
		}

		public XmlSettings(string filename)
		{
			this.FileName = filename;
		}

		public string FileName
		{
			get
			{
				return filename;
			}

			set
			{
				// Assigning a non-empty name loads that file at once. A null or empty name is only
				// stored.
				filename = value;
				if (IsValid)
				{
					this.Load();
				}
			}
		}

		public bool IsValid
		{
			get { return this.FileName != null && this.FileName != string.Empty; }
		}

		public void Load()
		{
			// Throws for a null or empty name instead of passing it to the XML loader.
			if (!this.IsValid) throw new InvalidOperationException("Invalid filename");

			this.LoadFrom(this.FileName);
		}

		public void Save()
		{
			if (!this.IsValid) throw new InvalidOperationException("Invalid filename");

			this.SaveAs(this.FileName);
		}
	}
}
