/*
 * Keeps a catalog of ".templx" zip archives found in registered directories, holding one flat list
 * and one list per template type. AddDirectory remembers each directory with its tag and reads
 * only the Information.xml entry of every archive. Refresh rebuilds both lists from the remembered
 * directories. The static Load and Save methods read and write a complete archive: Template.xml,
 * Information.xml and images stored under "images/".
 */
namespace Evrivik.Config5.Templates
{
	using Ionic.Zip;
	using Ionic.Zlib;
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Drawing;
	using System.Drawing.Imaging;
	using System.IO;
	using System.Xml;

	public class ConfigurationTemplatesManager : IEnumerable<ConfigurationTemplateListInformation>, IEnumerable
	{
		public const string FileExtension = ".templx";
		/// <summary>
		/// Stops AddDirectory from writing to the directories dictionary while Refresh is
		/// enumerating it.
		/// </summary>
		private bool refreshing = false;
		/// <summary>
		/// Maps a directory path to the tag given to its entries; the tag may be null.
		/// </summary>
		private Dictionary<string, object> directories = new Dictionary<string, object>();
		private List<ConfigurationTemplateListInformation> list = new List<ConfigurationTemplateListInformation>();
		private Dictionary<ConfigurationTemplateListType, List<ConfigurationTemplateListInformation>> typeList = new Dictionary<ConfigurationTemplateListType, List<ConfigurationTemplateListInformation>>();

		public ConfigurationTemplatesManager()
		{
			this.Clear();
		}

		public void Clear()
		{
			this.ClearLists();
			this.directories.Clear();
		}

		protected void ClearLists()
		{
			this.list.Clear();
			this.typeList.Clear();
			// Rebuilds one empty list for each enum value, so GetList finds a list for every
			// defined type.
			Array values = Enum.GetValues(typeof(ConfigurationTemplateListType));
			if (values != null)
			{
				foreach (object listType in values)
				{
					this.typeList[(ConfigurationTemplateListType) listType] = new List<ConfigurationTemplateListInformation>();
				}
			}
		}

		protected void AddFile(string filename)
		{
			this.AddFile(filename, null);
		}

		protected void AddFile(string filename, object tag)
		{
			ConfigurationTemplateListInformation item = LoadInformation(filename);
			item.Tag = tag;
			this.list.Add(item);
			this.GetList(item.Type).Add(item);
		}

		/// <summary>
		/// Returns the first match in load order, or null if none matches.
		/// </summary>
		public ConfigurationTemplateListInformation FindGuid(Guid guid)
		{
			foreach (ConfigurationTemplateListInformation information in this.list)
			{
				if (information.Guid == guid)
				{
					return information;
				}
			}
			return null;
		}

		public ConfigurationTemplateListInformation FindGuid(Guid guid, ConfigurationTemplateListType type)
		{
			IList<ConfigurationTemplateListInformation> list = this[type];
			if (list != null)
			{
				foreach (ConfigurationTemplateListInformation information in list)
				{
					if (information.Guid == guid)
					{
						return information;
					}
				}
			}
			return null;
		}

		private List<ConfigurationTemplateListInformation> GetList(ConfigurationTemplateListType type)
		{
			List<ConfigurationTemplateListInformation> list;
			this.typeList.TryGetValue(type, out list);
			return list;
		}

		public IEnumerator<ConfigurationTemplateListInformation> GetEnumerator()
		{
			return this.list.GetEnumerator();
		}

		public static ConfigurationTemplateListInformation LoadInformation(string filename)
		{
			XmlDocument document = new XmlDocument();
			// A null resolver keeps external DTDs and entities from being fetched.
			document.XmlResolver = null;
			using (ZipFile file = ZipFile.Read(filename))
			{
				// If Information.xml is missing, an empty document is passed to the parser.
				ZipEntry entry = file["Information.xml"];
				if (entry != null)
				{
					using (MemoryStream stream = new MemoryStream())
					{
						entry.Extract(stream);
						stream.Position = 0L;
						document.Load(stream);
					}
				}
			}
			ConfigurationTemplateListInformation information = new ConfigurationTemplateListInformation(filename) {
				Size = new FileInfo(filename).Length
			};
			information.ParseInformationXmlDocument(document);
			return information;
		}

		public static ConfigurationTemplateList Load(string filename)
		{
			return Load(filename, null);
		}

		public static ConfigurationTemplateList Load(string filename, string password)
		{
			using (FileStream stream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read))
			{
				return Load(stream, password);
			}
		}

		public static ConfigurationTemplateList Load(Stream inputStream)
		{
			return Load(inputStream, null);
		}

