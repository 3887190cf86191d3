/*
 * Builds the updater.xml settings that list update files, based on the updater.xml already in the
 * base directory. The result can be returned as a string or written to an output directory.
 */
using System;
using System.Windows.Forms;
using EvrivikSTD;
using System.IO;
using Ionic.Zip;
using System.Xml.Serialization;
using Evrivik.Classes;
using Evrivik.Classes.Updater;
using Evrivik.FileManagement;

namespace Evrivik.Updates
{
	public static class XmlMaker
	{
		static Evrivik.Classes.Settings CreateSettings(string baseDirectory, string[] files, string[] immediateFiles)
		{
			return CreateSettings(baseDirectory, files, immediateFiles, false);
		}

		/// <summary>
		/// The existing list is always read from baseDirectory. With append, all its entries are
		/// copied first. Then each file in files reuses its existing entry or gets a new one. Only
		/// entries whose Update(baseDirectory) returns true are written, so unchanged files are
		/// left out unless append already copied them.
		/// </summary>
		static Evrivik.Classes.Settings CreateSettings(string baseDirectory, string[] files, string[] immediateFiles, bool append)
		{
			UpdateFileList fileList = new UpdateFileList(Path.Combine(baseDirectory, "updater.xml"));

			Evrivik.Classes.Settings settings = new Evrivik.Classes.Settings();
			if (append)
			{
				foreach (UpdateFileEntry entry in fileList)
				{
					entry.Save(settings);
				}
			}

			foreach (string file in files)
			{
				UpdateFileEntry entry = fileList.FindEntry(file);
				if (entry == null)
				{
					entry = new UpdateFileEntry();
					entry.FileName = file;
				}

				if (entry.Update(baseDirectory))
				{
					if (immediateFiles != null)
					{
						foreach (string immFile in immediateFiles)
						{
							// The name match ignores case, so "App.exe" matches "app.exe". The
							// flag is keyed by the name as it is written in files.
							if (file.Equals(immFile, StringComparison.CurrentCultureIgnoreCase))
							{
								// This is a file that should be updated immediately
								settings.SetBool(file, "UpdateImmediately", true);
								break;
							}
						}
					}

					// Saved after the immediate flag is set, in the same settings object.
					entry.Save(settings);
				}
			}

			return settings;
		}

		public static string GetUpdaterFileString(string baseDirectory, string[] files, string[] immediateFiles)
		{
			return CreateSettings(baseDirectory, files, immediateFiles).SaveAsString();
		}

		/// <summary>
		/// Marked obsolete with error set to true, so any call to it fails to compile.
		/// </summary>
		[Obsolete("Use method version with an 'append' argument", true)]
		public static void SaveUpdaterFile(string baseDirectory, string[] files, string[] immediateFiles, string outputDirectory)
		{
			CreateSettings(baseDirectory, files, immediateFiles).SaveAs(Path.Combine(outputDirectory, "updater.xml"));
		}

		public static void SaveUpdaterFile(string baseDirectory, string[] files, string[] immediateFiles, string outputDirectory, bool append)
		{
			CreateSettings(baseDirectory, files, immediateFiles, append).SaveAs(Path.Combine(outputDirectory, "updater.xml"));
		}
	}
}
