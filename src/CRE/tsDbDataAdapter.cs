using System.Data;
using System.Data.Common;

using Sage.Data.AOF;

namespace Sage.Data.CRE
{
	/// <summary>
	/// A data adapter for tsDbCommands, raising its row events as the AOF delegates.
	/// </summary>
	public class tsDbDataAdapter : DbDataAdapter
	{
		/// <summary>
		/// Raised before a row is written.
		/// </summary>
		public event RowUpdatingHandler RowUpdating;

		/// <summary>
		/// Raised after a row is written.
		/// </summary>
		public event RowUpdatedHandler RowUpdated;

		/// <summary>
		/// Gets or sets the select command.
		/// </summary>
		public new tsDbCommand SelectCommand
		{
			get { return (tsDbCommand)base.SelectCommand; }
			set { base.SelectCommand = value; }
		}

		/// <summary>
		/// Raises RowUpdating.
		/// </summary>
		protected override void OnRowUpdating(RowUpdatingEventArgs value)
		{
			if (RowUpdating != null)
				RowUpdating(this, value);
		}

		/// <summary>
		/// Raises RowUpdated.
		/// </summary>
		protected override void OnRowUpdated(RowUpdatedEventArgs value)
		{
			if (RowUpdated != null)
				RowUpdated(this, value);
		}
	}
}
