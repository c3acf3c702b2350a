/*
** Stand-in for SQL Server reached with Windows authentication, which can't be had off a Windows domain.
** It is compiled into program 001 in place of System.Data.SqlClient and holds only the members that
** collectupdatewss.cs calls. The work is handed on to SQLite through Mono.Data.Sqlite:
**   - Data Source names a folder on this machine that holds one SQLite file for each catalog,
**     <Data Source>/<Initial Catalog>.db;
**   - the stored procedure <catalog>.dbo.spWssX inserts its parameters as one row into table WssX, by
**     name without the "@", as the procedures of sql/ReportingDatabase.sql do; the table is made on
**     first use;
**   - "set nocount on" is kept as the session setting it is: ExecuteNonQuery then returns -1.
*/
using System.Collections.ObjectModel;
using System.Data.Common;
using System.IO;
using System.Linq;
using Mono.Data.Sqlite;

namespace System.Data.SqlClient
{
	public class SqlConnection
	{
		private readonly string catalog;
		private readonly string folder;
		internal SqliteConnection Session;
		internal bool NoCount;

		public SqlConnection(string connectionString)
		{
			DbConnectionStringBuilder settings = new DbConnectionStringBuilder();
			settings.ConnectionString = connectionString;
			catalog = (string)settings["Initial Catalog"];
			folder = (string)settings["Data Source"];
		}

		public ConnectionState State
		{
			get { return Session == null ? ConnectionState.Closed : Session.State; }
		}

		public void Open()
		{
			Session = new SqliteConnection("Data Source=" + Path.Combine(folder, catalog + ".db") + ";BinaryGUID=False");
			Session.Open();
		}

		/// <summary>
		/// Ends the session, and with it its settings.
		/// </summary>
		public void Close()
		{
			Session.Dispose();
			Session = null;
			NoCount = false;
		}
	}

	public class SqlCommand
	{
		private readonly string commandText;
		private readonly SqlConnection connection;
		private readonly SqlParameterCollection parameters = new SqlParameterCollection();

		public SqlCommand(string commandText, SqlConnection connection)
		{
			this.commandText = commandText;
			this.connection = connection;
		}

		public CommandType CommandType { get; set; } = CommandType.Text;

		public SqlParameterCollection Parameters
		{
			get { return parameters; }
		}

		public int ExecuteNonQuery()
		{
			string[] words = commandText.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
			if (CommandType == CommandType.Text && words.Length == 3 && words[0].Equals("set", StringComparison.OrdinalIgnoreCase)
				&& words[1].Equals("nocount", StringComparison.OrdinalIgnoreCase))
			{
				connection.NoCount = words[2].Equals("on", StringComparison.OrdinalIgnoreCase);
				return -1;
			}

			using (SqliteCommand command = connection.Session.CreateCommand())
			{
				command.CommandText = commandText;
				if (CommandType == CommandType.StoredProcedure)
				{
					// spWssX fills table WssX; its columns are the parameters' names.
					string procedure = commandText.Substring(commandText.LastIndexOf('.') + 1);
					string table = "[" + procedure.Substring(2) + "]";
					string columns = string.Join(", ", parameters.Select(p => "[" + p.ParameterName.TrimStart('@') + "]"));
					command.CommandText = "CREATE TABLE IF NOT EXISTS " + table + " (" + columns + ")";
					command.ExecuteNonQuery();
					command.CommandText = "INSERT INTO " + table + " (" + columns + ") VALUES ("
						+ string.Join(", ", parameters.Select(p => p.ParameterName)) + ")";
				}
				foreach (SqlParameter parameter in parameters)
					command.Parameters.AddWithValue(parameter.ParameterName, parameter.SentValue);
				int rows = command.ExecuteNonQuery();
				return connection.NoCount ? -1 : rows;
			}
		}
	}

	public class SqlParameterCollection : Collection<SqlParameter>
	{
		public SqlParameter Add(string parameterName, SqlDbType sqlDbType)
		{
			return Add(parameterName, sqlDbType, 0);
		}

		public SqlParameter Add(string parameterName, SqlDbType sqlDbType, int size)
		{
			SqlParameter parameter = new SqlParameter(parameterName, size);
			Add(parameter);
			return parameter;
		}
	}

	public class SqlParameter
	{
		internal readonly string ParameterName;
		private readonly int size;

		internal SqlParameter(string parameterName, int size)
		{
			ParameterName = parameterName;
			this.size = size;
		}

		public object Value { get; set; }

		/// <summary>
		/// Text longer than the parameter's size is cut to that size when it is sent.
		/// </summary>
		internal object SentValue
		{
			get
			{
				string text = Value as string;
				return size > 0 && text != null && text.Length > size ? text.Substring(0, size) : Value;
			}
		}
	}
}
