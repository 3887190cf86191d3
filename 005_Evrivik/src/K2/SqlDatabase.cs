/*
 * Gives the Database base class its connection, command and parameter objects from
 * System.Data.SqlClient, and can build a SQL Server connection string from its four parts.
 */
using System;
using System.Data.Common;
using System.Data.SqlClient;

namespace Evrivik.K2
{
	public class SqlDatabase : Database
	{
		/// <summary>
		/// The format order differs from the argument order. For example, ("srv","db","u","p")
		/// yields "server=srv;uid=u;password=p;database=db".
		/// </summary>
		public static string SqlConnectionString(string server, string database, string user, string password)
		{
			return String.Format("server={0};uid={1};password={2};database={3}", server, user, password, database);
		}

		public SqlDatabase(string ConnectionString, int CurrentLanguageId, int DefaultLanguageId)
			: base(ConnectionString, CurrentLanguageId, DefaultLanguageId)
		{
		}

		/// <summary>
		/// Runs the parameterless Database constructor and sets the inherited connectionString
		/// field directly.
		/// </summary>
		public SqlDatabase(string server, string database, string user, string password)
		{
			this.connectionString = SqlConnectionString(server, database, user, password);
		}

		protected override DbConnection CreateConnection()
		{
			return new SqlConnection();
		}

		protected override DbCommand CreateCommand()
		{
			return new SqlCommand();
		}

		protected override DbParameter CreateParameter()
		{
			return new SqlParameter();
		}
	}
}
