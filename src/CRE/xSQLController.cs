using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Text.RegularExpressions;

using Microsoft.Data.Sqlite;

namespace Sage.Data.CRE
{
	/// <summary>
	/// Parses xSQL procedure definitions and runs xSQL on an open SQLite connection: plain SQL,
	/// procedure definitions, calls of kept procedures and the system procedures.
	/// </summary>
	public class xSQLController
	{
		private const string PROCEDURE_TABLE = "xSQL_StoredProcedures";
		private static readonly Regex _createRegex = new Regex(@"^\s*Create\s+Procedure\b", RegexOptions.IgnoreCase);
		private static readonly Regex _splitRegex = new Regex(@"(?=\bCreate\s+Procedure\b)", RegexOptions.IgnoreCase);
		private static readonly Regex _writeRegex = new Regex(@"^\s*(?:INSERT\s+INTO|UPDATE|DELETE\s+FROM)\s+[""\[`]?(?<table>[^\s""\]`(,]+)", RegexOptions.IgnoreCase);

		private string _changedTable = null;

		/// <summary>
		/// Default Constructor.
		/// </summary>
		public xSQLController()
		{
		}

		/// <summary>
		/// The table that the last Execute wrote, else null.
		/// </summary>
		public string ChangedTable
		{
			get
			{
				return _changedTable;
			}
		}

		/// <summary>
		/// Reads each "Create Procedure" definition of the text into a StoredProcedure.
		/// </summary>
		public ArrayList Parse(string text)
		{
			ArrayList procedures = new ArrayList();
			foreach (string definition in _splitRegex.Split(text))
			{
				if (definition.Trim().Length > 0)
				{
					procedures.Add(new StoredProcedure(definition));
				}
			}
			return procedures;
		}

		/// <summary>
		/// Runs the command. Returns a DataSet when rows come back (rows: rows returned), else null
		/// (rows: rows affected).
		/// </summary>
		public object Execute(SqliteConnection connection, string commandText, CommandType commandType, IEnumerable parameters, out int rows)
		{
			_changedTable = null;
			if (commandType != CommandType.StoredProcedure)
			{
				if (_createRegex.IsMatch(commandText))
				{
					return KeepProcedures(connection, commandText, out rows);
				}
				return Run(connection, commandText, parameters, out rows);
			}

			// "name" or "name;where;order by"
			string[] call = commandText.Split(';');
			string value = null;
			foreach (IDataParameter parameter in parameters)
			{
				value = parameter.Value as string;
				break;
			}

			DataTable table = new DataTable(call[0].Trim());
			switch (table.TableName.ToLowerInvariant())
			{
				case "sp_getfielddefinitions":
					table.Columns.Add("Name");
					table.Columns.Add("DataType");
					using (SqliteCommand command = connection.CreateCommand())
					{
						command.CommandText = "SELECT \"name\", \"type\" FROM pragma_table_info(@TableName) ORDER BY \"cid\"";
						command.Parameters.AddWithValue("@TableName", value);
						using (SqliteDataReader reader = command.ExecuteReader())
						{
							while (reader.Read())
							{
								table.Rows.Add(reader.GetString(0), GetDeclaredType(reader.GetString(1)).FullName);
							}
						}
					}
					break;
				case "sp_getstoredprocedureparameters":
					table.Columns.Add("ParameterName");
					table.Columns.Add("DataType");
					foreach (DictionaryEntry parameter in GetProcedure(connection, value).Parameters)
					{
						table.Rows.Add(parameter.Key, parameter.Value);
					}
					break;
				case "sp_getoriginalquery":
					table.Columns.Add("Definition");
					table.Rows.Add(GetProcedure(connection, value).Definition);
					break;
				case "sp_getcolumnaliasmappings":
					StoredProcedure procedure = GetProcedure(connection, value);
					string firstTable = (procedure.TableNames.Count > 0) ? (string)procedure.TableNames[0] : "";
					table.Columns.Add("AliasColumn");
					table.Columns.Add("OriginalTable");
					table.Columns.Add("OriginalColumn");
					foreach (DictionaryEntry alias in procedure.Aliases)
					{
						string field = (string)alias.Key;
						int dot = field.LastIndexOf('.');
						table.Rows.Add(alias.Value, (dot < 0) ? firstTable : field.Substring(0, dot), field.Substring(dot + 1));
					}
					table.ExtendedProperties["PrimaryKeyTable"] = firstTable;
					break;
				default:
					string sql = GetProcedure(connection, call[0]).Statement;
					string where = (call.Length > 1) ? call[1].Trim() : "";
					string orderBy = (call.Length > 2) ? call[2].Trim() : "";
					// The subquery keeps the source table, declared types and key of its columns.
					if (where.Length > 0 || orderBy.Length > 0)
					{
						sql = "SELECT * FROM (" + sql + ")" + ((where.Length > 0) ? " WHERE " + where : "") + ((orderBy.Length > 0) ? " ORDER BY " + orderBy : "");
					}
					return Run(connection, sql, parameters, out rows);
			}

