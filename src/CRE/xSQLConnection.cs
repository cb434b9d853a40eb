using System;
using System.Collections;
using System.Data;
using System.Data.Common;

using Microsoft.Data.Sqlite;

namespace Sage.Data.CRE
{
	/// <summary>
	/// Shared connection of the xSQL families: a SQLite store that a family makes on Open and
	/// that xSQLController works on.
	/// </summary>
	public abstract class xSQLConnection : DbConnection
	{
		private string _connectionString = string.Empty;
		private SqliteConnection _store = null;

		#region Properties

		/// <summary>
		/// Gets or sets the connection string.
		/// </summary>
		public override string ConnectionString
		{
			get
			{
				return _connectionString;
			}
			set
			{
				_connectionString = value;
			}
		}

		/// <summary>
		/// Gets the data source, the connection string.
		/// </summary>
		public override string DataSource
		{
			get
			{
				return _connectionString;
			}
		}

		/// <summary>
		/// Gets the database name; there is only one.
		/// </summary>
		public override string Database
		{
			get
			{
				return string.Empty;
			}
		}

		/// <summary>
		/// Gets the version of SQLite, empty when closed.
		/// </summary>
		public override string ServerVersion
		{
			get
			{
				return (_store == null) ? string.Empty : _store.ServerVersion;
			}
		}

		/// <summary>
		/// Gets whether the store is open.
		/// </summary>
		public override ConnectionState State
		{
			get
			{
				return (_store == null) ? ConnectionState.Closed : ConnectionState.Open;
			}
		}

		/// <summary>
		/// Gets the open SQLite store, or null when closed.
		/// </summary>
		protected internal SqliteConnection Store
		{
			get
			{
				return _store;
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// Opens the store through OpenStore.
		/// </summary>
		public override void Open()
		{
			if(_store == null)
			{
				_store = OpenStore();
			}
		}

		/// <summary>
		/// Releases the store.
		/// </summary>
		public override void Close()
		{
			if(_store != null)
			{
				_store.Dispose();
				_store = null;
			}
		}

		/// <summary>
		/// Not supported: there is only one database.
		/// </summary>
		public override void ChangeDatabase(string databaseName)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Makes and opens the SQLite store of this connection.
		/// </summary>
		protected abstract SqliteConnection OpenStore();

		/// <summary>
		/// Called by the command after a statement wrote the given table.
		/// </summary>
		protected internal virtual void OnTableChanged(string tableName)
		{
		}

		/// <summary>
		/// Begins a transaction on the store with a raw BEGIN.
		/// </summary>
		protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
		{
			return new xSQLTransaction(this);
		}

		/// <summary>
		/// Closes the connection.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if(disposing)
			{
				Close();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Creates the table in the store, each column declared as its .NET type name (strings as
		/// VARCHAR, so that SQLite keeps them as text), and copies the rows in.
		/// </summary>
		protected static void CreateTable(SqliteConnection store, DataTable table)
		{
			ArrayList columns = new ArrayList();
			ArrayList names = new ArrayList();
			ArrayList keys = new ArrayList();
			SqliteCommand insert = store.CreateCommand();
			foreach(DataColumn column in table.Columns)
			{
				string name = Quote(column.ColumnName);
				string declared = (column.DataType == typeof(string)) ? "VARCHAR" : column.DataType.FullName;
				columns.Add(name + " " + Quote(declared));
				names.Add(name);
				insert.Parameters.Add(new SqliteParameter("@p" + column.Ordinal, null));
			}
			foreach(DataColumn column in table.PrimaryKey)
			{
				keys.Add(Quote(column.ColumnName));
			}
			if(keys.Count > 0)
			{
				columns.Add("PRIMARY KEY (" + string.Join(", ", (string[]) keys.ToArray(typeof(string))) + ")");
			}

			SqliteCommand create = store.CreateCommand();
			create.CommandText = "CREATE TABLE " + Quote(table.TableName) + " (" + string.Join(", ", (string[]) columns.ToArray(typeof(string))) + ")";
			create.ExecuteNonQuery();

			ArrayList values = new ArrayList();
			foreach(SqliteParameter parameter in insert.Parameters)
			{
				values.Add(parameter.ParameterName);
			}
			insert.CommandText = "INSERT INTO " + Quote(table.TableName) + " (" + string.Join(", ", (string[]) names.ToArray(typeof(string))) + ") VALUES (" + string.Join(", ", (string[]) values.ToArray(typeof(string))) + ")";
			foreach(DataRow row in table.Rows)
			{
				for(int i = 0; i < table.Columns.Count; i++)
				{
					insert.Parameters[i].Value = row[i];
				}
				insert.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Reads every table of the open store, typed and keyed by xSQLController.
		/// </summary>
		protected DataSet ReadTables()
		{
			DataSet dataSet = new DataSet();
			ArrayList tableNames = new ArrayList();
			SqliteCommand list = _store.CreateCommand();
			list.CommandText = "SELECT \"name\" FROM \"sqlite_master\" WHERE \"type\" = @type AND \"name\" NOT LIKE @internal ORDER BY \"rowid\"";
			list.Parameters.AddWithValue("@type", "table");
			list.Parameters.AddWithValue("@internal", "sqlite_%");
			using(SqliteDataReader reader = list.ExecuteReader())
			{
				while(reader.Read())
				{
					tableNames.Add(reader.GetString(0));
				}
			}
			foreach(string tableName in tableNames)
			{
				int rows;
				DataSet result = (DataSet) new xSQLController().Execute(_store, "SELECT * FROM " + Quote(tableName), CommandType.Text, new ArrayList(), out rows);
				DataTable table = result.Tables[0];
				result.Tables.Remove(table);
				table.TableName = tableName;
				dataSet.Tables.Add(table);
			}
			return dataSet;
		}

		/// <summary>
		/// Quotes an SQL identifier.
		/// </summary>
		private static string Quote(string name)
		{
			return "\"" + name.Replace("\"", "\"\"") + "\"";
		}

		#endregion
	}
}
