/*
 * Holds a server name and server DSN under the "Pervasive" provider and renders them as a
 * key=value connection string. SetInstanceData copies both fields onto a clone made by CreateType.
 */
using System;

using Sage.Data.AOF;

namespace Sage.Data.CRE
{
	/// <summary>
	/// Connection information for Service connections.
	/// </summary>
	public class SMConnectionInfo : ConnectionInfo
	{
		/// <summary>
		/// Both fields start empty, so a blank instance renders as "ServerName=;ServerDSN=".
		/// </summary>
		private string _ServerDSN = String.Empty;
		private string _ServerName = String.Empty;

		#region protected Constructors

		protected SMConnectionInfo() {}

		#endregion // protected Constructors

		#region public Constructors

		/// <summary>
		/// CurrentConnectionInfo builds this from its string-argument SetSMConnectionInfo overload.
		/// </summary>
		public SMConnectionInfo(string serverName, string serverDSN)
			: base("Pervasive")
		{
			_ServerName = serverName;
			_ServerDSN = serverDSN;
		}

		#endregion // public Constructors

		#region Public Properties

		public string ServerName
		{
			get { return _ServerName; }
			set { _ServerName = value; }
		}


		public string ServerDSN
		{
			get { return _ServerDSN; }
			set { _ServerDSN = value; }
		}
		#endregion

		#region protected "Methods"

		protected override IConnectionInfo CreateType()
		{
			return new SMConnectionInfo();
		}


		protected override void SetInstanceData(ConnectionInfo connectionInfo)
		{
			base.SetInstanceData (connectionInfo);

            SMConnectionInfo target = connectionInfo as SMConnectionInfo;
			// The cast assumes the target came from CreateType.
			target._ServerName = _ServerName;
			target._ServerDSN = _ServerDSN;
		}

		protected override string GetConnectionString()
		{
			// For example, server "SRV" and DSN "DSN1" give "ServerName=SRV;ServerDSN=DSN1". A
			// null field renders as empty.
			return "ServerName=" + _ServerName + ";" + "ServerDSN=" + _ServerDSN;
		}
		#endregion
	}

}
