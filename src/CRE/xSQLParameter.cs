using System;
using System.Data;

using Microsoft.Data.Sqlite;

namespace Sage.Data.CRE
{
	/// <summary>
	/// Shared parameter of the xSQL families. SQLite binds its value as it stores it (bool as
	/// 0/1, DateTime and decimal as text).
	/// </summary>
	public abstract class xSQLParameter : SqliteParameter
	{
		private Type _coreType = null;
		private DataRowVersion _sourceVersion = DataRowVersion.Current;

		/// <summary>
		/// Creates an empty parameter.
		/// </summary>
		protected xSQLParameter()
		{
		}

		/// <summary>
		/// Creates a parameter with a value.
		/// </summary>
		protected xSQLParameter(string name, object value) : base(name, value)
		{
		}

		/// <summary>
		/// Creates a parameter that DbDataAdapter.Update fills from a column of the row.
		/// </summary>
		protected xSQLParameter(string name, Type type, int size, string sourceColumn, ParameterDirection direction, DataRowVersion version)
		{
			ParameterName = name;
			_coreType = type;
			// Size 0 would make SQLite bind an empty value.
			if(size > 0)
			{
				Size = size;
			}
			SourceColumn = sourceColumn;
			Direction = direction;
			SourceVersion = version;
		}

		/// <summary>
		/// Gets or sets the row version DbDataAdapter.Update reads the value from (SqliteParameter
		/// ignores it).
		/// </summary>
		public override DataRowVersion SourceVersion
		{
			get
			{
				return _sourceVersion;
			}
			set
			{
				_sourceVersion = value;
			}
		}

		/// <summary>
		/// Gets or sets the .NET type of the parameter; by default the type of its value
		/// (Object when the value is null).
		/// </summary>
		public Type CoreType
		{
			get
			{
				if(_coreType != null)
				{
					return _coreType;
				}
				return (Value == null || Value == DBNull.Value) ? typeof(object) : Value.GetType();
			}
			set
			{
				_coreType = value;
			}
		}
	}
}
