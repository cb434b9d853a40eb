using System.Data;

using Sage.Data.AOF;
using Sage.Data.CRE;
using Sage.Data.CSV;

namespace Sage.Data.CRE
{
	/// <summary>
	/// Summary description for CSVAccessProvider.
	/// </summary>
	public class CSVAccessProvider : DataAccessProvider
	{
		/// <summary>
		/// This pool object keeps no state of its own; every instance shares the same static pool.
		/// </summary>
		private ConnectionPool _connectionPool =
			new ConnectionPool();
		/// <summary>
		/// Initializes a new instance of the <see cref="CSVAccessProvider"/> class.
		/// </summary>
		public CSVAccessProvider()
		{
		}
		/// <summary>
		/// Builds the update commands.
		/// </summary>
		/// <param name="adapter">The adapter.</param>
		protected override void BuildUpdateCommands(IDbDataAdapter adapter)
		{
			CSVCommandBuilder builder = new CSVCommandBuilder();
			// The cast assumes the adapter came from CreateDataAdapter; any other adapter type
			// throws.
			builder.DataAdapter = (CSVDataAdapter)adapter;
			// The commands are created from the builder after the adapter is set, so each one is
			// tied to that adapter.
			adapter.InsertCommand = (IDbCommand)builder.GetInsertCommand();	
			adapter.UpdateCommand = (IDbCommand)builder.GetUpdateCommand();	
			adapter.DeleteCommand = (IDbCommand)builder.GetDeleteCommand();	
		}
		/// <summary>
		/// Creates the connection.
		/// </summary>
		/// <param name="connectionString">The connection string.</param>
		/// <returns></returns>
		protected override IDbConnection CreateConnection(string connectionString)
		{
			CSVConnection connection = new CSVConnection();
			// The connection is set up through Initialize, not through the ConnectionString
			// property.
			connection.Initialize(connectionString);
			return connection;
		}
		/// <summary>
		/// Creates the data adapter.
		/// </summary>
		/// <param name="selectCommand">The select command.</param>
		/// <returns></returns>
		protected override IDbDataAdapter CreateDataAdapter(IDbCommand selectCommand)
		{
			IDbDataAdapter adapter = new CSVDataAdapter();
			adapter.SelectCommand = selectCommand;
			return adapter;
		}
	}
}
