/*
 * Fixes the system database connection to the name "System" and the path "local", with an optional
 * user id and password.
 */
namespace Sage.Data.CRE
{
	/// <summary>
	/// Connection information for the system database.
	/// </summary>
	public class SystemConnectionInfo : CREPervasiveConnectionInfo
	{
		/// <summary>
		/// CurrentConnectionInfo stores one of these as the default when no system connection is
		/// present.
		/// </summary>
		public SystemConnectionInfo()
			: base("System", "local")
		{}

		public SystemConnectionInfo(string userId, string password)
			: base("System", "local", userId, password)
		{}

		#region protected "Methods"

		protected override Sage.Data.AOF.IConnectionInfo CreateType()
		{
			// Uses the parameterless constructor, so the copy starts at the "local" path.
			return new SystemConnectionInfo();
		}
		#endregion
	}
}
