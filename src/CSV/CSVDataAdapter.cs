using System;
using System.Data.Common;

namespace Sage.Data.CSV
{
	/// <summary>
	/// Data adapter for CSVCommands.
	/// </summary>
	public class CSVDataAdapter : DbDataAdapter
	{
		/// <summary>
		/// Creates an adapter.
		/// </summary>
		public CSVDataAdapter()
		{
		}
	}
}
