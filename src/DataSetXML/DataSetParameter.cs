using System;
using System.ComponentModel;
using System.Data;

using Sage.Data.CRE;

namespace Sage.Data.DataSetXML
{
	/// <summary>
	/// A parameter of a DataSetCommand.
	/// </summary>
	public class DataSetParameter : xSQLParameter
	{
		/// <summary>
		/// Creates an empty parameter.
		/// </summary>
		public DataSetParameter()
		{
		}

		/// <summary>
		/// Creates a parameter with a value.
		/// </summary>
		public DataSetParameter(string name, object value) : base(name, value)
		{
		}

		/// <summary>
		/// Creates a parameter filled from a row column; the container is not used.
		/// </summary>
		public DataSetParameter(IContainer container, string name, Type type, int size, string sourceColumn, ParameterDirection direction, DataRowVersion version)
			: base(name, type, size, sourceColumn, direction, version)
		{
		}

		/// <summary>
		/// Creates a parameter filled from a row column.
		/// </summary>
		public DataSetParameter(string name, Type type, int size, string sourceColumn, ParameterDirection direction, DataRowVersion version)
			: base(name, type, size, sourceColumn, direction, version)
		{
		}
	}
}
