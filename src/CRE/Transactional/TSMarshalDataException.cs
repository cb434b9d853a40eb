using System.Data;

namespace Sage.Data.CRE.Transactional
{
	/// <summary>
	/// A failure that the database engine reported with a status code, for an operation on a
	/// table.
	/// </summary>
	public class TSMarshalDataException : DataException
	{
		private tsErrorCodes _errorCode;
		private string _operation;
		private string _context;

		/// <summary>
		/// Initializes a new instance with the engine's status, the operation that failed (as
		/// "Read QXM"), the context it ran in and the message.
		/// </summary>
		public TSMarshalDataException(tsErrorCodes errorCode, string operation, string context, string message)
			: base(message)
		{
			_errorCode = errorCode;
			_operation = operation;
			_context = context;
		}

		/// <summary>
		/// Gets the engine's status code.
		/// </summary>
		public tsErrorCodes GetErrorCode()
		{
			return _errorCode;
		}

		/// <summary>
		/// Gets the operation that failed, naming the table.
		/// </summary>
		public string GetOperation()
		{
			return _operation;
		}

		/// <summary>
		/// Gets the context the operation ran in, or an empty string.
		/// </summary>
		public string GetContext()
		{
			return _context;
		}
	}
}
