// Stand-in for the Pervasive database engine: the data bridge that tsDbConnection talks to.
// Each data folder (dbq) holds one SQLite database file; dbq=local is the folder that the
// environment variable CRE_LOCAL_DATA names. The stand-in knows no registered developer ids, so
// every database opens read-only and a write is refused. Failures are Btrieve status numbers.
using System;
using System.Data.Common;
using System.IO;

using Microsoft.Data.Sqlite;

namespace Sage.Data.CRE
{
	/// <summary>
	/// Formats field values by correspondence code.
	/// </summary>
	public interface IDataBridgeFormatting
	{
		/// <summary>
		/// Formats a value as the correspondence code and section give.
		/// </summary>
		string FormatField(int correspondenceCode, int sectionNumber, string value, bool forDisplay);
	}

	/// <summary>
	/// The engine's bridge to the data folder of one connection string.
	/// </summary>
	public class DataBridge
	{
		/// <summary>The database file in each data folder.</summary>
		public const string DatabaseFileName = "tsData.db";

		private const int StatusInvalidOperation = 1;
		private const int StatusDuplicateKey = 5;
		private const int StatusFileNotFound = 12;
		private const int StatusNotADataFile = 30;
		private const int StatusDirectoryError = 35;
		private const int StatusAccessDenied = 46;
		private const int StatusFileLocked = 85;

		private string _dataFolder;
		private long _dataVersion = -1;

		/// <summary>
		/// Initializes a bridge for the connection string's dbq folder.
		/// </summary>
		public DataBridge(string connectionString)
		{
			DbConnectionStringBuilder builder = new DbConnectionStringBuilder(true);
			builder.ConnectionString = connectionString;
			_dataFolder = (string)builder["dbq"];
			if (string.Equals(_dataFolder, "local", StringComparison.OrdinalIgnoreCase))
				_dataFolder = Environment.GetEnvironmentVariable("CRE_LOCAL_DATA");
		}

		/// <summary>
		/// Gets the data folder.
		/// </summary>
		public string DataFolder
		{
			get { return _dataFolder; }
		}

		/// <summary>
		/// Opens the folder's database read-only; returns null with the status when the folder
		/// (35) or its database (12) is missing.
		/// </summary>
		public SqliteConnection Open(out int status)
		{
			status = 0;
			if (string.IsNullOrEmpty(_dataFolder) || !Directory.Exists(_dataFolder))
				status = StatusDirectoryError;
			else if (!File.Exists(Path.Combine(_dataFolder, DatabaseFileName)))
				status = StatusFileNotFound;
			if (status != 0)
				return null;

			SqliteConnectionStringBuilder builder = new SqliteConnectionStringBuilder();
			builder.DataSource = Path.Combine(_dataFolder, DatabaseFileName);
			builder.Mode = SqliteOpenMode.ReadOnly;
			builder.Pooling = false;
			SqliteConnection connection = new SqliteConnection(builder.ConnectionString);
			connection.Open();
			_dataVersion = -1;
			return connection;
		}

		/// <summary>
		/// Whether another connection changed the database since this one last asked.
		/// </summary>
		public bool Refreshed(SqliteConnection connection)
		{
			SqliteCommand command = connection.CreateCommand();
			command.CommandText = "PRAGMA data_version";
			long version = (long)command.ExecuteScalar();
			bool refreshed = _dataVersion >= 0 && version != _dataVersion;
			_dataVersion = version;
			return refreshed;
		}

		/// <summary>
		/// Gets the Btrieve status of a SQLite failure; a refused write is 46 (access denied).
		/// </summary>
		public static int GetStatus(SqliteException exception)
		{
			switch (exception.SqliteErrorCode)
			{
				case 8:		// SQLITE_READONLY
					return StatusAccessDenied;
				case 5:		// SQLITE_BUSY
				case 6:		// SQLITE_LOCKED
					return StatusFileLocked;
				case 19:	// SQLITE_CONSTRAINT
					return StatusDuplicateKey;
				case 26:	// SQLITE_NOTADB
					return StatusNotADataFile;
				default:
					return exception.Message.Contains("no such table") ? StatusFileNotFound : StatusInvalidOperation;
			}
		}
	}
}
