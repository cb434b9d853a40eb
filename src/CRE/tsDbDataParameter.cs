namespace Sage.Data.CRE
{
	/// <summary>
	/// A parameter of a tsDbCommand.
	/// </summary>
	public class tsDbDataParameter : xSQLParameter
	{
		/// <summary>
		/// Creates an empty parameter.
		/// </summary>
		public tsDbDataParameter()
		{
		}

		/// <summary>
		/// Creates a parameter with a value.
		/// </summary>
		public tsDbDataParameter(string name, object value) : base(name, value)
		{
		}
	}
}
