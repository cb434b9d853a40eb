using Sage.Data.AOF;

namespace Sage.Data.CRE
{
	/// <summary>
	/// Connection information for DataSet data.
	/// </summary>
	public class DataSetConnectionInfo : ConnectionInfo
	{
		private string _connectionString;

		#region protected Constructors

		protected DataSetConnectionInfo()
		{
		}

		#endregion // protected Constructors

		#region public Constructors

		/// <summary>
		/// Registers under the provider name "DataSet" and keeps the string it is given as the
		/// whole connection string.
		/// </summary>
		public DataSetConnectionInfo(string connectionstring)
			: base("DataSet")
		{
			_connectionString = connectionstring;
		}

		#endregion // public Constructors
		#region protected "Methods"

		/// <summary>
		/// Returns an empty instance made with the protected constructor. SetInstanceData then
		/// copies _connectionString onto such a target.
		/// </summary>
		protected override IConnectionInfo CreateType()
		{
			return new DataSetConnectionInfo();
		}


		protected override void SetInstanceData(ConnectionInfo connectionInfo)
		{
			base.SetInstanceData (connectionInfo);

            DataSetConnectionInfo target = connectionInfo as DataSetConnectionInfo;
			// The cast assumes the target is a DataSetConnectionInfo, as CreateType produces.
			target._connectionString = _connectionString;
		}

		protected override string GetConnectionString()
		{
			return _connectionString;
		}
		#endregion // protected "Methods"
	}

}
