// Stand-in for the data-access part of the outside library Sage.Data.AOF: the accessor, the
// access providers' template and the working-set parameters, written from their callers.
using System;
using System.Collections;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Text.RegularExpressions;

namespace Sage.Data.AOF
{
	/// <summary>Raised when the data changed under a provider's connection.</summary>
	public delegate void RefreshDataHandler(object sender);

	/// <summary>Raised when a table was written.</summary>
	public delegate void DatabaseTableChangedHandler(object sender, string tableName);

	/// <summary>Raised before a row is written.</summary>
	public delegate void RowUpdatingHandler(object sender, RowUpdatingEventArgs e);

	/// <summary>Raised after a row is written.</summary>
	public delegate void RowUpdatedHandler(object sender, RowUpdatedEventArgs e);

	/// <summary>
	/// A provider that passes on its adapter's row events while it writes.
	/// </summary>
	public interface ISupportUpdateNotification
	{
		/// <summary>Raised before a row is written.</summary>
		event RowUpdatingHandler RowUpdating;

		/// <summary>Raised after a row is written.</summary>
		event RowUpdatedHandler RowUpdated;
	}

	/// <summary>
	/// A working-set parameter written in a query as the token [type@Name].
	/// </summary>
	public class ParameterInfo
	{
		private string _token;
		private string _name;

		/// <summary>
		/// Initializes a new instance for the token and the name in it.
		/// </summary>
		public ParameterInfo(string token, string name)
		{
			_token = token;
			_name = name;
		}

		/// <summary>Gets the token as written, as "[x@Name]".</summary>
		public string Token
		{
			get { return _token; }
		}

		/// <summary>Gets the name, the working-set key.</summary>
		public string Name
		{
			get { return _name; }
		}
	}

	/// <summary>
	/// Finds the working-set parameter tokens of a query.
	/// </summary>
	public sealed class ParameterConstructor
	{
		private ParameterConstructor()
		{
		}

		/// <summary>
		/// Gets each [type@Name] token of the text.
		/// </summary>
		public static ParameterInfo[] GetFullParameterDefinitions(string commandText)
		{
			MatchCollection matches = Regex.Matches(commandText, @"\[\w*@(\w+)\]");
			ParameterInfo[] parameters = new ParameterInfo[matches.Count];
			for (int i = 0; i < matches.Count; i++)
				parameters[i] = new ParameterInfo(matches[i].Value, matches[i].Groups[1].Value);
			return parameters;
		}
	}

	/// <summary>
	/// An access provider: the steps that DataAccessor runs, with plain ADO.NET defaults.
	/// </summary>
	public abstract class DataAccessProvider
	{
		private IDbTransaction _transaction;

		/// <summary>Raised when the data changed under the provider's connection.</summary>
		public virtual event RefreshDataHandler RefreshData;

		/// <summary>Raised when a table was written.</summary>
		public virtual event DatabaseTableChangedHandler TableChanged;

		/// <summary>Makes an open connection, or one that opens when used.</summary>
		protected internal abstract IDbConnection CreateConnection(string connectionString);

		/// <summary>Makes an adapter for the select command.</summary>
		protected internal abstract IDbDataAdapter CreateDataAdapter(IDbCommand selectCommand);

		/// <summary>Gives the adapter its insert, update and delete commands.</summary>
		protected internal abstract void BuildUpdateCommands(IDbDataAdapter adapter);

		/// <summary>
		/// Adds the working-set parameters and returns the text to run, each [type@Name] token
		/// written as "@Name".
		/// </summary>
		protected internal virtual string BindParametersToCommandText(IDbCommand command, string commandText, WorkingSet parameters)
		{
			BuildParametersCollection(command, commandText, parameters);
			foreach (ParameterInfo info in ParameterConstructor.GetFullParameterDefinitions(commandText))
				commandText = commandText.Replace(info.Token, "@" + info.Name);
			return commandText;
		}

		/// <summary>
		/// Adds a parameter "@Name" with the working set's value for each [type@Name] token.
		/// </summary>
		protected void BuildParametersCollection(IDbCommand command, string commandText, WorkingSet parameters)
		{
			foreach (ParameterInfo info in ParameterConstructor.GetFullParameterDefinitions(commandText))
			{
				IDbDataParameter parameter = command.CreateParameter();
				parameter.ParameterName = "@" + info.Name;
				parameter.Value = parameters.GetValue(info.Name);
				command.Parameters.Add(parameter);
			}
		}

		/// <summary>Runs the command into a new DataSet through the provider's adapter.</summary>
		protected internal virtual DataSet FillDataSet(IDbCommand command)
		{
			DataSet dataSet = new DataSet();
			CreateDataAdapter(command).Fill(dataSet);
			return dataSet;
		}

		/// <summary>Adds the source's schema (keys, lengths) to the filled DataSet.</summary>
		protected internal virtual void FillSchema(DataSet dataSet, IDataAdapter adapter)
		{
			adapter.FillSchema(dataSet, SchemaType.Mapped);
		}

