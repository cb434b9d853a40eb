using Sage.Data.AOF;

namespace Sage.Data.CRE
{
	/// <summary>
	/// A Core (Sage Database) specific connection info.
	/// </summary>
	public class CoreConnectionInfo : CREPervasiveConnectionInfo
	{
		#region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="CoreConnectionInfo"/> class.
        /// </summary>
		public CoreConnectionInfo() : base("Core", "local")
		{
		}

        /// <summary>
        /// Initializes a new instance of the <see cref="CoreConnectionInfo"/> class.
        /// </summary>
		/// <param name="userId">The user id.</param>
		/// <param name="password">The password.</param>
        public CoreConnectionInfo(string userId, string password) : base("Core", "local", userId, password)
		{
		}
		#endregion

		/// <summary>
		/// Creats the type.
		/// </summary>
		/// <returns></returns>
		protected override IConnectionInfo CreateType()
		{
			// Each copy is a new CoreConnectionInfo, so cloned instances keep the derived type.
			return new CoreConnectionInfo();
		}
		/// <summary>
		/// Sets the instance data.
		/// </summary>
		/// <param name="connectionInfo">The connection info.</param>
        protected override void SetInstanceData(ConnectionInfo connectionInfo)
		{
            // All state lives in the base class, which copies provider, folder, credentials and
            // the write flag.
            base.SetInstanceData(connectionInfo);
		}
		/// <summary>
		/// Gets the connection string.
		/// </summary>
		/// <returns></returns>
		protected override string GetConnectionString()
		{
			// The string is the base one unchanged, with provider "Core" and folder "local" from
			// the constructors.
			return base.GetConnectionString();
		}
	}
}