		public static ConfigurationTemplateList Load(Stream inputStream, string password)
		{
			XmlDocument document = new XmlDocument();
			document.XmlResolver = null;
			SortedList<string, Image> sortedList = new SortedList<string, Image>();
			using (ZipFile file = ZipFile.Read(inputStream))
			{
				// The password is set before extraction so that encrypted entries can be
				// decrypted.
				if (!string.IsNullOrEmpty(password))
				{
					file.Password = password;
				}
				// Only png and jpg entries inside the "images" folder are read.
				foreach (ZipEntry entry in file.SelectEntries("name = *.png OR name = *.jpg", "images"))
				{
					MemoryStream stream = new MemoryStream();
					entry.Extract(stream);
					stream.Position = 0L;
					Image image = new Bitmap(stream);
					// The stream is kept in Tag and not disposed, because a GDI+ Bitmap needs its
					// source stream for as long as the image lives.
					image.Tag = stream;
					// The key is the file name without its extension, so "a.png" and "a.jpg" in
					// the same archive make Add throw.
					sortedList.Add(Path.GetFileNameWithoutExtension(entry.FileName), image);
				}
				ZipEntry entry2 = file["Template.xml"];
				if (entry2 != null)
				{
					using (MemoryStream stream2 = new MemoryStream())
					{
						entry2.Extract(stream2);
						stream2.Position = 0L;
						document.Load(stream2);
					}
				}
			}
			ConfigurationTemplateList list = new ConfigurationTemplateList();
			foreach (KeyValuePair<string, Image> pair in sortedList)
			{
				list.Images.Add(pair.Key, pair.Value);
			}
			list.ParseXmlDocument(document);
			return list;
		}

		public static void Save(string filename, ConfigurationTemplateList templateList)
		{
			Save(filename, templateList, null);
		}

		public static void Save(string filename, ConfigurationTemplateList TemplateList, string password)
		{
			XmlDocument xmlDocument = TemplateList.CreateXmlDocument();
			XmlDocument informationDocument = TemplateList.CreateInformationXmlDocument();
			using (MemoryStream stream = new MemoryStream())
			{
				using (ZipFile file = new ZipFile())
				{
					// One stream is reused: it is emptied before each write, and ToArray copies
					// the bytes so each entry keeps its own data.
					file.CompressionLevel = CompressionLevel.BestCompression;
					stream.SetLength(0L);
					stream.Position = 0L;
					informationDocument.Save(stream);
					file.AddEntry("Information.xml", stream.ToArray());
					// In DotNetZip the password applies only to entries added after it is set, so
					// Information.xml stays unencrypted and LoadInformation can read it without a
					// password.
					if (!string.IsNullOrEmpty(password))
					{
						file.Password = password;
					}
					foreach (KeyValuePair<string, Image> pair in TemplateList.Images)
					{
						ImageFormat format = pair.Value.RawFormat;
						string extension = "jpg";
						// JPEG images stay JPEG, and any other raw format is re-encoded as PNG; a
						// GIF image named "logo", for example, is stored as images/logo.png.
						if (format.Guid == ImageFormat.Jpeg.Guid)
						{
							format = ImageFormat.Jpeg;
							extension = "jpg";
						}
						else
						{
							format = ImageFormat.Png;
							extension = "png";
						}
						stream.SetLength(0L);
						stream.Position = 0L;
						pair.Value.Save(stream, format);
						file.AddEntry(string.Format("images/{0}.{1}", pair.Key, extension), stream.ToArray());
					}
					stream.SetLength(0L);
					stream.Position = 0L;
					xmlDocument.Save(stream);
					file.AddEntry("Template.xml", stream.ToArray());
					file.Save(filename);
				}
			}
		}

		public void AddDirectory(string directory)
		{
			this.AddDirectory(directory, null, true);
		}

		public void AddDirectory(string directory, object tag)
		{
			this.AddDirectory(directory, tag, true);
		}

		public void AddDirectory(string directory, object tag, bool ignoreErrors)
		{
			if (!this.refreshing)
			{
				// The directory is recorded before it is read, so Refresh retries it even if
				// reading fails now.
				this.directories[directory] = tag;
			}
			// The outer catch covers failures of the directory listing, and the inner catch covers
			// failures in single files; when errors are ignored, bad files are skipped and the
			// rest still load.
			try
			{
				string[] strArray = Directory.GetFiles(directory, "*.templx");
				for (int i = 0; i < strArray.Length; i++)
				{
					string filename = strArray[i];
					try
					{
						this.AddFile(filename, tag);
					}
					catch
					{
						if (!ignoreErrors)
						{
							throw;
						}
					}
				}
			}
			catch
			{
				if (!ignoreErrors)
				{
					throw;
				}
			}
		}

		public void Refresh()
		{
			// Only the lists are cleared; the remembered directories and tags are kept and read
			// again with errors ignored.
			this.ClearLists();
			this.refreshing = true;
			try
			{
				foreach (KeyValuePair<string, object> pair in this.directories)
				{
					this.AddDirectory(pair.Key, pair.Value, true);
				}
			}
			finally
			{
				this.refreshing = false;
			}
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return this.list.GetEnumerator();
		}

		public ConfigurationTemplateListInformation this[int index]
		{
			get
			{
				return this.list[index];
			}
		}

		public IList<ConfigurationTemplateListInformation> this[ConfigurationTemplateListType type]
		{
			get
			{
				List<ConfigurationTemplateListInformation> list = this.GetList(type);
				if (list != null)
				{
					// Callers get a read-only wrapper, so the per-type lists change only through
					// this class; null is returned only for a type that has no list.
					return list.AsReadOnly();
				}
				return null;
			}
		}

		public int Count
		{
			get
			{
				return this.list.Count;
			}
		}
	}
}
