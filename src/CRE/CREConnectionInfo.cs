using System;

using Sage.Data.AOF;

namespace Sage.Data.CRE
{
	/// <summary>
	/// A specific connection info supporting accounting reporting data.
	/// </summary>
	public class AccountingConnectionInfo : CREPervasiveConnectionInfo
	{
		private bool _useRecordLevelSecurity = false;
		private bool _doCompatibilityCheck = false;
		
		/// <summary>
		/// Constructs an empty instance. 
		/// </summary>
		private AccountingConnectionInfo() : base() {}
			
		/// <summary>
		/// Constructs a new instance using the given data folder path.
		/// </summary>
		/// <param name="dataFolderPath"></param>
		public AccountingConnectionInfo(string dataFolderPath) : base("Accounting Data", dataFolderPath)
		{}
		
		/// <summary>
		/// Constructs a new instance using the user id and password
		/// </summary>
		/// <param name="dataFolderPath"></param>
		/// <param name="userId"></param>
		/// <param name="password"></param>
		public AccountingConnectionInfo(string dataFolderPath, string userId, string password) : 
			base("Accounting Data", dataFolderPath, userId, password)
		{}
		
		/// <summary>
		/// Creates a new instance of this class.
		/// </summary>
		/// <returns></returns>
		protected override IConnectionInfo CreateType()
		{
			// Uses the private empty constructor; SetInstanceData then copies the state into the
			// new instance.
			return new AccountingConnectionInfo();
		}

		/// <summary>
		/// Sets the data for the new type.
		/// </summary>
		/// <param name="connectionInfo"></param>
		protected override void SetInstanceData(ConnectionInfo connectionInfo) 
		{
			base.SetInstanceData(connectionInfo);

			// Assumes the target is an AccountingConnectionInfo, as CreateType produces; any other
			// type gives null here and fails on the next line.
			AccountingConnectionInfo cinfo = connectionInfo as AccountingConnectionInfo;

			cinfo._useRecordLevelSecurity = _useRecordLevelSecurity;
			cinfo._doCompatibilityCheck = _doCompatibilityCheck;
		}

	    /// <summary>
	    /// Base connection string used to connect to a Sage application.
	    /// </summary>
	    /// <returns></returns>
	    protected override string GetConnectionString()
	    {
	        // The tokens are appended after the base string, each ending in ";", so both flags
	        // give "...rls=true;do_compatibility_check=true;".
	        string connectionString = base.GetConnectionString();
	        if (_useRecordLevelSecurity)
	        {
	            connectionString += RecordLevelSecurityToken();
	        }
            if (_doCompatibilityCheck)
            {
                connectionString += DoCompatibilityCheckToken();
            }

	        return connectionString;
	    }


		/// <summary>
	    /// Allows for custom setting of specific connection flags.
	    /// </summary>
	    protected override bool ApplyFlag(string flagName, object flagValue)
		{
			bool retVal = base.ApplyFlag(flagName, flagValue);
			
			// Flags the base class has already handled are left to it. The value must be a boxed
			// bool, or the cast throws.
			if(retVal == false && flagName == ConnectionFlags.UseRecordLevelSecurity)
			{
			    _useRecordLevelSecurity = (bool) flagValue;
			    retVal = true;
			}
            if(retVal == false && flagName == ConnectionFlags.DoCompatibilityCheck)
            {
                _doCompatibilityCheck = (bool) flagValue;
                retVal = true;
            }
			return retVal;
		}

	    private static string RecordLevelSecurityToken()
	    {
	        return "rls=true;";
	    }

	    private static string DoCompatibilityCheckToken()
	    {
	        return "do_compatibility_check=true;";
	    }

	}

    /// <summary>
	/// Flags which may be placed in a connection string to control how Sage applications
	/// do database connections.
	/// </summary>
	public sealed class ConnectionFlags
	{
		/// <summary>
		/// Private constructor to prevent instantiation
		/// </summary>
		private ConnectionFlags()
		{
		}

		/// <summary>
		/// String used in the connection string to enable record level security.
		/// </summary>
		public static string UseRecordLevelSecurity
		{
			get
			{
				// The flag is named "UseRLS", but the connection string token it turns on is
				// "rls=true;".
				return "UseRLS";
			}
		}

        /// <summary>
	    /// String used in the connection string to enable compatibility checking.
	    /// </summary>
	    public static string DoCompatibilityCheck
	    {
	        get
	        {
	            return "do_compatibility_check";
	        }
	    }


		/// <summary>
		/// String used in the connection string to specify license feature keys.
		/// </summary>
		public static string LicenseKeys
		{
			get
			{
				return "LicenseKeys";
			}
		}

		/// <summary>
		/// String used in the connection string to enable connection pooling.
		/// </summary>
		public static string Pool
		{
			get
			{
				return "Pool";
			}
		}

		/// <summary>
		/// String used in the connection string to specify that the process should close after the last connection closes.
		/// </summary>
		public static string AutoRemove
		{
			get
			{
				return "AutoRemove";
			}
		}
	}
}
