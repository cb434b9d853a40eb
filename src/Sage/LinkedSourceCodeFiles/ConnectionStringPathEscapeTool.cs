namespace Sage.LinkedSourceCodeFiles
{
	/// <summary>
	/// Makes a path safe to use as a connection string value.
	/// </summary>
	internal static class ConnectionStringPathEscapeTool
	{
		/// <summary>
		/// Encloses a path holding ';', '{' or '}' in braces, doubling any '}', as ODBC quotes
		/// values; any other path is returned as it is.
		/// </summary>
		public static string EscapePath(string path)
		{
			if (path.IndexOfAny(new char[] { ';', '{', '}' }) < 0)
				return path;

			return "{" + path.Replace("}", "}}") + "}";
		}
	}
}
