/*
 * Turns a drag-and-drop data object into an array of FileDropInfo entries. Shell path lists (the
 * standard FileDrop format) become local entries, and their contents are loaded into a
 * BinaryBuffer only when the caller asks. Virtual files, described by a FileGroupDescriptor in its
 * ANSI or wide form, are read through FileDropDataObject and paired with FileContents streams as
 * non-local entries. IsFileDrop tests for the same three formats that GetFiles handles.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace Evrivik.Classes
{
	/// <summary>
	/// Provides the file drop.
	/// </summary>
	public static class FileDrop
	{
        /// <summary>
        /// Clipboard format names for virtual-file drops: a descriptor format supplies the file
        /// names, and FileContents supplies the matching data streams.
        /// </summary>
        public const string DataFormatFileGroupDescriptor = "FileGroupDescriptor";
        public const string DataFormatFileGroupDescriptorW = "FileGroupDescriptorW";
        public const string DataFormatFileContents = "FileContents";

        /// <summary>
        /// Gets whether specified data is file drop or not.
        /// </summary>
        public static bool IsFileDrop(IDataObject Data)
        {
            return Data.GetDataPresent(DataFormats.FileDrop) ||
                Data.GetDataPresent(DataFormatFileGroupDescriptor) ||
                Data.GetDataPresent(DataFormatFileGroupDescriptorW);
        }

        /// <summary>
        /// Get file drop items from a data object.
        /// </summary>
        public static bool GetFiles(IDataObject Data, out FileDropInfo[] Files, bool readLocalFileContents)
        {
            Files = null;

            // The path list is tested first, so when a drop carries both paths and descriptors,
            // the paths win.
            if (Data.GetDataPresent(DataFormats.FileDrop))
            {
                string[] fileDrops =
                    Data.GetData(DataFormats.FileDrop) as string[];

                if (fileDrops != null)
                {
                    Files = new FileDropInfo[fileDrops.Length];
                    for (int i = 0; i < fileDrops.Length; i++)
                    {
                        Files[i] = new FileDropInfo();
                        Files[i].IsLocal = true;
                        Files[i].FileName = fileDrops[i];
                        // Contents are read only on request and only for existing files, so
                        // directories are skipped. A failed read is swallowed and leaves Buffer
                        // null, but the entry is still returned.
                        if (readLocalFileContents && System.IO.File.Exists(Files[i].FileName))
                        {
                            try
                            {
                                Files[i].Buffer = new BinaryBuffer(Files[i].FileName);
                            }
                            catch
                            {
                            }
                        }
                    }

                    return true;
                }

                // The format is present but not as a string array, so Files stays null.
                return false;
            }
            else if (Data.GetDataPresent(DataFormatFileGroupDescriptor) ||
                Data.GetDataPresent(DataFormatFileGroupDescriptorW))
            {
                FileDropDataObject obj = new FileDropDataObject(Data);

                string[] fileNames;

                // Outlook 2003 always gives ANSI, so check ANSI string first
                if (Data.GetDataPresent(DataFormatFileGroupDescriptor))
                {
                    fileNames = obj.GetData(DataFormatFileGroupDescriptor) as string[];
                }
                else
                {
                    fileNames = obj.GetData(DataFormatFileGroupDescriptorW) as string[];
                }

                MemoryStream[] fileContents = obj.GetData(DataFormatFileContents) as MemoryStream[];

                if ((fileNames == null) || (fileContents == null))
                {
                    return false;
                }

                // Names and streams are paired by index, and any surplus on either side is
                // dropped. For example, 3 names and 2 streams give 2 entries.
                int count = Math.Min(fileNames.Length, fileContents.Length);
                if (count <= 0)
                {
                    return false;
                }
                else
                {
                    Files = new FileDropInfo[count];
                    for (int i = 0; i < count; i++)
                    {
                        Files[i] = new FileDropInfo();
                        Files[i].IsLocal = false;
                        Files[i].FileName = fileNames[i];
                        Files[i].Buffer = new BinaryBuffer(fileContents[i]);
                    }

                    return true;
                }
            }
            else
            {
                // None of the supported formats is present, so Files stays null.
                return false;
            }
        }
	}
}
