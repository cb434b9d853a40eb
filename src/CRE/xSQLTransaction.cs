using System;
using System.Data;
using System.Data.Common;

using Microsoft.Data.Sqlite;

namespace Sage.Data.CRE
{
	/// <summary>
	/// A transaction run with raw BEGIN, COMMIT and ROLLBACK on the store of an xSQLConnection,
	/// so commands need no transaction object.
	/// </summary>
	public class xSQLTransaction : DbTransaction
	{
		private xSQLConnection _connection = null;

		/// <summary>
		/// Begins the transaction on the open connection.
		/// </summary>
		public xSQLTransaction(xSQLConnection connection)
		{
			_connection = connection;
			Run("BEGIN");
		}

		/// <summary>
		/// Gets the connection.
		/// </summary>
		protected override DbConnection DbConnection
		{
			get
			{
				return _connection;
			}
		}

		/// <summary>
		/// Gets the isolation level, always Serializable in SQLite.
		/// </summary>
		public override IsolationLevel IsolationLevel
		{
			get
			{
				return IsolationLevel.Serializable;
			}
		}

		/// <summary>
		/// Commits the transaction.
		/// </summary>
		public override void Commit()
		{
			Run("COMMIT");
		}

		/// <summary>
		/// Rolls the transaction back.
		/// </summary>
		public override void Rollback()
		{
			Run("ROLLBACK");
		}

		private void Run(string statement)
		{
			SqliteCommand command = _connection.Store.CreateCommand();
			command.CommandText = statement;
			command.ExecuteNonQuery();
		}
	}
}
