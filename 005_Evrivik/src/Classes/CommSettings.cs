/*
 * Abstract base for named connection templates: each has a Guid identity, a display name and a
 * progress flag, and saves to or loads from a Settings store under keys made of a caller-given
 * prefix plus a fixed name. Subclasses override ToSettings and FromSettings, calling the base
 * first, to add their own keys under the same prefix, and may override ConnectionString and
 * IsValid.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Windows.Forms;

namespace Evrivik.Classes
{
	[Serializable()]
	public abstract class CommSettings
	{
		protected const string ParamGuid = "Guid";
		protected const string ParamName = "Name";
		protected const string ParamShowInitializationProgress = "ShowInitializationProgress";

		/// <summary>
		/// Each new instance gets its own Guid unless loading or the setter replaces it.
		/// </summary>
		private Guid guid = Guid.NewGuid();
		private string name = String.Empty;
		private bool showInitializationProgress = false;

		public CommSettings()
		{
		}

		public Guid Guid
		{
			get
			{
				return this.guid;
			}
			set
			{
				guid = value;
			}
		}

		public string Name
		{
			get
			{
				return name;
			}
			set
			{
				name = value;
			}
		}

		public virtual string ConnectionString
		{
			get
			{
				return String.Empty;
			}
		}

		public virtual bool IsValid
		{
			get
			{
				return true;
			}
		}

		public bool ShowInitializationProgress
		{
			get
			{
				return showInitializationProgress;
			}
			set
			{
				showInitializationProgress = value;
			}
		}

		public override string ToString()
		{
			return Name;
		}

		/// <summary>
		/// The copy is shallow and keeps the same Guid, so clone and original share an identity
		/// until one is given a new one.
		/// </summary>
		public virtual CommSettings Clone()
		{
			return (CommSettings)MemberwiseClone();
		}

		/// <summary>
		/// With prefix "Template[0]." the keys become "Template[0].Guid", "Template[0].Name" and so
		/// on.
		/// </summary>
		protected internal virtual void ToSettings(Settings settings, string section, string param)
		{
			settings.SetGuid(section, param + ParamGuid, this.Guid);
			settings.SetString(section, param + ParamName, this.Name);
			settings.SetBool(section, param + ParamShowInitializationProgress, this.ShowInitializationProgress);
		}
		
		/// <summary>
		/// Missing keys keep the current Guid and flag, while the name falls back to "Unnamed
		/// template".
		/// </summary>
		protected internal virtual void FromSettings(Settings settings, string section, string param)
		{
			this.guid = settings.GetGuid(section, param + ParamGuid, this.Guid);
			this.Name = settings.GetString(section, param + ParamName, "Unnamed template");
			this.ShowInitializationProgress = settings.GetBool(section, param + ParamShowInitializationProgress, this.ShowInitializationProgress);
		}
	}
}
