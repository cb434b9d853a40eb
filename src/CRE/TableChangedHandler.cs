namespace Sage.Data.CRE
{
	/// <summary>
	/// Handles a write that the connection made to a table.
	/// </summary>
	public delegate void TableChangedHandler(object sender, string tableName);
}