			DataSet result = new DataSet();
			result.Tables.Add(table);
			rows = table.Rows.Count;
			return result;
		}

		/// <summary>
		/// The .NET type of a declared SQL column type (INT → Int32, VARCHAR(n) → String, ...); a
		/// declared .NET type name is taken as it is. Unknown or empty types are String.
		/// </summary>
		public static Type GetDeclaredType(string declaredType)
		{
			if (declaredType.StartsWith("System.", StringComparison.Ordinal))
			{
				return Type.GetType(declaredType);
			}
			switch (declaredType.Split('(')[0].Trim().ToUpperInvariant())
			{
				case "INT":
				case "INTEGER":
				case "SMALLINT":
				case "TINYINT":
					return typeof(int);
				case "BIGINT":
					return typeof(long);
				case "BIT":
				case "BOOL":
				case "BOOLEAN":
					return typeof(bool);
				case "REAL":
				case "FLOAT":
				case "DOUBLE":
					return typeof(double);
				case "DECIMAL":
				case "NUMERIC":
				case "MONEY":
				case "CURRENCY":
					return typeof(decimal);
				case "DATE":
				case "DATETIME":
				case "TIMESTAMP":
				case "TIME":
					return typeof(DateTime);
				case "BLOB":
				case "BINARY":
				case "VARBINARY":
					return typeof(byte[]);
				default:
					return typeof(string);
			}
		}

		#region Helpers

		// Binds the parameters and runs the SQL; a result with columns becomes a DataSet.
		private object Run(SqliteConnection connection, string sql, IEnumerable parameters, out int rows)
		{
			Match write = _writeRegex.Match(sql);
			using (SqliteCommand command = connection.CreateCommand())
			{
				command.CommandText = sql;
				foreach (IDataParameter parameter in parameters)
				{
					command.Parameters.AddWithValue(parameter.ParameterName, (parameter.Value == null) ? DBNull.Value : parameter.Value);
				}
				using (SqliteDataReader reader = command.ExecuteReader())
				{
					if (reader.FieldCount == 0)
					{
						rows = reader.RecordsAffected;
						if (write.Success)
						{
							_changedTable = write.Groups["table"].Value;
						}
						return null;
					}
					DataSet result = new DataSet();
					result.Tables.Add(Load(connection, reader));
					rows = result.Tables[0].Rows.Count;
					return result;
				}
			}
		}

		// Reads the result into a table typed by the declared column types, named after the
		// source table and keyed by its primary key.
		private static DataTable Load(SqliteConnection connection, SqliteDataReader reader)
		{
			DataTable schema = reader.GetSchemaTable();
			DataTable table = new DataTable("Table");
			string sourceTable = null;
			for (int i = 0; i < reader.FieldCount; i++)
			{
				string baseTable = schema.Rows[i]["BaseTableName"] as string;
				// An expression column has no source column: its type comes from its values.
				Type type = string.IsNullOrEmpty(baseTable) ? (Type)schema.Rows[i]["DataType"] : GetDeclaredType(reader.GetDataTypeName(i));
				if (sourceTable == null && !string.IsNullOrEmpty(baseTable))
				{
					sourceTable = baseTable;
					table.TableName = baseTable;
				}
				string name = reader.GetName(i);
				string unique = name;
				for (int n = 1; table.Columns.Contains(unique); n++)
				{
					unique = name + n;
				}
				table.Columns.Add(unique, type);
			}

			object[] values = new object[reader.FieldCount];
			while (reader.Read())
			{
				reader.GetValues(values);
				for (int i = 0; i < values.Length; i++)
				{
					if (values[i] != DBNull.Value && values[i].GetType() != table.Columns[i].DataType)
					{
						values[i] = Convert.ChangeType(values[i], table.Columns[i].DataType, CultureInfo.InvariantCulture);
					}
				}
				table.Rows.Add(values);
			}
			table.AcceptChanges();

			if (sourceTable != null)
			{
				SetPrimaryKey(connection, table, schema);
			}
			return table;
		}

