/*
 * Holds a data folder path for legacy POIV data under the "Pervasive" provider and renders it as a
 * "dbq=" connection string. Clones copy the path through SetInstanceData.
 */
using System;
using System.Globalization;

using Sage.Data.AOF;

namespace Sage.Data.CRE
{
	/// <summary>
	/// Connection information for legacy POIV data.
	/// </summary>
	public class LegacyPOIVConnectionInfo : ConnectionInfo
	{
		/// <summary>
		/// Starts empty, so an instance from the protected constructor renders as "dbq=;".
		/// </summary>
		private string _dataFolderPath = String.Empty;


		#region Protected Constructors

		protected LegacyPOIVConnectionInfo() {}

		#endregion // Protected Constructors


		#region Public Constructors

		public LegacyPOIVConnectionInfo(string dataFolderPath)
			: base("Pervasive")
		{
			_dataFolderPath = dataFolderPath;
		}

		#endregion // Public Constructors

		#region Public Properties

		/// <summary>
		/// Reads and writes the same folder path that GetConnectionString emits.
		/// </summary>
		public string Database
		{
			get { return _dataFolderPath; }
			set { _dataFolderPath = value; }
		}

		#endregion // Public Properties

		#region Private & Protected Methods

		protected override IConnectionInfo CreateType()
		{
			return new LegacyPOIVConnectionInfo();
		}


		protected override void SetInstanceData(ConnectionInfo connectionInfo)
		{
			base.SetInstanceData(connectionInfo);

            LegacyPOIVConnectionInfo target = connectionInfo as LegacyPOIVConnectionInfo;
			// The cast assumes the target came from CreateType.
			target._dataFolderPath = _dataFolderPath;
		}

		protected override string GetConnectionString()
		{
			// For example, the path C:\Data gives "dbq=C:\Data;".
			return string.Format(CultureInfo.CurrentCulture, "dbq={0};", _dataFolderPath);
		}
		#endregion	// Private & Protected Methods
	}
}
