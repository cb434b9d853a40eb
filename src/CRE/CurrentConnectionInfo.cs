using System;

using Sage.AOF;
using Sage.Data.AOF;
using Sage.Data.CRE.Internal;
using Sage.Security;

namespace Sage.Data.CRE
{

	// ----------------------------------------
	// Class:	CurrentConnectionInfo
	// Synopsis:Provides the current connection info and allows one to be set
	//----------------------------------------
	[System.Runtime.InteropServices.Guid("338F7C32-14BD-4455-9416-0B56E42C0F41")]
	[System.Runtime.InteropServices.ProgId("Sage.Data.CRE.CurrentConnectionInfo")]
	[System.Runtime.InteropServices.ComVisible(true)]
	[System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
	public sealed class CurrentConnectionInfo : ISetConnectionInfo
	{
		// ----------------------------------------
		// Event:	CurrentConnectionInfoChanged
		// Synopsis:Triggered when one of the providers current info has changed
		//----------------------------------------
		public static event CurrentConnectionInfoChangedHandler CurrentConnectionInfoChanged;

		// ----------------------------------------
		// Constructor:	CurrentConnectionInfo	(static)
		// Synopsis:	Establishes a default value for the system connection
		//----------------------------------------
		static CurrentConnectionInfo()
		{
			// add a new SystemConnectionInfo as default if no provider is installed
			WorkingSet workingSet = new WorkingSet();
			// The static constructor and the instance constructor both seed a default system
			// connection, so the key exists whether the type is first touched statically or
			// created through COM.
			if (! workingSet.Contains(WorkingSetConnectionKeys.SystemConnection))
				workingSet.AddValue(WorkingSetConnectionKeys.SystemConnection, new SystemConnectionInfo(), WorkingSetScope.Local);
		}

		// ----------------------------------------
		// Constructor:	CurrentConnectionInfo
		// Synopsis:	Establishes a default value for the system connection
		//----------------------------------------
		public CurrentConnectionInfo()
		{
			// add a new SystemConnectionInfo as default if no provider is installed
			WorkingSet workingSet = new WorkingSet();
			// Only adds when the key is absent, so a system connection set earlier is never
			// overwritten by the default.
			if (! workingSet.Contains(WorkingSetConnectionKeys.SystemConnection))
				workingSet.AddValue(WorkingSetConnectionKeys.SystemConnection, new SystemConnectionInfo(), WorkingSetScope.Local);
		}

		// ----------------------------------------
		// Method:	GetAccountingInfo
		// Synopsis:Gets the system connection information for accounting
		//----------------------------------------
		public static IConnectionInfo GetAccountingInfo()
		{
			// Passing null flags means no flags are applied to the clone.
			IConnectionInfo connectionInfo = GetConnection(WorkingSetConnectionKeys.AccountingConnection, null);
			// When no accounting info has been set, this falls back to the object the session
			// holds for the company data folder connection; it may still be null if there is no
			// session.
			if (connectionInfo == null)
				connectionInfo = GetConnectionFromWorkingSetSession(Internal.Constants.CompanyDataFolderConnection);

			return connectionInfo;
		}

		// ----------------------------------------
		// Method:	GetSolvinorOfficeInfo
		// Synopsis:Gets the system connection information for Solvinor office
		//----------------------------------------
		public static IConnectionInfo GetSolvinorOfficeInfo()
		{
			// Same fallback as accounting, but to the core connection object held by the session.
			IConnectionInfo connectionInfo = GetConnection(WorkingSetConnectionKeys.SolvinorOfficeConnection, null);
			if (connectionInfo == null)
				connectionInfo = GetConnectionFromWorkingSetSession(Internal.Constants.CoreConnection);

			return connectionInfo;
		}

		// ----------------------------------------
		// Method:	GetAccountingInfo
		// Synopsis:Gets the system connection information for accounting
		//----------------------------------------
		public static IConnectionInfo GetAccountingInfo(System.Collections.DictionaryEntry[] flags)
		{
				// Unlike the parameterless overload, this one has no session fallback and returns
				// null when the key is absent.
				return GetConnection(WorkingSetConnectionKeys.AccountingConnection, flags);
		}

		// ----------------------------------------
		// Method:	GetSystemInfo
		// Synopsis:Gets the system connection information for system
		//----------------------------------------
		public static IConnectionInfo GetSystemInfo()
		{
			return GetConnection(WorkingSetConnectionKeys.SystemConnection, null);
		}

		// ----------------------------------------
		// Method:	GetSystemInfo
		// Synopsis:Gets the system connection information for system
		//----------------------------------------
		public static IConnectionInfo GetSystemInfo(System.Collections.DictionaryEntry[] flags)
		{
			return GetConnection(WorkingSetConnectionKeys.SystemConnection, flags);
		}

		// ----------------------------------------
		// Method:	GetEstimatingEstimateInfo
		// Synopsis:Gets the system connection information for estimating estimates
		//----------------------------------------
		public static IConnectionInfo GetEstimatingEstimateInfo()
		{
			return GetConnection(WorkingSetConnectionKeys.EstimatingEstimateConnection, null);
		}

		// ----------------------------------------
		// Method:	GetEstimatingEstimateInfo
		// Synopsis:Gets the system connection information for estimating estimates
		//----------------------------------------
		public static IConnectionInfo GetEstimatingEstimateInfo(System.Collections.DictionaryEntry[] flags)
		{
			return GetConnection(WorkingSetConnectionKeys.EstimatingEstimateConnection, flags);
		}

		// ----------------------------------------
		// Method:	GetEstimatingDatabaseInfo
		// Synopsis:Gets the system connection information for estimating databases
		//----------------------------------------
		public static IConnectionInfo GetEstimatingDatabaseInfo()
		{
			return GetConnection(WorkingSetConnectionKeys.EstimatingDatabaseConnection, null);
		}

		// ----------------------------------------
		// Method:	GetEstimatingDatabaseInfo
		// Synopsis:Gets the system connection information for estimating databases
		//----------------------------------------
		public static IConnectionInfo GetEstimatingDatabaseInfo(System.Collections.DictionaryEntry[] flags)
		{
			return GetConnection(WorkingSetConnectionKeys.EstimatingDatabaseConnection, flags);
		}

		// ----------------------------------------
		// Method:	GetSMConnectionInfo
		// Synopsis:Gets the system connection information for Service connections
		//----------------------------------------
		public static IConnectionInfo GetSMConnectionInfo()
		{
			return GetConnection(WorkingSetConnectionKeys.SMConnection, null);
		}

		// ----------------------------------------
		// Method:	GetLegacyPOIVConnectionInfo
		// Synopsis:Gets the system connection information for POIV connections
		//----------------------------------------
		public static IConnectionInfo GetLegacyPOIVConnectionInfo()
		{
			return GetConnection(WorkingSetConnectionKeys.LegacyPOIVConnection, null);
		}

		// ----------------------------------------
		// Method:	SetAccountingInfo
		// Synopsis:Sets the system connection information for accounting
		//----------------------------------------
		public static void SetAccountingInfo(AccountingConnectionInfo info)
		{
			// Replaces any existing accounting info and raises CurrentConnectionInfoChanged.
			SetConnectionInfo(info, WorkingSetConnectionKeys.AccountingConnection);
		}


		// ----------------------------------------
		// Method:	SetAccountingInfo
		// Synopsis:	Sets the system connection information for accounting
		// Arguments:
		//		userId			Name of the current user
		//		dataFolderPath	The path of the CurrentData folder e.g., c:\2000 Data\CurrentData.
		//		password		Password for the DSNs
		//		passwordEncoded Password is string encoded.
		// Return:		None
		//----------------------------------------
		public void SetAccountingInfo(string dataFolderPath, string userId, string password, bool passwordEncoded)
		{	
			// The password is decoded only when marked encoded; a null password is passed on as
			// is.
			if (passwordEncoded && (password != null))			
				password = StringEncoder.DecodeKey(password);

			AccountingConnectionInfo info = new AccountingConnectionInfo(dataFolderPath, userId, password);			
			SetAccountingInfo(info);
		}


		// ----------------------------------------
		// Method:	SetSystemInfo
		// Synopsis:Sets the system connection information for System
		//----------------------------------------
		public static void SetSystemInfo(SystemConnectionInfo info)
		{
			SetConnectionInfo(info, WorkingSetConnectionKeys.SystemConnection);
		}


		// ----------------------------------------
		// Method:	SetSystemInfo
		// Synopsis:	Sets the system connection information for System
		// Arguments:
		//		userId			Name of the current user
		//		password		Password for the DSNs
		//		passwordEncoded Password is string encoded.
		// Return:		None
		//----------------------------------------
		public void SetSystemInfo(string userId, string password, bool passwordEncoded)
		{	
			// The password is decoded only when marked encoded; a null password is passed on as
			// is.
			if (passwordEncoded && (password != null))			
				password = StringEncoder.DecodeKey(password);

			SystemConnectionInfo info = new SystemConnectionInfo(userId, password);
			SetSystemInfo(info);
		}


		// ----------------------------------------
		// Method:	SetEstimatingEstimateInfo
		// Synopsis:Sets the system connection information for estimating estimates
		//----------------------------------------
		public static void SetEstimatingEstimateInfo(EstimatingEstimateConnectionInfo info)
		{
			SetConnectionInfo(info, WorkingSetConnectionKeys.EstimatingEstimateConnection);
		}

		/// <summary>
		/// Stores the office connection under its own key and raises the change event like the
		/// other setters.
		/// </summary>
		public static void SetSolvinorOfficeInfo(SolvinorOfficeConnectionInfo solvinorOfficeInfo)
		{
			SetConnectionInfo(solvinorOfficeInfo, WorkingSetConnectionKeys.SolvinorOfficeConnection);
		}
		// ----------------------------------------
		// Method:	SetEstimatingEstimateInfo
		// Synopsis:	Sets the system connection information for estimating estimates
		// Arguments:
		//		estimatePath	The path of the Estimating Estimate data files
		//		password		Password for the DSN
		//		passwordEncoded Password is string encoded.
		// Return:		None
		//----------------------------------------
		public void SetEstimatingEstimateInfo(string estimatePath, string password, bool passwordEncoded)
		{	
			// The password is decoded only when marked encoded; a null password is passed on as
			// is.
			if (passwordEncoded && (password != null))		
				password = StringEncoder.DecodeKey(password);
		
			// No user id is taken; the base receives null for it.
			EstimatingEstimateConnectionInfo info = new EstimatingEstimateConnectionInfo(estimatePath, password);
			SetEstimatingEstimateInfo(info);
		}

		// ----------------------------------------
		// Method:	SetEstimatingDatabaseInfo
		// Synopsis:Sets the system connection information for estimating databases
		//----------------------------------------
		public static void SetEstimatingDatabaseInfo(EstimatingDatabaseConnectionInfo info)
		{
			SetConnectionInfo(info, WorkingSetConnectionKeys.EstimatingDatabaseConnection);
		}

		// ----------------------------------------
		// Method:	SetEstimatingDatabaseInfo
		// Synopsis:	Sets the system connection information for estimating databases
		// Arguments:
		//		dataPath		The path of the Estimating database
		//		password		Password for the DSNs
		//		passwordEncoded Password is string encoded.
		// Return:		None
		//----------------------------------------
		public void SetEstimatingDatabaseInfo(string dataPath, string password, bool passwordEncoded)
		{	
			// The password is decoded only when marked encoded; a null password is passed on as
			// is.
			if (passwordEncoded && (password != null))		
				password = StringEncoder.DecodeKey(password);
		
			EstimatingDatabaseConnectionInfo info = new EstimatingDatabaseConnectionInfo(dataPath, password);
			SetEstimatingDatabaseInfo(info);
		}

		// ----------------------------------------
		// Method:	SetSMConnectionInfo
		// Synopsis:Sets the system connection information for Service connections
		//----------------------------------------
		public static void SetSMConnectionInfo(SMConnectionInfo info)
		{
			SetConnectionInfo(info, WorkingSetConnectionKeys.SMConnection);
		}


		// ----------------------------------------
		// Method:	SetSMConnectionInfo
		// Synopsis:	Sets the system connection information for Service connections
		//----------------------------------------
		public void SetSMConnectionInfo(string serverName, string serverDSN)
		{					
			// No password applies here; the info holds only the server name and DSN.
			SMConnectionInfo info = new SMConnectionInfo(serverName, serverDSN);
			SetSMConnectionInfo(info);
		}

		// ----------------------------------------
		// Method:	SetPOIVConnectionInfo
		// Synopsis:Sets the system connection information for POIV connections
		//----------------------------------------
		public static void SetPOIVConnectionInfo(LegacyPOIVConnectionInfo info)
		{
			SetConnectionInfo(info, WorkingSetConnectionKeys.LegacyPOIVConnection);
		}


		// ----------------------------------------
		// Method:	GetConnection
		// Synopsis:	Retrieves the connection info from the working set and applies any flags
		//----------------------------------------
		private static IConnectionInfo GetConnection(string key, System.Collections.DictionaryEntry[] flags)
		{
			// Returns null when the key is not in the working set.
			IConnectionInfo connection = null;
			WorkingSet workingSet = new WorkingSet();
			if (workingSet.Contains(key))
			{
				connection = workingSet.GetValue(key) as IConnectionInfo;
				// Callers get a clone, so flags set here and any later changes by the caller do
				// not alter the stored info.
				connection = connection.Clone();

				if (flags != null)
				{
					foreach(System.Collections.DictionaryEntry entry in flags)
					{
						// Each flag key must be a string or the cast throws.
						connection.SetFlag((string)entry.Key, entry.Value);
					}
				}
			}

			return connection;
		}


		// ----------------------------------------
		// Method:	SetConnectionInfo
		// Synopsis:Sets the system connection information
		//----------------------------------------
		private static void SetConnectionInfo(IConnectionInfo info, string workingSetKey)
		{			
			WorkingSet workingSet = new WorkingSet();
            // The info is always written in local scope, updating the entry if present and adding
            // it otherwise.
            if (workingSet.Contains(workingSetKey, WorkingSetScope.Local))
                workingSet.SetValue(workingSetKey, info, WorkingSetScope.Local);
            else
                workingSet.AddValue(workingSetKey, info, WorkingSetScope.Local);

			// The key text is parsed as a ConnectionInfoType name (case sensitive), so every key
			// passed here must match an enum member or Enum.Parse throws after the value is
			// already stored.
			if (CurrentConnectionInfoChanged != null)
				CurrentConnectionInfoChanged(null, new CurrentConnectionInfoChangedEventArgs(
											   (ConnectionInfoType)Enum.Parse(typeof(ConnectionInfoType),workingSetKey, false), info));
		}


		// ----------------------------------------
		// Method:	GetConnectionFromWorkingSetSession
		// Synopsis:	Returns the connection info from the working set
		// Note: This is a temp approach for Service Mngr
		//----------------------------------------
		private static IConnectionInfo GetConnectionFromWorkingSetSession(string connectionId)
		{
			IConnectionInfo connectionInfo = null;

			WorkingSet local = new WorkingSet();
			// Returns null when no session is stored in local scope or the session object is not
			// an IConnectionInfo.
			ISession session = local.GetValue(Sage.AOF.Constants.Session, WorkingSetScope.Local) as ISession;
			
			if (session != null)
			{
				connectionInfo = session.GetObject(connectionId) as IConnectionInfo;
				}

			return connectionInfo;
		}
	} // CurrentConnectionInfo
}
