/*
 * Wraps a ready-made SQL Server connection string under the "SQLServer" provider. It returns the
 * string unchanged.
 */
using Sage.Data.AOF;

namespace Sage.Data.CRE
{
	/// <summary>
	/// Connection information for the office SQL Server database.
	/// </summary>
	public class SolvinorOfficeConnectionInfo: ConnectionInfo
	{
		private string _connectionString;

		#region public Constructors

		public SolvinorOfficeConnectionInfo(string connectionstring)
			: base("SQLServer")
		{
			_connectionString = connectionstring;
		}
		#endregion // public Constructors
		#region protected "Methods"

		protected override string GetConnectionString()
		{
			return _connectionString;
		}
		/// <summary>
		/// The copy gets the connection string through the constructor. This is why SetInstanceData
		/// adds nothing beyond the base.
		/// </summary>
		protected override Sage.Data.AOF.IConnectionInfo CreateType()
		{
			return new SolvinorOfficeConnectionInfo(_connectionString);
		}
		protected override void SetInstanceData(ConnectionInfo connectionInfo)
		{
			base.SetInstanceData (connectionInfo);
		}
		#endregion // protected "Methods"
	}

}
