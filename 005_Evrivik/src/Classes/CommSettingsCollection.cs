/*
 * Keeps a list of templates of one type and persists it as one settings section named after that
 * type: a count key plus each item's keys under an index prefix. Save rebuilds the store from the
 * list before writing the file; Load empties the list, reads the file and rebuilds each item with
 * a new instance.
 */
using System;
using System.Collections.Generic;

namespace Evrivik.Classes
{
	public class CommSettingsCollection<T>: List<T> where T : CommSettings, new()
	{
		protected const string ParamTemplateCount = "TemplateCount";
		protected const string ParamTemplate = "Template[{0}].";

		private Settings settings = new Settings();

		public CommSettingsCollection()
		{
		}

		protected string Section
		{
			get
			{
				return typeof(T).Name;
			}
		}
	
		protected void ToSettings()
		{
			// Clearing first keeps keys of removed items from surviving into the saved file.
			settings.Clear();
			settings.SetInteger(Section, ParamTemplateCount, this.Count);
			for (int i = 0; i < this.Count; i++)
			{
				this[i].ToSettings(settings, Section, String.Format(ParamTemplate, i));
			}
		}

		public void Save(string filename)
		{
			ToSettings();
			settings.SaveAs(filename);
		}

		/// <summary>
		/// A loaded item whose Guid matches one already in the list gets a fresh Guid, so two
		/// templates saved with the same Guid come back with distinct ones.
		/// </summary>
		protected void FromSettings()
		{
			int templateCount = settings.GetInteger(Section, ParamTemplateCount, 0);
			for (int i = 0; i < templateCount; i++)
			{
				T templ = new T();
				templ.FromSettings(settings, Section, String.Format(ParamTemplate, i));
				foreach(T templ1 in this)
				{
					if (templ1.Guid.Equals(templ.Guid))
					{
						templ.Guid = Guid.NewGuid();
					}
				}
				this.Add(templ);
			}
		}

		public void Load(string filename)
		{
			this.Clear();
			settings.LoadFrom(filename);
			FromSettings();
		}
	}
}
