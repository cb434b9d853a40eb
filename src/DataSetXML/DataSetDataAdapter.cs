using System;
using System.Data.Common;

namespace Sage.Data.DataSetXML
{
	/// <summary>
	/// Data adapter for DataSetCommands.
	/// </summary>
	public class DataSetDataAdapter : DbDataAdapter
	{
		/// <summary>
		/// Creates an adapter.
		/// </summary>
		public DataSetDataAdapter()
		{
		}
	}
}
