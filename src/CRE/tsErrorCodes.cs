namespace Sage.Data.CRE
{
	/// <summary>
	/// Status codes that the database engine returns; where a name matches a Btrieve status, the
	/// value is that status number.
	/// </summary>
	public enum tsErrorCodes
	{
		/// <summary>
		/// The operation is not valid for the data it was given.
		/// </summary>
		StatusCode_INVALID_OPERATION = 1,
		/// <summary>
		/// The key value was not found.
		/// </summary>
		StatusCode_UNIQUE_KEYVALUE_NOT_FOUND = 4,
		/// <summary>
		/// The record would duplicate a unique key.
		/// </summary>
		StatusCode_DUPLICATE_KEY = 5,
		/// <summary>
		/// The index (key number) is not valid for the file.
		/// </summary>
		StatusCode_INVALID_BTRIEVE_INDEX = 6,
		/// <summary>
		/// The file was not found.
		/// </summary>
		StatusCode_FILE_NOT_FOUND_OR_CANT_CREATE_A_TEMP_FILE = 12,
		/// <summary>
		/// The file is not a data file of the engine.
		/// </summary>
		StatusCode_FILE_IS_NOT_THE_CORRECT_FORMAT = 30,
		/// <summary>
		/// The directory does not exist or cannot be reached.
		/// </summary>
		StatusCode_INVALID_DIRECTORY = 35,
		/// <summary>
		/// Access to the file is denied, as for a write without the write licence.
		/// </summary>
		StatusCode_ACCESS_DENIED = 46,
		/// <summary>
		/// The file is locked by another process.
		/// </summary>
		StatusCode_FILE_ALREADY_OPENED = 85,
		/// <summary>
		/// The record's key is marked for deletion by another transaction (a deadlock); not a
		/// Btrieve status.
		/// </summary>
		KEY_MARKED_FOR_DELETION = 1000,
		/// <summary>
		/// The engine's interface failed (a deadlock); not a Btrieve status.
		/// </summary>
		BTRV_INTERFACE_ERROR = 1001
	}
}
