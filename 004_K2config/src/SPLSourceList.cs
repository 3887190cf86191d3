/*
 * Keeps the SPL source files known for one connection, keyed by name in sorted order, and raises
 * SourceChanged each time an entry is added or replaced. Add always creates a new entry,
 * overwriting any entry stored under the same key. Merge reuses an existing entry found by file
 * name and only swaps its source. The connection's UI data supplies the configuration and the
 * configuration form, and Refresh passes on to every entry.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Evrivik.Classes;
using Evrivik.Protocols;
using System.Collections.Generic;
using System.Collections;

namespace K2config
{
	class SPLSourceList : IEnumerable<SPLSourceInformation>
	{
		Connection connection;
		ConnectionUIData UIData;
		SortedList<string, SPLSourceInformation> list;

		public event EventHandler<SPLSourceChangedArgs> SourceChanged;

		public SPLSourceList(ConnectionUIData UIData)
		{
			this.list = new SortedList<string,SPLSourceInformation>();

			// UIData is required because the ConfigurationForm and Configuration properties read
			// through it.
			if (UIData == null)
			{
				throw new ArgumentNullException();
			}
			else this.UIData = UIData;
		}

		public Connection Connection
		{
			get
			{
				return this.connection;
			}
			set
			{
				this.connection = value;
			}
		}

		public ConfigurationForm ConfigurationForm
		{
			get
			{
				// A disposed form is reported as null, so callers get no form rather than one they
				// cannot use.
				if (UIData.ConfigurationForm != null && !UIData.ConfigurationForm.IsDisposed)
					return UIData.ConfigurationForm;
				else
					return null;
			}
		}

		public Evrivik.Config5.Configuration Configuration
		{
			get
			{
				return UIData.Configuration;
			}
		}

		public SPLSourceInformation this[string name]
		{
			get
			{
				SPLSourceInformation info = null;
				// The key is lowercased before lookup. A missing name yields null, and a null name
				// throws.
				list.TryGetValue(name.ToLowerInvariant(), out info);
				return info;
			}
		}

		protected virtual void OnSourceChanged(SPLSourceChangedArgs e)
		{
			if (SourceChanged != null)
			{
				SourceChanged(this, e);
			}
		}
		
		public SPLSourceInformation Add(string remoteFilename, BinaryBuffer source, string localTempDir)
		{
			SPLSourceInformation info = new SPLSourceInformation(this, remoteFilename, source, localTempDir);

			list[info.Name] =  info;

			OnSourceChanged(new SPLSourceChangedArgs(info));

			return info;
		}

		public SPLSourceInformation Merge(string remoteFilename, BinaryBuffer source, string localTempDir)
		{
			// Lookup uses the name that GetFileName derives from the remote path, through the
			// lowercasing indexer. If nothing matches, this falls back to Add.
			string name = FileInfo.GetFileName(remoteFilename);
			SPLSourceInformation existingInfo = this[name];
			if (existingInfo == null)
				return Add(remoteFilename, source, localTempDir);

			// The existing object is kept and only its Source is replaced, then SourceChanged
			// fires for it just as for a new entry.
			existingInfo.Source = source;
			OnSourceChanged(new SPLSourceChangedArgs(existingInfo));
			return existingInfo;		
		}

		public void Refresh()
		{
			foreach (SPLSourceInformation info in list.Values)
			{
				info.Refresh();
			}
		}

		#region IEnumerable<SPLSourceInformation> Members

		public IEnumerator<SPLSourceInformation> GetEnumerator()
		{
			return list.Values.GetEnumerator();
		}
		
		#endregion

		#region IEnumerable Members

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return list.Values.GetEnumerator();
		}

		#endregion
	}

	class SPLSourceChangedArgs : EventArgs
	{
		SPLSourceInformation information;
		public SPLSourceChangedArgs(SPLSourceInformation information)
		{
			this.information = information;
		}

		public SPLSourceInformation Information
		{
			get
			{
				return this.information;
			}
		}
	}
}
