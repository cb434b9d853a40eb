using System;
using System.Data;
using System.Data.Common;

using Microsoft.Data.Sqlite;

using Sage.Data.CRE;

namespace Sage.Data.DataSetXML
{
	/// <summary>
	/// A connection to a DataSet XML file (written by DataSet.WriteXml with its schema), worked
	/// on in an in-memory SQLite copy and written back after each write.
	/// </summary>
	public class DataSetConnection : xSQLConnection
	{
		private string _dataSetName = null;

		/// <summary>
		/// Sets the path of the DataSet XML file.
		/// </summary>
		public void Initialize(string path)
		{
			ConnectionString = path;
		}

		/// <summary>
		/// Loads the file into an in-memory SQLite database, one table per DataTable.
		/// </summary>
		protected override SqliteConnection OpenStore()
		{
			DataSet dataSet = new DataSet();
			dataSet.ReadXml(ConnectionString, XmlReadMode.ReadSchema);
			_dataSetName = dataSet.DataSetName;

			SqliteConnection store = new SqliteConnection("Data Source=:memory:");
			store.Open();
			foreach(DataTable table in dataSet.Tables)
			{
				CreateTable(store, table);
			}
			return store;
		}

		/// <summary>
		/// Writes every table back to the file, with its schema.
		/// </summary>
		protected internal override void OnTableChanged(string tableName)
		{
			DataSet dataSet = ReadTables();
			dataSet.DataSetName = _dataSetName;
			dataSet.WriteXml(ConnectionString, XmlWriteMode.WriteSchema);
		}

		/// <summary>
		/// Creates a DataSetCommand on this connection.
		/// </summary>
		protected override DbCommand CreateDbCommand()
		{
			DataSetCommand command = new DataSetCommand();
			command.Connection = this;
			return command;
		}
	}
}
