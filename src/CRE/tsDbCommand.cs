using System.Data.Common;

using Microsoft.Data.Sqlite;

namespace Sage.Data.CRE
{
	/// <summary>
	/// A command on a tsDbConnection.
	/// </summary>
	public class tsDbCommand : xSQLCommand
	{
		/// <summary>
		/// Gets or sets the connection.
		/// </summary>
		public new tsDbConnection Connection
		{
			get { return (tsDbConnection)base.Connection; }
			set { base.Connection = value; }
		}

		/// <summary>
		/// Runs the command after telling the connection's listeners of changes by other
		/// connections; engine failures are raised as the connection translates them.
		/// </summary>
		public override object Execute(out int rows)
		{
			try
			{
				Connection.CheckRefreshed();
				return base.Execute(out rows);
			}
			catch (SqliteException e)
			{
				throw Connection.TranslateException(e, CommandText);
			}
		}

		/// <summary>
		/// Creates a tsDbDataParameter.
		/// </summary>
		protected override DbParameter CreateDbParameter()
		{
			return new tsDbDataParameter();
		}
	}
}
