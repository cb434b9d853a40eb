using System;
using System.Data.Common;

using Sage.Data.CRE;

namespace Sage.Data.DataSetXML
{
	/// <summary>
	/// An xSQL command on a DataSetConnection.
	/// </summary>
	public class DataSetCommand : xSQLCommand
	{
		/// <summary>
		/// Creates a command.
		/// </summary>
		public DataSetCommand()
		{
		}

		/// <summary>
		/// Creates a DataSetParameter.
		/// </summary>
		protected override DbParameter CreateDbParameter()
		{
			return new DataSetParameter();
		}
	}
}
