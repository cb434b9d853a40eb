using System;
using System.Data.Common;

using Sage.Data.CRE;

namespace Sage.Data.CSV
{
	/// <summary>
	/// An xSQL command on a CSVConnection.
	/// </summary>
	public class CSVCommand : xSQLCommand
	{
		/// <summary>
		/// Creates a command.
		/// </summary>
		public CSVCommand()
		{
		}

		/// <summary>
		/// Creates a CSVParameter.
		/// </summary>
		protected override DbParameter CreateDbParameter()
		{
			return new CSVParameter();
		}
	}
}