		/// <summary>Gives back a connection that CreateConnection made.</summary>
		public virtual void ReleaseConnection(IDbConnection connection)
		{
			connection.Close();
			connection.Dispose();
		}

		/// <summary>Runs before the update commands are built.</summary>
		public virtual void BeginUpdate(IDbConnection connection)
		{
		}

		/// <summary>Runs after a write, even a failed one.</summary>
		public virtual void EndUpdate(IDbConnection connection)
		{
		}

		/// <summary>Writes every changed row of the mapped table.</summary>
		public virtual void Update(DataSet dataSet, IDataAdapter adapter)
		{
			adapter.Update(dataSet);
		}

		/// <summary>Writes the rows of the mapped table that are in the given state.</summary>
		public virtual void Update(DataSet dataSet, DataViewRowState rowState, IDataAdapter adapter)
		{
			string table = ((DataTableMapping)adapter.TableMappings["Table"]).DataSetTable;
			((DbDataAdapter)adapter).Update(dataSet.Tables[table].Select(null, null, rowState));
		}

		/// <summary>Begins a transaction on the connection; it stays active until EndTransaction.</summary>
		public void BeginTransaction(IDbConnection connection)
		{
			_transaction = connection.BeginTransaction();
		}

		/// <summary>Commits or rolls back the active transaction.</summary>
		public void EndTransaction(bool commit)
		{
			if (commit)
				_transaction.Commit();
			else
				_transaction.Rollback();
			_transaction = null;
		}

		/// <summary>Whether a transaction begun through BeginTransaction is active.</summary>
		protected bool HaveActiveTransaction()
		{
			return _transaction != null;
		}
	}

	/// <summary>
	/// Reads and writes data through the access provider that the connection info's provider name
	/// picks in DataAccessProviders.config.
	/// </summary>
	public class DataAccessor
	{
		private IConnectionInfo _connectionInfo;
		private DataAccessProvider _provider;

		/// <summary>
		/// Initializes a new instance for the connection info.
		/// </summary>
		public DataAccessor(IConnectionInfo connectionInfo)
		{
			_connectionInfo = connectionInfo;
			string mapFile = Path.Combine(AppContext.BaseDirectory, "DataAccessProviders.config");
			foreach (string line in File.ReadAllLines(mapFile))
			{
				if (line.StartsWith(connectionInfo.ProviderName + "="))
					_provider = (DataAccessProvider)Activator.CreateInstance(Type.GetType(line.Substring(line.IndexOf('=') + 1), true));
			}
			if (_provider == null)
				throw new NotSupportedException("No access provider for " + connectionInfo.ProviderName);
		}

		/// <summary>Gets the access provider, for its events.</summary>
		public DataAccessProvider Provider
		{
			get { return _provider; }
		}

		/// <summary>Runs a query and returns its first table.</summary>
		public DataTable GetDataTable(string query)
		{
			return GetDataSet(query, CommandType.Text, null).Tables[0];
		}

		/// <summary>
		/// Runs a query or a stored-procedure call; with a working set, its [type@Name] tokens are
		/// bound as parameters.
		/// </summary>
		public DataSet GetDataSet(string commandText, CommandType commandType, WorkingSet parameters)
		{
			IDbConnection connection = _provider.CreateConnection(_connectionInfo.ConnectionString);
			try
			{
				IDbCommand command = connection.CreateCommand();
				command.CommandType = commandType;
				command.CommandText = parameters == null ? commandText : _provider.BindParametersToCommandText(command, commandText, parameters);
				DataSet dataSet = _provider.FillDataSet(command);
				_provider.FillSchema(dataSet, _provider.CreateDataAdapter(command));
				return dataSet;
			}
			finally
			{
				_provider.ReleaseConnection(connection);
			}
		}

		/// <summary>Writes every changed row of the DataSet's first table back.</summary>
		public void Update(DataSet dataSet, string selectCommandText)
		{
			Update(dataSet, selectCommandText, null);
		}

		/// <summary>Writes the rows of the DataSet's first table that are in the given state back.</summary>
		public void Update(DataSet dataSet, string selectCommandText, DataViewRowState rowState)
		{
			Update(dataSet, selectCommandText, (object)rowState);
		}

		private void Update(DataSet dataSet, string selectCommandText, object rowState)
		{
			IDbConnection connection = _provider.CreateConnection(_connectionInfo.ConnectionString);
			try
			{
				IDbCommand command = connection.CreateCommand();
				command.CommandText = selectCommandText;
				IDbDataAdapter adapter = _provider.CreateDataAdapter(command);
				adapter.TableMappings.Add("Table", dataSet.Tables[0].TableName);
				_provider.BeginUpdate(connection);
				try
				{
					_provider.BuildUpdateCommands(adapter);
					if (rowState == null)
						_provider.Update(dataSet, adapter);
					else
						_provider.Update(dataSet, (DataViewRowState)rowState, adapter);
				}
				finally
				{
					_provider.EndUpdate(connection);
				}
			}
			finally
			{
				_provider.ReleaseConnection(connection);
			}
		}
	}
}
