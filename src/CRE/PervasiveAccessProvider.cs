/*
 * Adapts Pervasive data files to the shared data-access pipeline. Connections come from a pool
 * keyed by connection string and are hooked so that refresh and table-change events surface as the
 * provider's own RefreshData and TableChanged. Queries run through tsDbCommand.Execute. For stored
 * procedure calls, sp_getColumnAliasMappings maps result columns back to source tables, and that
 * map drives column tagging and schema loading from the tsMetaData assembly. Updates forward the
 * adapter's row events through the provider's RowUpdating and RowUpdated. Table caching runs
 * between BeginUpdate and EndUpdate.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Text.RegularExpressions;
using System.Reflection;

using Sage.Data.AOF;
using Sage.Data.MetaData;

using System.Diagnostics.CodeAnalysis;

namespace Sage.Data.CRE
{
	/// <summary>
	/// Data Access Provider providing access to data files on a Pervasive database
	/// </summary>
	public class PervasiveAccessProvider : DataAccessProvider, ISupportUpdateNotification
	{
        /// <summary>
        /// The name of the metadata assembly.
        /// </summary>
        private string metaData = "tsMetaData";
        /// <summary>
        /// The stored procedure queried for alias mappings. It receives the original command text
        /// in StoredProcedureParam.
        /// </summary>
        private string aliasSP = "sp_getColumnAliasMappings";
        private string StoredProcedureParam = "@StoredProcedureCall";

		/// <summary>
		/// Connections are taken in CreateConnection and returned in ReleaseConnection.
		/// RemoveConnections drops those for one connection string.
		/// </summary>
		private ConnectionPool _connectionPool = new ConnectionPool();

		#region Constructors

		/// <summary>
		/// Default Constructor
		/// </summary>
		[SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Warning can be ignored.")]
		public PervasiveAccessProvider()
		{
		}

		#endregion


		#region Overridden Methods
		
		// For a stored procedure call, marks each aliased column of the dataset
		// with the original table and column name it was taken from
		private void SetColumnAliases(DataSet dataSet, tsDbCommand call)
		{
			if (dataSet == null)
				return; 

			// Only stored procedure calls are mapped; plain commands leave the dataset untouched.
			if (call.CommandType == CommandType.StoredProcedure)
			{
				tsDbCommand aliasMap = call.Connection.CreateCommand();
				aliasMap.CommandText = aliasSP;
				aliasMap.CommandType = CommandType.StoredProcedure;
                aliasMap.Parameters.Add(new tsDbDataParameter(StoredProcedureParam, call.CommandText));
				int aliasNumRows = 0;
				// The map rows carry OriginalTable, OriginalColumn and, optionally, AliasColumn.
				DataSet map = aliasMap.Execute(out aliasNumRows) as DataSet;

				// Requires exactly one result table and at least one row. Otherwise no column is
				// tagged.
				if (map.Tables.Count == 1 && aliasNumRows > 0)
				{
					foreach (DataRow row in map.Tables[0].Rows)
                    {
						// For example, OriginalTable "Job" and OriginalColumn "Name" give
						// "Job.Name".
						string colName = string.Format("{0}.{1}", row["OriginalTable"], row["OriginalColumn"]);
						if (row.Table.Columns.Contains("AliasColumn"))
						{
							string aliasName = row["AliasColumn"].ToString();
							// Aliases not present in the first result table are skipped, so a
							// partial map tags only the columns it finds.
							if (dataSet.Tables[0].Columns.Contains(aliasName))
							{
								// Add throws if the column already has this property, so each
								// column can be tagged only once.
								dataSet.Tables[0].Columns[aliasName].ExtendedProperties.Add("OriginalColumnName", colName);
							}
						}
                    }
				}
			}
		}

        protected override void FillSchema(DataSet dataset, IDataAdapter adapter)
        {
            if (dataset == null)
                return;

            // Adapters of any other type leave the schema as filled.
            tsDbDataAdapter dataAdapter = adapter as tsDbDataAdapter;

            if (dataAdapter != null)
            {
                // Matches any command text with at least two semicolons. For example, "a;b;c"
                // matches, while a bare where clause with none does not.
                Regex r = new Regex("(?'actualDataStoredProcedureCall'.*;.*;.*)");
                Match m = r.Match(dataAdapter.SelectCommand.CommandText);
                //if this is not a stored procedure and the result set does not have two semicolon, the where clause was provided only
                //return the dataset.
                if (!m.Success)
                    return;

                // The metadata loader is loaded by assembly name and created by type name at run
                // time, so this assembly has no compile-time reference to it.
                Assembly a = Assembly.Load(metaData);
                IMetaDataLoader loader = (IMetaDataLoader)a.CreateInstance("Sage.Data.CRE.MetaDataLoader");

                tsDbCommand aliasMap = dataAdapter.SelectCommand.Connection.CreateCommand();
                aliasMap.CommandText = aliasSP;
                aliasMap.CommandType = CommandType.StoredProcedure;
                aliasMap.Parameters.Add(new tsDbDataParameter(StoredProcedureParam, dataAdapter.SelectCommand.CommandText));
                int aliasNumRows = 0;
                DataSet map = aliasMap.Execute(out aliasNumRows) as DataSet;

                //now fill the metadata info for all columns
                String primaryKeyTable = dataset.Tables[0].TableName;
                // With alias rows, nullability and length come per aliased column from its
                // original table and column, and the primary-key table is read from the map's
                // extended properties. Without them, the first result table's name is used and
                // every field of that table is applied directly.
                if (aliasNumRows != 0)
                {
                    primaryKeyTable = map.Tables[0].ExtendedProperties["PrimaryKeyTable"].ToString();

                    foreach (DataRow row in map.Tables[0].Rows)
                    {
                        IDataField f = loader.GetMetaDataField(string.Format("{0}.{1}",
                            row["OriginalTable"], row["OriginalColumn"]));

                        // The indexer assumes each AliasColumn exists in the result.
                        dataset.Tables[0].Columns[row["AliasColumn"].ToString()].AllowDBNull = f.AllowDBNull;
                        if (f.DataType == typeof(string))
                            dataset.Tables[0].Columns[row["AliasColumn"].ToString()].MaxLength =
                                GetMaxLength(f, aliasMap.Connection);
                    }
                }
                else //let do the same thing but without alias
                {
                    ArrayList fields = new ArrayList();
                    loader.GetMetaData(primaryKeyTable).GetAllFields(fields);

                    foreach (IDataField f in fields)
                    {
                        // Assumes every metadata field of the table has a matching result column.
                        dataset.Tables[0].Columns[f.ColumnName].AllowDBNull = f.AllowDBNull;
                        if (f.DataType == typeof(string))
                            dataset.Tables[0].Columns[f.ColumnName].MaxLength = GetMaxLength(f, aliasMap.Connection);
                    }
                }

                //now set the primary key(s) 
                IMetaDataTable primaryTable = loader.GetMetaData(primaryKeyTable);

                // Each primary key name must be a result column, or a null column enters the key
                // array.
                StringCollection primaryKeys = new StringCollection();
                primaryTable.GetPrimaryKeys(primaryKeys);

                List<DataColumn> columns = new List<DataColumn>();
                foreach (String key in primaryKeys)
                {
                    columns.Add(dataset.Tables[0].Columns[key]);
                }
                dataset.Tables[0].PrimaryKey = columns.ToArray();
            }
        }

        /// <summary>
        /// Returns the column size, or the formatted width when a correspondence code is set.
        /// </summary>
        private int GetMaxLength(IDataField field, tsDbConnection connection)
        {
            int maxLength = field.ColumnSize;
            if (field.CorrespondenceCode != 0)
            {
                // The probe string holds ColumnSize 'k' characters. For example, size 6 gives
                // "kkkkkk", and the formatted length becomes the max length.
                string temp = new string('k', field.ColumnSize);
                if (connection != null)
                {
                    IDataBridgeFormatting dh = connection.DataBridge as IDataBridgeFormatting;
                    // Without a connection or a formatting bridge, the plain column size is kept.
                    if (dh != null)
                    {
                        string formattedString = dh.FormatField(field.CorrespondenceCode, field.SectionNumber, temp, true);
                        maxLength = formattedString.Length;
                    }
                }
            }
            return maxLength;
        }

		protected override IDbConnection CreateConnection(string connectionString)
		{
			// Pooled by connection string. The cast below assumes the pool yields tsDbConnection.
			IDbConnection connection =  _connectionPool.GetConnection(connectionString);

			tsDbConnection dbConnection = connection as tsDbConnection;
			// The pair is taken off before it is added, so a reused pooled connection holds it once.
			dbConnection.ConnectionRefreshed -= new ConnectionRefreshedEventHandler(this.tsDbConnection_ConnectionRefreshed);
			dbConnection.TableChanged -= new TableChangedHandler(this.tsDbConnection_TableChanged);
			dbConnection.ConnectionRefreshed += new ConnectionRefreshedEventHandler(this.tsDbConnection_ConnectionRefreshed);
			dbConnection.TableChanged += new TableChangedHandler(this.tsDbConnection_TableChanged);

			return connection;
		}

		protected override IDbDataAdapter CreateDataAdapter(IDbCommand selectCommand)
		{
			IDbDataAdapter adapter = new tsDbDataAdapter();
			adapter.SelectCommand = selectCommand;
			return adapter;
		}


		/// <summary>
		/// Does Insert/Update/Delete on the rows of the mapped table that are in the given rowState
		/// </summary>
		/// <param name="dataSet">The DataSet being updated</param>
		/// <param name="rowState">The state of the rows being updated</param>
		/// <param name="adapter">The DataAdapter object being used</param>
		public override void Update(DataSet dataSet, DataViewRowState rowState, IDataAdapter adapter)
		{
			// Rows come from the DataSet table mapped to "Table", filtered to the requested row
			// state only.
			string dataSetTable = ((DataTableMapping)adapter.TableMappings["Table"]).DataSetTable;
			DataTable table = dataSet.Tables[dataSetTable];
			DataRow[] rows = table.Select(null, null, rowState);

			tsDbDataAdapter dataAdapter = adapter as tsDbDataAdapter;
			// Only tsDbDataAdapter exposes the row events forwarded below.
			if (dataAdapter == null)
                throw new InvalidOperationException();

			// The lambdas forward the adapter's events to this provider's own RowUpdated and
			// RowUpdating subscribers.
			RowUpdatedHandler onRowUpdated = new RowUpdatedHandler((sender, e) => { this.RaiseRowUpdated(sender, e); });
			RowUpdatingHandler onRowUpdating = new RowUpdatingHandler((sender, e) => { this.RaiseRowUpdating(sender, e); });
			
			try
			{
				dataAdapter.RowUpdated += onRowUpdated;
				dataAdapter.RowUpdating += onRowUpdating;

				dataAdapter.Update(rows);
			}
			finally
			{
				// Detaching in finally keeps a reused adapter from forwarding events twice, even
				// when Update throws.
				dataAdapter.RowUpdated -= onRowUpdated;
				dataAdapter.RowUpdating -= onRowUpdating;
			}
		}

		/// <summary>
		/// Do Insert/Update/Delete on database, calls DataAdapter.Update(DataSet)
		/// Note: This usage will to Insert/Update/Delete on all rows of all tables of dataSet
		/// </summary>
		/// <param name="dataSet">The DataSet being updated</param>
		/// <param name="adapter">The DataAdapter object being used</param>
		public override void Update(DataSet dataSet, IDataAdapter adapter)
		{
			// Same forwarding as the row-state overload, but every row of every table is sent.
			tsDbDataAdapter dataAdapter = adapter as tsDbDataAdapter;
			if (dataAdapter == null)
                throw new InvalidOperationException();

			RowUpdatedHandler onRowUpdated = new RowUpdatedHandler((sender, e) => { this.RaiseRowUpdated(sender, e); });
			RowUpdatingHandler onRowUpdating = new RowUpdatingHandler((sender, e) => { this.RaiseRowUpdating(sender, e); });
			
			try
			{
				dataAdapter.RowUpdated += onRowUpdated;
				dataAdapter.RowUpdating += onRowUpdating;

                dataAdapter.Update(dataSet);
			}
			finally
			{
				dataAdapter.RowUpdated -= onRowUpdated;
				dataAdapter.RowUpdating -= onRowUpdating;
			}
		}

		protected override void BuildUpdateCommands(IDbDataAdapter adapter)
		{
			// Unlike DataSetAccessProvider, this only attaches the builder to the adapter and
			// assigns no commands here.
			tsDbCommandBuilder builder = new tsDbCommandBuilder();
			builder.DataAdapter = (tsDbDataAdapter) adapter;
		}

		// binds the parameters and rewrites the tokenized parameters as SQL parameter names
		protected override string BindParametersToCommandText(IDbCommand command, string commandText, WorkingSet parameters)
		{
			// The base class fills the command's parameters first. Then the tokens are rewritten
			// in the text.
			base.BuildParametersCollection(command, commandText, parameters);
			return FormatTokenizedParametersAsSQL(commandText);
		}

		private static string FormatTokenizedParametersAsSQL(string commandText)
		{
			string sqlCommandText = commandText;
            Sage.Data.AOF.ParameterInfo[] parameters = ParameterConstructor.GetFullParameterDefinitions(commandText);

			foreach (Sage.Data.AOF.ParameterInfo entry in parameters)
			{
				// Keeps the text from the '@' up to, but not including, the first ']'. For
				// example, the token "[@Id]" becomes "@Id".
				sqlCommandText = sqlCommandText.Replace(entry.Token, entry.Token.Substring(entry.Token.IndexOf('@'), entry.Token.IndexOf(']') - entry.Token.IndexOf('@')) );
			}
			return sqlCommandText;
		}

		protected override DataSet FillDataSet(IDbCommand command)
		{
			
			// Receives the affected-row count, which is ignored here.
			int notUsed; // flags no records affected when returning record sets or XML fragments
			DataSet dataSet = (DataSet) ((tsDbCommand)command).Execute(out notUsed);

			// Alias tagging runs only on a non-null result.
			if (dataSet != null)
				SetColumnAliases(dataSet, (tsDbCommand)command);

            return dataSet;
		}

		public override void ReleaseConnection(IDbConnection connection)
		{
			// While a transaction is active, the connection stays out of the pool.
			if (!this.HaveActiveTransaction())
				_connectionPool.ReleaseConnection(connection); 
		}


		public override void BeginUpdate(IDbConnection connection)
		{
			tsDbConnection dbConnection = connection as tsDbConnection;

			// Paired with StopTableCaching in EndUpdate. Connections of other types are ignored.
			if (dbConnection != null)
				dbConnection.StartTableCaching();
		}


		public override void EndUpdate(IDbConnection connection)
		{
			tsDbConnection dbConnection = connection as tsDbConnection;

			if (dbConnection != null)
				dbConnection.StopTableCaching();
		}

		#endregion Overridden Methods

		#region IDataAccessProvider

		/// <summary>
		/// Raised from the ConnectionRefreshed handler attached in CreateConnection.
		/// </summary>
		public override event RefreshDataHandler RefreshData;

		/// <summary>
		/// Re-raised with the connection as sender when a pooled connection reports a table change.
		/// </summary>
		public override event DatabaseTableChangedHandler TableChanged;
		#endregion

        public void RemoveConnections(string connectionString)
        {
            _connectionPool.RemoveConnections(connectionString);
        }

		private void tsDbConnection_ConnectionRefreshed(object sender, System.EventArgs e)
		{
			if (RefreshData != null)
				RefreshData(this);
		}

		private void tsDbConnection_TableChanged(object sender, string tableName)
		{
			if (TableChanged != null)
				TableChanged(sender, tableName);
		}

		#region ISupportUpdateNotification events

		/// <summary>
		/// These hide the base events. The Raise methods below fire these, not the base ones.
		/// </summary>
		public new virtual event RowUpdatingHandler RowUpdating;

		public new virtual event RowUpdatedHandler RowUpdated;
		#endregion

		private void RaiseRowUpdating(object sender, RowUpdatingEventArgs e)
		{
			if (RowUpdating != null)
				RowUpdating(sender, e);
		}

		private void RaiseRowUpdated(object sender, RowUpdatedEventArgs e)
		{
			if (RowUpdated != null)
				RowUpdated(sender, e);
		}
	}
}
