using System;
using System.Collections;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Text;

using Microsoft.Data.Sqlite;

using Sage.Data.CRE;

namespace Sage.Data.CSV
{
	/// <summary>
	/// A connection to a folder of CSV files: each name.csv (a header line, RFC 4180 quoting) is
	/// table "name", all columns strings, worked on in an in-memory SQLite copy and written back
	/// after each write.
	/// </summary>
	public class CSVConnection : xSQLConnection
	{
		/// <summary>
		/// Sets the folder of the CSV files.
		/// </summary>
		public void Initialize(string folder)
		{
			ConnectionString = folder;
		}

		/// <summary>
		/// Loads every CSV file of the folder into an in-memory SQLite database.
		/// </summary>
		protected override SqliteConnection OpenStore()
		{
			SqliteConnection store = new SqliteConnection("Data Source=:memory:");
			store.Open();
			foreach(string path in Directory.GetFiles(ConnectionString, "*.csv"))
			{
				ArrayList records = Read(File.ReadAllText(path));
				DataTable table = new DataTable(Path.GetFileNameWithoutExtension(path));
				foreach(string name in (string[]) records[0])
				{
					table.Columns.Add(name, typeof(string));
				}
				for(int i = 1; i < records.Count; i++)
				{
					table.Rows.Add((object[]) records[i]);
				}
				CreateTable(store, table);
			}
			return store;
		}

		/// <summary>
		/// Writes every table back to its CSV file.
		/// </summary>
		protected internal override void OnTableChanged(string tableName)
		{
			foreach(DataTable table in ReadTables().Tables)
			{
				StringBuilder text = new StringBuilder();
				object[] names = new object[table.Columns.Count];
				for(int i = 0; i < names.Length; i++)
				{
					names[i] = table.Columns[i].ColumnName;
				}
				WriteRecord(text, names);
				foreach(DataRow row in table.Rows)
				{
					WriteRecord(text, row.ItemArray);
				}
				File.WriteAllText(Path.Combine(ConnectionString, table.TableName + ".csv"), text.ToString());
			}
		}

		/// <summary>
		/// Creates a CSVCommand on this connection.
		/// </summary>
		protected override DbCommand CreateDbCommand()
		{
			CSVCommand command = new CSVCommand();
			command.Connection = this;
			return command;
		}

		/// <summary>
		/// Splits CSV text into records (string arrays); empty lines are skipped.
		/// </summary>
		private static ArrayList Read(string text)
		{
			ArrayList records = new ArrayList();
			ArrayList fields = new ArrayList();
			StringBuilder field = new StringBuilder();
			bool quoted = false;
			for(int i = 0; i < text.Length; i++)
			{
				char c = text[i];
				if(quoted)
				{
					if(c != '"')
					{
						field.Append(c);
					}
					else if(i + 1 < text.Length && text[i + 1] == '"')
					{
						field.Append(c);
						i++;
					}
					else
					{
						quoted = false;
					}
				}
				else if(c == '"')
				{
					quoted = true;
				}
				else if(c == ',')
				{
					fields.Add(field.ToString());
					field.Length = 0;
				}
				else if(c == '\r' || c == '\n')
				{
					if(c == '\r' && i + 1 < text.Length && text[i + 1] == '\n')
					{
						i++;
					}
					EndRecord(records, fields, field);
				}
				else
				{
					field.Append(c);
				}
			}
			EndRecord(records, fields, field);
			return records;
		}

		private static void EndRecord(ArrayList records, ArrayList fields, StringBuilder field)
		{
			if(fields.Count > 0 || field.Length > 0)
			{
				fields.Add(field.ToString());
				records.Add(fields.ToArray(typeof(string)));
			}
			fields.Clear();
			field.Length = 0;
		}

		/// <summary>
		/// Appends one record, quoting fields that hold a comma, quote, CR or LF.
		/// </summary>
		private static void WriteRecord(StringBuilder text, object[] values)
		{
			for(int i = 0; i < values.Length; i++)
			{
				string value = Convert.ToString(values[i], CultureInfo.InvariantCulture);
				if(value.IndexOfAny(new char[] { ',', '"', '\r', '\n' }) >= 0)
				{
					value = "\"" + value.Replace("\"", "\"\"") + "\"";
				}
				text.Append(i > 0 ? "," : string.Empty).Append(value);
			}
			text.Append("\r\n");
		}
	}
}
