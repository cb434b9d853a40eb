// Stand-in for the outside library Sage.Data: the data-conflict exception.
using System;

namespace Sage.Data
{
	/// <summary>
	/// Thrown when data changed by another user conflicts with a write.
	/// </summary>
	public class DataConflictException : Exception
	{
		/// <summary>
		/// Initializes a new instance with a message.
		/// </summary>
		public DataConflictException(string message)
			: base(message)
		{
		}
	}
}
