using System.Data;
using System.Data.Common;

using Sage.Data.AOF;

namespace Sage.Data.CRE
{
	/// <summary>
	/// Makes the insert, update and delete commands of a tsDbDataAdapter from its select's key
	/// information, when the adapter is about to write a row.
	/// </summary>
	public class tsDbCommandBuilder : DbCommandBuilder
	{
		/// <summary>
		/// Gets or sets the adapter whose commands are made.
		/// </summary>
		public new tsDbDataAdapter DataAdapter
		{
			get { return (tsDbDataAdapter)base.DataAdapter; }
			set { base.DataAdapter = value; }
		}

		/// <summary>
		/// Takes no type information from the schema: SQLite binds any value.
		/// </summary>
		protected override void ApplyParameterInfo(DbParameter parameter, DataRow row, StatementType statementType, bool whereClause)
		{
		}

		/// <summary>
		/// Gets the name of the numbered parameter.
		/// </summary>
		protected override string GetParameterName(int parameterOrdinal)
		{
			return "@p" + parameterOrdinal;
		}

		/// <summary>
		/// Gets the name of the named parameter.
		/// </summary>
		protected override string GetParameterName(string parameterName)
		{
			return "@" + parameterName;
		}

		/// <summary>
		/// Gets the placeholder of the numbered parameter in the SQL text.
		/// </summary>
		protected override string GetParameterPlaceholder(int parameterOrdinal)
		{
			return GetParameterName(parameterOrdinal);
		}

		/// <summary>
		/// Listens to the adapter's RowUpdating so that the commands are made when needed; called
		/// with the old adapter to stop and with the new one, before it is set, to start.
		/// </summary>
		protected override void SetRowUpdatingHandler(DbDataAdapter adapter)
		{
			tsDbDataAdapter dataAdapter = (tsDbDataAdapter)adapter;
			if (adapter == base.DataAdapter)
				dataAdapter.RowUpdating -= OnRowUpdating;
			else
				dataAdapter.RowUpdating += OnRowUpdating;
		}

		private void OnRowUpdating(object sender, RowUpdatingEventArgs e)
		{
			RowUpdatingHandler(e);
		}
	}
}
