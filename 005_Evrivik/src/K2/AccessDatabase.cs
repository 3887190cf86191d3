/*
 * Builds OLE DB connection strings for Access databases, using either the ACE 12.0 or the Jet 4.0
 * provider, and gives the Database base class its connection, command and parameter objects from
 * System.Data.OleDb. The static builders and the instance side are independent: a caller builds a
 * string with a builder and then passes it to the constructor.
 */
using System;
using System.Data.OleDb;
using System.Data.Common;

namespace Evrivik.K2
{
	public class AccessDatabase : Database
	{
		private const string Access2007Provider = "Microsoft.ACE.OLEDB.12.0";
		private const string AccessProvider = "Microsoft.Jet.OLEDB.4.0";

		/// <summary>
		/// Uses the ACE provider with no credentials. For example, "a.accdb" yields
		/// "Provider=Microsoft.ACE.OLEDB.12.0; Data Source=a.accdb; Persist Security Info=False;".
		/// </summary>
		public static string Access2007ConnectionString(string datasource)
		{
			return String.Format("Provider={0}; Data Source={1}; Persist Security Info=False;", Access2007Provider, datasource);
		}

		/// <summary>
		/// Uses the ACE provider with a file-level database password under the Jet OLEDB key.
		/// </summary>
		public static string Access2007ConnectionString(string datasource, string dbpassword)
		{
			return String.Format("Provider={0}; Data Source={1}; Jet OLEDB:Database Password={2};", Access2007Provider, datasource, dbpassword);
		}

		/// <summary>
		/// Uses the Jet 4.0 provider with user-level credentials rather than a database password.
		/// </summary>
		public static string AccessConnectionString(string datasource, string userid, string password)
		{
			return String.Format("Provider={0}; Data Source={1}; User Id={2}; Password={3};", AccessProvider, datasource, userid, password);
		}

		public static string AccessConnectionString(string datasource, string dbpassword)
		{
			return String.Format("Provider={0}; Data Source={1}; Jet OLEDB:Database Password={2};", AccessProvider, datasource, dbpassword);
		}

		public const string DefaultUser = "admin";
		public const string DefaultPassword = "";

		public AccessDatabase(string ConnectionString, int CurrentLanguageId, int DefaultLanguageId)
			: base(ConnectionString, CurrentLanguageId, DefaultLanguageId)
		{
		}

		/// <summary>
		/// Each factory override returns a new, unconfigured OleDb object for the base class to set
		/// up.
		/// </summary>
		protected override DbConnection CreateConnection()
		{
			return new OleDbConnection();
		}

		protected override DbCommand CreateCommand()
		{
			return new OleDbCommand();
		}

		protected override DbParameter CreateParameter()
		{
			return new OleDbParameter();
		}
	}
}
