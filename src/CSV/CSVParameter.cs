using System;
using System.ComponentModel;
using System.Data;

using Sage.Data.CRE;

namespace Sage.Data.CSV
{
	/// <summary>
	/// A parameter of a CSVCommand.
	/// </summary>
	public class CSVParameter : xSQLParameter
	{
		/// <summary>
		/// Creates an empty parameter.
		/// </summary>
		public CSVParameter()
		{
		}

		/// <summary>
		/// Creates a parameter with a value.
		/// </summary>
		public CSVParameter(string name, object value) : base(name, value)
		{
		}

		/// <summary>
		/// Creates a parameter filled from a row column; the container is not used.
		/// </summary>
		public CSVParameter(IContainer container, string name, Type type, int size, string sourceColumn, ParameterDirection direction, DataRowVersion version)
			: base(name, type, size, sourceColumn, direction, version)
		{
		}

		/// <summary>
		/// Creates a parameter filled from a row column.
		/// </summary>
		public CSVParameter(string name, Type type, int size, string sourceColumn, ParameterDirection direction, DataRowVersion version)
			: base(name, type, size, sourceColumn, direction, version)
		{
		}
	}
}
