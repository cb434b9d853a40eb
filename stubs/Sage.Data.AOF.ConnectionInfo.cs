// Stand-in for the connection-info and working-set part of the outside library Sage.Data.AOF:
// only the members that Sage.Data.CRE calls, written from those calls.
using System;
using System.Collections;

namespace Sage.Data.AOF
{
	/// <summary>
	/// What a data accessor needs to know of the data it works on.
	/// </summary>
	public interface IConnectionInfo
	{
		/// <summary>
		/// Gets the name that picks the access provider.
		/// </summary>
		string ProviderName { get; }

		/// <summary>
		/// Gets the connection string.
		/// </summary>
		string ConnectionString { get; }

		/// <summary>
		/// Makes a copy of the same type and data.
		/// </summary>
		IConnectionInfo Clone();

		/// <summary>
		/// Sets a connection flag.
		/// </summary>
		void SetFlag(string flagName, object flagValue);
	}

	/// <summary>
	/// Base of the connection infos: the provider name, the flags and the cloning template.
	/// </summary>
	public abstract class ConnectionInfo : IConnectionInfo
	{
		private string _providerName;
		private string _additionalFlags = string.Empty;

		/// <summary>
		/// Initializes an empty instance, filled by SetInstanceData when cloning.
		/// </summary>
		protected ConnectionInfo()
		{
		}

		/// <summary>
		/// Initializes an instance for the given access provider.
		/// </summary>
		protected ConnectionInfo(string providerName)
		{
			_providerName = providerName;
		}

		/// <summary>
		/// Gets the name that picks the access provider.
		/// </summary>
		public string ProviderName
		{
			get { return _providerName; }
		}

		/// <summary>
		/// Gets the connection string.
		/// </summary>
		public string ConnectionString
		{
			get { return GetConnectionString(); }
		}

		/// <summary>
		/// Gets the "name=false;" tokens of the Pool and AutoRemove flags set to false.
		/// </summary>
		protected string AdditionalFlags
		{
			get { return _additionalFlags; }
		}

		/// <summary>
		/// Makes a new instance of the derived type through CreateType and copies the data into it.
		/// </summary>
		public IConnectionInfo Clone()
		{
			ConnectionInfo clone = (ConnectionInfo)CreateType();
			SetInstanceData(clone);
			return clone;
		}

		/// <summary>
		/// Hands the flag to ApplyFlag.
		/// </summary>
		public void SetFlag(string flagName, object flagValue)
		{
			ApplyFlag(flagName, flagValue);
		}

		/// <summary>
		/// Builds the connection string.
		/// </summary>
		protected abstract string GetConnectionString();

		/// <summary>
		/// Makes an empty instance of the derived type.
		/// </summary>
		protected abstract IConnectionInfo CreateType();

		/// <summary>
		/// Copies this instance's data into the clone.
		/// </summary>
		protected virtual void SetInstanceData(ConnectionInfo connectionInfo)
		{
			connectionInfo._providerName = _providerName;
			connectionInfo._additionalFlags = _additionalFlags;
		}

		/// <summary>
		/// Takes the Pool and AutoRemove flags; a false value adds "Pool=false;" or
		/// "AutoRemove=false;". Returns false for other flags, which derived classes take.
		/// </summary>
		protected virtual bool ApplyFlag(string flagName, object flagValue)
		{
			if (flagName != "Pool" && flagName != "AutoRemove")
				return false;

			if (!(bool)flagValue)
				_additionalFlags += flagName + "=false;";
			return true;
		}
	}

	/// <summary>
	/// Where a value in the working set is seen.
	/// </summary>
	public enum WorkingSetScope
	{
		/// <summary>
		/// This process.
		/// </summary>
		Local
	}

	/// <summary>
	/// The first version of the working set's read interface.
	/// </summary>
	public interface WorkingSetV1
	{
		/// <summary>
		/// Whether a value is held under the key.
		/// </summary>
		bool Contains(string key);

		/// <summary>
		/// Gets the value held under the key, or null.
		/// </summary>
		object GetValue(string key);
	}

	/// <summary>
	/// One store of named values for the process: every instance sees the same values.
	/// </summary>
	public class WorkingSet : WorkingSetV1
	{
		private static Hashtable _values = Hashtable.Synchronized(new Hashtable());

		/// <summary>
		/// Whether a value is held under the key.
		/// </summary>
		public bool Contains(string key)
		{
			return Contains(key, WorkingSetScope.Local);
		}

		/// <summary>
		/// Whether a value is held under the key in the scope.
		/// </summary>
		public bool Contains(string key, WorkingSetScope scope)
		{
			return _values.ContainsKey(key);
		}

		/// <summary>
		/// Gets the value held under the key, or null.
		/// </summary>
		public object GetValue(string key)
		{
			return GetValue(key, WorkingSetScope.Local);
		}

		/// <summary>
		/// Gets the value held under the key in the scope, or null.
		/// </summary>
		public object GetValue(string key, WorkingSetScope scope)
		{
			return _values[key];
		}

		/// <summary>
		/// Adds a value; the key must not be held yet.
		/// </summary>
		public void AddValue(string key, object value, WorkingSetScope scope)
		{
			_values.Add(key, value);
		}

		/// <summary>
		/// Sets the value held under the key.
		/// </summary>
		public void SetValue(string key, object value, WorkingSetScope scope)
		{
			_values[key] = value;
		}

		/// <summary>
		/// Removes the value held under the key.
		/// </summary>
		public void RemoveValue(string key, WorkingSetScope scope)
		{
			_values.Remove(key);
		}
	}

	/// <summary>
	/// The instance setters that COM clients call to set the current connection infos.
	/// </summary>
	public interface ISetConnectionInfo
	{
		/// <summary>
		/// Sets the accounting info.
		/// </summary>
		void SetAccountingInfo(string dataFolderPath, string userId, string password, bool passwordEncoded);

		/// <summary>
		/// Sets the system info.
		/// </summary>
		void SetSystemInfo(string userId, string password, bool passwordEncoded);

		/// <summary>
		/// Sets the estimating estimate info.
		/// </summary>
		void SetEstimatingEstimateInfo(string estimatePath, string password, bool passwordEncoded);

		/// <summary>
		/// Sets the estimating database info.
		/// </summary>
		void SetEstimatingDatabaseInfo(string dataPath, string password, bool passwordEncoded);

		/// <summary>
		/// Sets the service connection info.
		/// </summary>
		void SetSMConnectionInfo(string serverName, string serverDSN);
	}

	/// <summary>
	/// A connection info whose rights come from license keys.
	/// </summary>
	public interface IRequireLicensing
	{
		/// <summary>
		/// Applies the license keys; returns whether they grant writes.
		/// </summary>
		bool ApplyLicenses(string[] licenses);
	}

	/// <summary>
	/// A connection info that can test its connection.
	/// </summary>
	public interface ITestConnection
	{
		/// <summary>
		/// Connects and throws when that fails.
		/// </summary>
		void TestConnection();
	}
}
