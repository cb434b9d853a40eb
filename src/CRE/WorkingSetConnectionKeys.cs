namespace Sage.Data.CRE
{
	/// <summary>
	/// Keys under which the connection information is held in the working set.
	/// </summary>
	public sealed class WorkingSetConnectionKeys
	{
		private WorkingSetConnectionKeys() {}

		#region Properties

		/// <summary>
		/// These key names must match ConnectionInfoType member names, because SetConnectionInfo
		/// parses them into that enum.
		/// </summary>
		public static string AccountingConnection
			{ get { return "CREAccountingConnectionInfo"; } }

		public static string SolvinorOfficeConnection
			{ get { return "SolvinorOfficeConnectionInfo"; } }

		public static string EstimatingEstimateConnection
			{ get { return "CREEstimatingEstimateConnectionInfo"; } }

		public static string EstimatingDatabaseConnection
			{ get { return "CREEstimatingDatabaseConnectionInfo"; } }

		public static string SystemConnection
			{ get { return "CRESystemConnectionInfo"; } }

		public static string SMConnection
			{ get { return "SMConnectionInfo"; } }

		public static string LegacyPOIVConnection
			{ get { return "LegacyPOIVConnectionInfo"; } }

		#endregion
	}
}