		// Sets the source table's key when all its key columns are in the result.
		private static void SetPrimaryKey(SqliteConnection connection, DataTable table, DataTable schema)
		{
			List<DataColumn> key = new List<DataColumn>();
			using (SqliteCommand command = connection.CreateCommand())
			{
				command.CommandText = "SELECT \"name\" FROM pragma_table_info(@Table) WHERE \"pk\" > 0 ORDER BY \"pk\"";
				command.Parameters.AddWithValue("@Table", table.TableName);
				using (SqliteDataReader reader = command.ExecuteReader())
				{
					while (reader.Read())
					{
						int found = -1;
						for (int i = 0; i < schema.Rows.Count && found < 0; i++)
						{
							if (string.Equals(schema.Rows[i]["BaseTableName"] as string, table.TableName, StringComparison.OrdinalIgnoreCase)
								&& string.Equals(schema.Rows[i]["BaseColumnName"] as string, reader.GetString(0), StringComparison.OrdinalIgnoreCase))
							{
								found = i;
							}
						}
						if (found < 0)
						{
							return;
						}
						key.Add(table.Columns[found]);
					}
				}
			}
			try
			{
				table.PrimaryKey = key.ToArray();
			}
			catch (ArgumentException)
			{
				// A join may repeat the key's values: the result then has no key.
			}
		}

		// Keeps each definition of the text in the procedure table, replacing one of the same name.
		private object KeepProcedures(SqliteConnection connection, string text, out int rows)
		{
			rows = 0;
			using (SqliteCommand command = connection.CreateCommand())
			{
				command.CommandText = "CREATE TABLE IF NOT EXISTS \"" + PROCEDURE_TABLE + "\" (\"Name\" TEXT PRIMARY KEY, \"Definition\" TEXT)";
				command.ExecuteNonQuery();
				// Delete, then insert: a table reloaded from a CSV file has no key to replace on.
				command.CommandText = "DELETE FROM \"" + PROCEDURE_TABLE + "\" WHERE \"Name\" = @Name; INSERT INTO \"" + PROCEDURE_TABLE + "\" (\"Name\", \"Definition\") VALUES (@Name, @Definition)";
				foreach (StoredProcedure procedure in Parse(text))
				{
					command.Parameters.Clear();
					command.Parameters.AddWithValue("@Name", procedure.Name);
					command.Parameters.AddWithValue("@Definition", procedure.Definition);
					command.ExecuteNonQuery();
					rows++;
				}
			}
			_changedTable = PROCEDURE_TABLE;
			return null;
		}

		// The kept procedure named by a call "name" or "name;where;order by".
		private StoredProcedure GetProcedure(SqliteConnection connection, string call)
		{
			string name = call.Split(';')[0].Trim();
			object definition = null;
			using (SqliteCommand command = connection.CreateCommand())
			{
				command.Parameters.AddWithValue("@Table", PROCEDURE_TABLE);
				command.Parameters.AddWithValue("@Name", name);
				command.CommandText = "SELECT COUNT(*) FROM \"sqlite_master\" WHERE \"name\" = @Table";
				if ((long)command.ExecuteScalar() > 0)
				{
					command.CommandText = "SELECT \"Definition\" FROM \"" + PROCEDURE_TABLE + "\" WHERE \"Name\" = @Name";
					definition = command.ExecuteScalar();
				}
			}
			if (definition == null)
			{
				throw new DataException("Unknown stored procedure: " + name);
			}
			return (StoredProcedure)Parse((string)definition)[0];
		}

		#endregion
	}
}
