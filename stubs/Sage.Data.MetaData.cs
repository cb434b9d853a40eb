// Stand-in for the outside library Sage.Data.MetaData: the metadata interfaces that the
// tsMetaData stand-in implements and PervasiveAccessProvider calls.
using System;
using System.Collections;
using System.Collections.Specialized;

namespace Sage.Data.MetaData
{
	/// <summary>
	/// Loads the metadata of tables and fields.
	/// </summary>
	public interface IMetaDataLoader
	{
		/// <summary>
		/// Gets the field named "table.column".
		/// </summary>
		IDataField GetMetaDataField(string qualifiedName);

		/// <summary>
		/// Gets the table of that name.
		/// </summary>
		IMetaDataTable GetMetaData(string tableName);
	}

	/// <summary>
	/// The facts of one field.
	/// </summary>
	public interface IDataField
	{
		/// <summary>Gets the column name.</summary>
		string ColumnName { get; }

		/// <summary>Gets whether nulls are allowed.</summary>
		bool AllowDBNull { get; }

		/// <summary>Gets the .NET type.</summary>
		Type DataType { get; }

		/// <summary>Gets the size in characters.</summary>
		int ColumnSize { get; }

		/// <summary>Gets the formatting correspondence code, 0 for none.</summary>
		int CorrespondenceCode { get; }

		/// <summary>Gets the section number that the correspondence code formats with.</summary>
		int SectionNumber { get; }
	}

	/// <summary>
	/// The facts of one table.
	/// </summary>
	public interface IMetaDataTable
	{
		/// <summary>
		/// Adds every field of the table to the list.
		/// </summary>
		void GetAllFields(ArrayList fields);

		/// <summary>
		/// Adds the names of the primary key columns to the collection.
		/// </summary>
		void GetPrimaryKeys(StringCollection primaryKeys);
	}
}
