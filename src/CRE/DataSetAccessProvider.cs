/*
 * Plugs DataSet XML data into the shared data-access pipeline. It supplies a DataSetConnection
 * initialized from the connection string, a DataSetDataAdapter around the select command, and
 * insert, update and delete commands taken from a DataSetCommandBuilder. BeginUpdate opens the
 * connection before updates run.
 */
using System.Data;

using Sage.Data.AOF;
using Sage.Data.DataSetXML;

namespace Sage.Data.CRE
{
	/// <summary>
	/// Data Access Provider providing access to DataSet XML data
	/// </summary>
	public class DataSetAccessProvider : DataAccessProvider
	{
		private ConnectionPool _connectionPool = new ConnectionPool();

		#region Constructors

		/// <summary>
		/// Default Constructor
		/// </summary>
		public DataSetAccessProvider()
		{
		}

		#endregion

		#region Overridden Methods

		protected override void BuildUpdateCommands(IDbDataAdapter adapter)
		{
			DataSetCommandBuilder builder = new DataSetCommandBuilder();
			// The builder needs the adapter attached before it can produce the three commands.
			builder.DataAdapter = (DataSetDataAdapter) adapter;
			adapter.InsertCommand = (IDbCommand) builder.GetInsertCommand();
			adapter.UpdateCommand = (IDbCommand) builder.GetUpdateCommand();
			adapter.DeleteCommand = (IDbCommand) builder.GetDeleteCommand();
		}

		protected override System.Data.IDbConnection CreateConnection(string connectionString)
		{
			// Each call builds and initializes a new connection rather than reusing one.
			DataSetConnection dataSetConnection = new DataSetConnection();
			dataSetConnection.Initialize(connectionString);
			return dataSetConnection;
		}

		protected override IDbDataAdapter CreateDataAdapter(IDbCommand selectCommand)
		{
			IDbDataAdapter adapter = new DataSetDataAdapter();
			adapter.SelectCommand = selectCommand;
			return adapter;
		}

		public override void BeginUpdate(IDbConnection connection)
		{
			connection.Open();
		}

		#endregion Overridden Methods
	}
}
