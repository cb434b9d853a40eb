using System;

namespace Sage.Data.CRE
{
	/// <summary>
	/// Handles a change that another connection made to the data since this one last read it.
	/// </summary>
	public delegate void ConnectionRefreshedEventHandler(object sender, EventArgs e);
}
