using System;
using System.Data;
using System.Security;
using System.Text.RegularExpressions;

using Microsoft.Data.Sqlite;

using Sage.Data.CRE.Transactional;

namespace Sage.Data.CRE
{
	/// <summary>
	/// A connection to a data folder of the database engine, through its data bridge.
	/// </summary>
	public class tsDbConnection : xSQLConnection
	{
		private DataBridge _dataBridge;
		private IDbTransaction _tableCache;

		/// <summary>
		/// Raised before a read when another connection changed the data since this one last read it.
		/// </summary>
		public event ConnectionRefreshedEventHandler ConnectionRefreshed;

		/// <summary>
		/// Raised after this connection wrote a table.
		/// </summary>
		public event TableChangedHandler TableChanged;

		/// <summary>
		/// Gets the engine's data bridge, set when the connection opens.
		/// </summary>
		public object DataBridge
		{
			get { return _dataBridge; }
		}

		/// <summary>
		/// Creates a command on this connection.
		/// </summary>
		public new tsDbCommand CreateCommand()
		{
			return (tsDbCommand)CreateDbCommand();
		}

		/// <summary>
		/// Holds the writes that follow in one transaction, until StopTableCaching.
		/// </summary>
		public void StartTableCaching()
		{
			_tableCache = BeginTransaction();
		}

		/// <summary>
		/// Commits the writes held since StartTableCaching.
		/// </summary>
		public void StopTableCaching()
		{
			_tableCache.Commit();
			_tableCache = null;
		}

		/// <summary>
		/// Opens the connection, reads from it and closes it; throws when any of that fails.
		/// </summary>
		public void TestConnection()
		{
			Open();
			try
			{
				tsDbCommand command = CreateCommand();
				command.CommandText = "SELECT COUNT(*) FROM \"sqlite_master\"";
				command.ExecuteScalar();
			}
			finally
			{
				Close();
			}
		}

		/// <summary>
		/// Opens the data folder's database through a new data bridge.
		/// </summary>
		protected override SqliteConnection OpenStore()
		{
			_dataBridge = new DataBridge(ConnectionString);
			int status;
			SqliteConnection store = _dataBridge.Open(out status);
			if (store == null)
				throw new TSMarshalDataException((tsErrorCodes)status, "Open " + _dataBridge.DataFolder, _dataBridge.DataFolder, "The data folder could not be opened (status " + status + ").");
			return store;
		}

		/// <summary>
		/// Creates a tsDbCommand on this connection.
		/// </summary>
		protected override System.Data.Common.DbCommand CreateDbCommand()
		{
			tsDbCommand command = new tsDbCommand();
			command.Connection = this;
			return command;
		}

		/// <summary>
		/// Raises TableChanged.
		/// </summary>
		protected internal override void OnTableChanged(string tableName)
		{
			if (TableChanged != null)
				TableChanged(this, tableName);
		}

		/// <summary>
		/// Raises ConnectionRefreshed when the bridge reports a change by another connection.
		/// </summary>
		internal void CheckRefreshed()
		{
			if (Store != null && _dataBridge.Refreshed(Store) && ConnectionRefreshed != null)
				ConnectionRefreshed(this, EventArgs.Empty);
		}

		/// <summary>
		/// Turns an engine failure of the command text into a SecurityException for a refused
		/// write, else a TSMarshalDataException naming the operation and table, as "Read QXM".
		/// </summary>
		internal Exception TranslateException(SqliteException exception, string commandText)
		{
			int status = Sage.Data.CRE.DataBridge.GetStatus(exception);
			if (status == (int)tsErrorCodes.StatusCode_ACCESS_DENIED)
				return new SecurityException("The data in " + _dataBridge.DataFolder + " can only be read: " + exception.Message, exception);

			Match match = Regex.Match(commandText, @"^\s*(\w+)(?:.*?\b(?:FROM|INTO|UPDATE)\s+""?(\w+))?", RegexOptions.IgnoreCase | RegexOptions.Singleline);
			string verb = match.Groups[1].Value.ToUpperInvariant();
			string operation = (verb == "SELECT") ? "Read" : (verb.Length > 0 ? verb.Substring(0, 1) + verb.Substring(1).ToLowerInvariant() : verb);
			if (match.Groups[2].Success)
				operation += " " + match.Groups[2].Value;
			return new TSMarshalDataException((tsErrorCodes)status, operation, _dataBridge.DataFolder, exception.Message);
		}
	}
}
