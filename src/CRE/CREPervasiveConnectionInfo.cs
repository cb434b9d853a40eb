using System;

using Sage.AOF;
using Sage.Data.AOF;
using Sage.Diagnostics;
using Sage.LinkedSourceCodeFiles;
using System.Reflection;
using System.Threading;

namespace Sage.Data.CRE
{
    /// <summary>
    /// Base class implementation of a Pervasive Connection Info class that can be used for 
    /// Companies, StoredProcedures, etc.
    /// </summary>
    public abstract class CREPervasiveConnectionInfo : ConnectionInfo, IRequireLicensing, ITestConnection
    {
        // The provider name to be used in the connection string.
        private string _provider;
        // The database folder "dbq" value in the connection string.
        private string _dataFolderPath;

        // User Id to use in the connection string.  Not very useful since the connection will be 
        // pooled.
        private string _userId;

        // Password to be used in the connection string.
        private string _password;

        // Whether or not to apply a devid token to get Write capabilities
        private bool _writesAllowed;

        // License for CRE Pervasive
        private static string WriteLicense
        {
            // The same value is both the key that ApplyLicenses looks for and the GUID that
            // WriteKeyToken writes.
            get
            {
                return "00000000-0000-0000-0000-000000000000";
            }
        }

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="CREPervasiveConnectionInfo"/> class.
        /// </summary>
        protected CREPervasiveConnectionInfo() : base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CREPervasiveConnectionInfo"/> class.
        /// </summary>
        /// <param name="provider">The provider.</param>
        /// <param name="dataFolderPath">The data folder path.</param>
        protected CREPervasiveConnectionInfo(string provider, string dataFolderPath) : base("CREPervasive")
        {
            // The provider name goes into the connection string as is; ConnectionPool searches for
            // strings such as "provider=Accounting Data".
            _provider = provider;
            _dataFolderPath = dataFolderPath;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CREPervasiveConnectionInfo"/> class.
        /// </summary>
        /// <param name="provider">The provider.</param>
        /// <param name="dataFolderPath">The data folder path.</param>
        /// <param name="userId">The user id.</param>
        /// <param name="password">The password.</param>
        protected CREPervasiveConnectionInfo(string provider, string dataFolderPath, string userId, string password) : this(provider, dataFolderPath)
        {
            // Credentials go into the string only when both the user id and the password are
            // non-null.
            _userId = userId;
            _password = password;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets the database folder path for the connection.
        /// </summary>
        public string Database
        {
            get
            {
                return _dataFolderPath;
            }
            set
            {
                // Changing the folder changes the connection string, so the pool treats the result
                // as a different key.
                _dataFolderPath = value;
            }
        }

        /// <summary>
        /// A username to pass for connections.  (Usually not relevant.)
        /// </summary>
        public string UserId
        {
            get
            {
                return _userId;
            }
            set
            {
                _userId = value;
            }
        }

        /// <summary>
        /// A password to use for connection.
        /// </summary>
        public string Password
        {
            set
            {
                // There is no getter; the password can be read back only through EncryptedPassword
                // or inside the connection string.
                _password = value;
            }
        }



        /// <summary>
        /// Gets the encrypted password.
        /// </summary>
        /// <value>The encrypted password.</value>
        public string EncryptedPassword
        {
            get
            {
				// A null or empty password gives "", not an encrypted empty value.
				if(_password != null && _password.Length > 0)
				{
					// The key comes from the public key token of the calling assembly, so callers
					// from different assemblies get different ciphertext.
					Byte[] k = Assembly.GetCallingAssembly().GetName().GetPublicKeyToken();
					return Cryptography.EncryptString(  _password, 
						CryptoAlgorithm.DES, 
						k,
						EncryptionIV);	
				}
				else
				{
					return "";
				}

            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Sets the instance data.
        /// </summary>
        /// <param name="connectionInfo">The connection info.</param>
        protected override void SetInstanceData(ConnectionInfo connectionInfo)
        {
            // The base copy runs first, then this level's fields are written into the new
            // instance.
            base.SetInstanceData(connectionInfo);

            // Assumes the target is a CREPervasiveConnectionInfo; any other type fails with a null
            // reference on the next line.
            CREPervasiveConnectionInfo ci = connectionInfo as CREPervasiveConnectionInfo;

            ci._dataFolderPath = _dataFolderPath;
            ci._password = _password;
            ci._provider = _provider;
            ci._userId = _userId;
            ci._writesAllowed = _writesAllowed;
        }

        /// <summary>
        /// Gets the connection string.
        /// </summary>
        /// <returns></returns>
        protected override string GetConnectionString()
        {
            // The order is fixed: base part, then the write token, then any extra flags. Each part
            // ends with ";" so they join cleanly.
            string constring = BaseConnectionString;

            // Writing lic token is a special case.
            if (_writesAllowed)
                constring += WriteKeyToken();

            if (AdditionalFlags.Length > 0)
                constring += AdditionalFlags;

            return constring;
        }

        /// <summary>
        /// Applies certain flags to the connection info.  Our implementation handles the
        /// licensing.
        /// </summary>
        /// <param name="flagName"></param>
        /// <param name="flagValue"></param>
        /// <returns></returns>
        protected override bool ApplyFlag(string flagName, object flagValue)
        {
            // The base class gets the first chance at each flag; only "LicenseKeys" that the base
            // did not handle are taken here.
            bool messageUnderstood = base.ApplyFlag(flagName, flagValue);

            if (!messageUnderstood && flagName == "LicenseKeys")
            {
                // The value must be a string array; any other type throws InvalidCastException.
                ApplyLicenses((string[])flagValue);
                messageUnderstood = true;
            }

            return messageUnderstood;
        }

        #endregion

		/// <summary>
		/// A fresh array is returned on each call, so a caller cannot change the stored value.
		/// </summary>
		private static byte[] EncryptionIV
		{
			get
			{
				return new byte[]{92, 16, 111, 180, 24, 64, 216, 238};
			}
		}


        /// <summary>
        /// Base part of a connection string, without line ending.
        /// </summary>
        private string BaseConnectionString
        {
            get
            {
                string cstr;

                // With both credentials set, an example is "provider=Core;dbq=local;uid=u;pwd=p;".
                if (_userId != null && _password != null)
                {
                    // The raw password, not the encrypted one, goes into the string.
                    cstr = String.Format(
                        Thread.CurrentThread.CurrentCulture,
                        @"provider={0};dbq={1};uid={2};pwd={3};", 
                        _provider, 
                        ConnectionStringPathEscapeTool.EscapePath(_dataFolderPath), 
                        _userId, 
                        _password);
                }
                else
                {
                    cstr = String.Format(
                        Thread.CurrentThread.CurrentCulture, 
                        @"provider={0};dbq={1};", 
                        _provider, 
                        ConnectionStringPathEscapeTool.EscapePath(_dataFolderPath));
                }

                return cstr;
            }
        }

        /// <summary>
        /// Returns connection string token for writes.
        /// </summary>
        /// <returns></returns>
        private static string WriteKeyToken()
        {
            // The doubled braces print literal braces, giving "devid={<guid>};".
            return String.Format(
                Thread.CurrentThread.CurrentCulture, 
                "devid={{{0}}};", 
                WriteLicense);
        }

        #region IRequire Licensing implementation

        /// <summary>
        /// Whether or not our datasource is writeable is determined through licensing.  
        /// This method sees if it done.
        /// </summary>
        /// <param name="licenses">
        /// License keys array to examine.
        /// </param>
        private bool LookForWriteLicense(string[] licenses)
        {
            // Reset on each call, so applying a list without the key takes away write access
            // granted before.
            _writesAllowed = false;

            // Matching is exact and case-sensitive; a null array throws.
            foreach (string license in licenses)
            {
                if (license == WriteLicense)
                {
                    _writesAllowed = true;
                    break;
                }
            }
            return _writesAllowed;
        }

        /// <summary>
        /// Applies license keys to the connection info so that it can 
        /// determine user access.
        /// </summary>
        /// <param name="licenses">
        /// License keys array to examine.
        /// </param>
        public bool ApplyLicenses(string[] licenses)
        {
            return LookForWriteLicense(licenses);
        }
        #endregion

        /// <summary>
        /// Create a connection to this datasource and test the connectivity.
        /// </summary>
        public void TestConnection()
        {
            // A new, unpooled connection is used, so the test never takes or changes a pooled one.
            tsDbConnection connection = new tsDbConnection();

            connection.ConnectionString = ConnectionString;
            // Failures surface as exceptions; returning normally means the connection worked.
            connection.TestConnection();

            // The tsDbConnection class throws exceptions if the connection actually failed
        }
    }
}
