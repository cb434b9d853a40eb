using System;
using System.Data;
using System.Data.Common;

using Microsoft.Data.Sqlite;

namespace Sage.Data.CRE
{
	/// <summary>
	/// Shared command of the xSQL families: every execution runs through Execute, which hands
	/// the text and parameters to xSQLController.
	/// </summary>
	public abstract class xSQLCommand : DbCommand
	{
		private string _commandText = string.Empty;
		private CommandType _commandType = CommandType.Text;
		private xSQLConnection _connection = null;
		private DbTransaction _transaction = null;
		private SqliteParameterCollection _parameters = new SqliteCommand().Parameters;

		#region Properties

		/// <summary>
		/// Gets or sets the xSQL text, or the stored procedure call.
		/// </summary>
		public override string CommandText
		{
			get
			{
				return _commandText;
			}
			set
			{
				_commandText = value;
			}
		}

		/// <summary>
		/// Gets or sets Text or StoredProcedure.
		/// </summary>
		public override CommandType CommandType
		{
			get
			{
				return _commandType;
			}
			set
			{
				_commandType = value;
			}
		}

		/// <summary>
		/// Not used.
		/// </summary>
		public override int CommandTimeout
		{
			get
			{
				return 0;
			}
			set
			{
			}
		}

		/// <summary>
		/// Not used.
		/// </summary>
		public override bool DesignTimeVisible
		{
			get
			{
				return false;
			}
			set
			{
			}
		}

		/// <summary>
		/// Always None: no results are copied back to the updated row.
		/// </summary>
		public override UpdateRowSource UpdatedRowSource
		{
			get
			{
				return UpdateRowSource.None;
			}
			set
			{
			}
		}

		/// <summary>
		/// Gets or sets the connection, an xSQLConnection.
		/// </summary>
		protected override DbConnection DbConnection
		{
			get
			{
				return _connection;
			}
			set
			{
				_connection = (xSQLConnection) value;
			}
		}

		/// <summary>
		/// Gets the parameters.
		/// </summary>
		protected override DbParameterCollection DbParameterCollection
		{
			get
			{
				return _parameters;
			}
		}

		/// <summary>
		/// Kept but not used: transactions run on the connection's store.
		/// </summary>
		protected override DbTransaction DbTransaction
		{
			get
			{
				return _transaction;
			}
			set
			{
				_transaction = value;
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// Runs the command: a DataSet when rows are returned, else null with the rows affected.
		/// A closed connection is opened for the call and closed again.
		/// </summary>
		public virtual object Execute(out int rows)
		{
			bool opened = (_connection.State == ConnectionState.Closed);
			if(opened)
			{
				_connection.Open();
			}
			try
			{
				xSQLController controller = new xSQLController();
				object result = controller.Execute(_connection.Store, _commandText, _commandType, _parameters, out rows);
				if(controller.ChangedTable != null)
				{
					_connection.OnTableChanged(controller.ChangedTable);
				}
				return result;
			}
			finally
			{
				if(opened)
				{
					_connection.Close();
				}
			}
		}

		/// <summary>
		/// Runs the command and returns the rows affected.
		/// </summary>
		public override int ExecuteNonQuery()
		{
			int rows;
			Execute(out rows);
			return rows;
		}

		/// <summary>
		/// Runs the command and returns the first cell of the first table, or null.
		/// </summary>
		public override object ExecuteScalar()
		{
			int rows;
			DataSet dataSet = Execute(out rows) as DataSet;
			if(dataSet == null || dataSet.Tables.Count == 0 || dataSet.Tables[0].Rows.Count == 0)
			{
				return null;
			}
			return dataSet.Tables[0].Rows[0][0];
		}

		/// <summary>
		/// Runs the command and reads its DataSet; an empty reader when no rows are returned.
		/// </summary>
		protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
		{
			int rows;
			DataSet dataSet = Execute(out rows) as DataSet;
			if(dataSet == null || dataSet.Tables.Count == 0)
			{
				return new DataTable().CreateDataReader();
			}
			return dataSet.CreateDataReader();
		}

		/// <summary>
		/// Not used.
		/// </summary>
		public override void Prepare()
		{
		}

		/// <summary>
		/// Not used.
		/// </summary>
		public override void Cancel()
		{
		}

		#endregion
	}
}
