using Sage.Data.AOF;

namespace Sage.Data.CRE
{
	/// <summary>
	/// A CSV specific connection info.
	/// </summary>
	public class CSVConnectionInfo : ConnectionInfo
	{
		/// <summary>
		/// Copied to clones but never read in this class.
		/// </summary>
		private string _filePath = string.Empty;
		/// <summary>
		/// Defaults to true for new instances; clones copy the current value.
		/// </summary>
		private bool _selfdefined = true;
		private string _connectionString = string.Empty;

		/// <summary>
		/// Used only by CreateType to make clones, which then get their data from SetInstanceData.
		/// </summary>
		protected CSVConnectionInfo()
		{
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="CSVConnectionInfo"/> class.
		/// </summary>
		/// <param name="connectionString">The connection string.</param>
		public CSVConnectionInfo(string connectionString) : base("CSVFile")
		{
			_connectionString = connectionString;
		}

		/// <summary>
		/// Gets or sets the database.
		/// </summary>
		/// <value>The database.</value>
		public string Database
		{
			get
			{
				// "Database" returns the whole connection string, not a path taken from it.
				return _connectionString;
			}
			set
			{
				_connectionString = value;
			}
		}

		/// <summary>
		/// Gets or sets the self defined.
		/// </summary>
		/// <value>The self defined.</value>
		public bool SelfDefined
		{
			get
			{
				return _selfdefined;
			}
			set
			{
				_selfdefined = value;
			}
		}

		/// <summary>
		/// Creats the type.
		/// </summary>
		/// <returns></returns>
		protected override IConnectionInfo CreateType()
		{
			// Clones keep the derived type; their fields are filled in afterwards by
			// SetInstanceData.
			return new CSVConnectionInfo();
		}
		/// <summary>
		/// Sets the instance data.
		/// </summary>
		/// <param name="connectionInfo">The connection info.</param>
		protected override void SetInstanceData(ConnectionInfo connectionInfo)
		{
			base.SetInstanceData(connectionInfo);

			CSVConnectionInfo localConnectionInfo =
				connectionInfo as CSVConnectionInfo;

			localConnectionInfo._connectionString = _connectionString;
			localConnectionInfo._filePath = _filePath;
			localConnectionInfo._selfdefined = _selfdefined;
		}
		/// <summary>
		/// Gets the connection string.
		/// </summary>
		/// <returns></returns>
		protected override string GetConnectionString()
		{
			// Returned exactly as given, with no provider prefix or flags added.
			return _connectionString;
		}
	}
}
