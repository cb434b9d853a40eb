using System.Reflection;
using System.Resources;


namespace Sage.Data.CRE
{
	/// <summary>
	/// Encapsulates access to the StringTable resources.
	/// </summary>
	internal class StringTable
	{
		private StringTable()
		{
		}
		// static initializer
		static StringTable()
		{
			// The resource name must match the embedded resource of this assembly.
			_resources = new ResourceManager("Sage.Data.CRE.StringTable", Assembly.GetExecutingAssembly());
		}

		static ResourceManager _resources;

		// ----------------------------------------
		// Method:	GetString
		// Synopsis:	Retrieves a string from the static table
		// Arguments:	id		The identifier of the string
		// Return:		The string resource
		//----------------------------------------
		public static string GetString(string id)
		{
			// Returns null when the id is not found.
			return _resources.GetString(id);
		}
	}
}
