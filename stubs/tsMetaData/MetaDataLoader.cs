// Stand-in for the tsMetaData assembly: loads the metadata of tables and fields from the schema of
// the database that the current accounting connection points at. SQLite knows no correspondence
// codes, so they are 0.
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Data;
using System.Text.RegularExpressions;

using Sage.Data.MetaData;

namespace Sage.Data.CRE
{
	/// <summary>
	/// Loads table and field metadata through the engine.
	/// </summary>
	public class MetaDataLoader : IMetaDataLoader
	{
		/// <summary>
		/// Gets the field named "table.column", or null.
		/// </summary>
		public IDataField GetMetaDataField(string qualifiedName)
		{
			int dot = qualifiedName.IndexOf('.');
			ArrayList fields = new ArrayList();
			GetMetaData(qualifiedName.Substring(0, dot)).GetAllFields(fields);
			foreach (IDataField field in fields)
			{
				if (string.Equals(field.ColumnName, qualifiedName.Substring(dot + 1), StringComparison.OrdinalIgnoreCase))
					return field;
			}
			return null;
		}

		/// <summary>
		/// Reads the table's columns from the schema of the current accounting database.
		/// </summary>
		public IMetaDataTable GetMetaData(string tableName)
		{
			tsDbConnection connection = new tsDbConnection();
			connection.ConnectionString = CurrentConnectionInfo.GetAccountingInfo().ConnectionString;
			tsDbCommand command = connection.CreateCommand();
			command.CommandText = "SELECT \"name\", \"type\", \"notnull\", \"pk\" FROM pragma_table_info(@TableName)";
			command.Parameters.Add(new tsDbDataParameter("@TableName", tableName));
			int rows;
			return new MetaDataTable(((DataSet)command.Execute(out rows)).Tables[0]);
		}

		/// <summary>
		/// A table's columns, as the schema gives them.
		/// </summary>
		private class MetaDataTable : IMetaDataTable
		{
			private DataTable _columns;

			public MetaDataTable(DataTable columns)
			{
				_columns = columns;
			}

			public void GetAllFields(ArrayList fields)
			{
				foreach (DataRow row in _columns.Rows)
					fields.Add(new DataField(row));
			}

			public void GetPrimaryKeys(StringCollection primaryKeys)
			{
				foreach (DataRow row in _columns.Select("pk > 0", "pk"))
					primaryKeys.Add((string)row["name"]);
			}
		}

		/// <summary>
		/// One column: nulls allowed unless NOT NULL or in the key, size from CHAR(n) or VARCHAR(n).
		/// </summary>
		private class DataField : IDataField
		{
			private DataRow _column;

			public DataField(DataRow column)
			{
				_column = column;
			}

			public string ColumnName
			{
				get { return (string)_column["name"]; }
			}

			public bool AllowDBNull
			{
				get { return Convert.ToInt64(_column["notnull"]) == 0 && Convert.ToInt64(_column["pk"]) == 0; }
			}

			public Type DataType
			{
				get { return xSQLController.GetDeclaredType((string)_column["type"]); }
			}

			public int ColumnSize
			{
				get
				{
					Match size = Regex.Match((string)_column["type"], @"\((\d+)\)");
					return size.Success ? int.Parse(size.Groups[1].Value) : -1;
				}
			}

			public int CorrespondenceCode
			{
				get { return 0; }
			}

			public int SectionNumber
			{
				get { return 0; }
			}
		}
	}
}
