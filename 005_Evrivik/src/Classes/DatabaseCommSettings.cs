/*
 * Holds a database connection template, namely server, database, login and password, and turns the
 * first three into a connection string that ToString also returns. It saves these four values
 * after the base keys under the same prefix and reads them back in the same order.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Windows.Forms;

namespace Evrivik.Classes
{
	[Serializable()]
	public class DatabaseCommSettings: CommSettings
	{
		protected const string ParamServer = "Server";
		protected const string ParamDatabase = "Database";
		/// <summary>
		/// The key is named "Login", matching the property rather than the constant's name.
		/// </summary>
		protected const string ParamUser = "Login";
		protected const string ParamPassword = "Password";

		/// <summary>
		/// Defaults apply only to new instances; loading replaces them with whatever the store
		/// returns.
		/// </summary>
		private string server = "localhost";
		private string database = "K2";
		private string login = String.Empty;
		private string password = String.Empty;

		public DatabaseCommSettings()
		{
		}

		public string Server
		{
			get
			{
				return server;
			}
			set
			{
				server = value;
			}
		}

		public string Database
		{
			get
			{
				return database;
			}
			set
			{
				database = value;
			}
		}

		public string Login
		{
			get
			{
				return login;
			}
			set
			{
				login = value;
			}
		}

		public string Password
		{
			get
			{
				return password; 
			}
			set 
			{
				password = value;
			}
		}

		/// <summary>
		/// With Server "localhost", Database "K2" and Login "user" this gives
		/// "server=localhost;database=K2;uid=user".
		/// </summary>
		public override string ConnectionString
		{
			get
			{
				return "server=" + Server + ";database=" + Database + ";uid=" + Login + "";
			}
		}

		public override string ToString()
		{
			return ConnectionString;
		}

		/// <summary>
		/// The base keys are written first, then the four database keys under the same prefix.
		/// </summary>
		protected internal override void ToSettings(Settings settings, string section, string param)
		{
			base.ToSettings(settings, section, param);
			settings.SetString(section, param + ParamServer, this.Server);
			settings.SetString(section, param + ParamDatabase, this.Database);
			settings.SetString(section, param + ParamUser, this.Login);
			settings.SetString(section, param + ParamPassword, this.Password);
		}
		
		/// <summary>
		/// No fallback values are passed here, so what a missing key yields depends on
		/// Settings.GetString.
		/// </summary>
		protected internal override void FromSettings(Settings settings, string section, string param)
		{
			base.FromSettings(settings, section, param);
			this.Server = settings.GetString(section, param + ParamServer);
			this.Database = settings.GetString(section, param + ParamDatabase);
			this.Login = settings.GetString(section, param + ParamUser);
			this.Password = settings.GetString(section, param + ParamPassword);
		}
	}
}
