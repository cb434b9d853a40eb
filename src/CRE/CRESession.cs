using Sage.AOF;
using Sage.Data.CRE;
using Sage.Data.CRE.Internal;
using Sage.Data.AOF;    
using Constants = Sage.Data.CRE.Internal.Constants;

namespace Sage.Data.CRE
{
    /// <summary>
    /// Summary description for Session.
    /// </summary>
    public class CRESession : Session
    {
        /// <summary>
        /// Gets or sets the name of the user.
        /// </summary>
        /// <value>The name of the user.</value>
        public string UserName
        {
            get
            {
                // Secured values go through GetSecuredString and SetSecuredString, while plain
                // values such as Company use GetString.
                return GetSecuredString(Constants.UserName);
            }
            set
            {
                SetSecuredString(Constants.UserName, value);
            }
        }

        /// <summary>
        /// Gets or sets the password.
        /// </summary>
        /// <value>The password.</value>
        public string Password
        {
            get
            {
                // Same secured storage as the user name; this getter is the only way to read the
                // password back.
                return GetSecuredString(Constants.Password);
            }
            set
            {
                SetSecuredString(Constants.Password, value);
            }
        }

        /// <summary>
        /// Gets or sets the company.
        /// </summary>
        /// <value>The company.</value>
        public string Company
        {
            get
            {
                return GetString(Constants.Company);
            }
            set
            {
                SetString(Constants.Company, value);
            }
        }

        /// <summary>
        /// Gets or sets the company data folder.
        /// </summary>
        /// <value>The company data folder.</value>
        public string CompanyDataFolder
        {
            get
            {
                // Changing this value makes CachedDatabaseIsCurrent fail for older connections, so
                // the pool closes their idle entries on the next sweep.
                return GetString(Constants.CompanyDataFolder);
            }
            set
            {
                SetString(Constants.CompanyDataFolder, value);
            }
        }

        /// <summary>
        /// Gets or sets the company data folder id.
        /// </summary>
        /// <value>The company data folder id.</value>
        public string CompanyDataFolderId
        {
            get
            {
                // The ID is kept as an object, so any stored type is returned through ToString; an
                // unset ID reads as "".
                if (GetObject(Constants.CompanyDataFolderId) != null)
                    return GetObject(Constants.CompanyDataFolderId).ToString();

                return "";
            }
            set
            {
                SetObject(Constants.CompanyDataFolderId, value);
            }
        }

        /// <summary>
        /// Gets or sets the suite.
        /// </summary>
        /// <value>The suite.</value>
        public string Suite
        {
            get
            {
                // Uses the Sage.AOF suite key, not the CRE constants used by the other properties.
                return GetString(Sage.AOF.Constants.Suite);
            }
            set
            {
                SetString(Sage.AOF.Constants.Suite, value);
            }
        }

        /// <summary>
        /// Gets or sets the company id.
        /// </summary>
        /// <value>The company id.</value>
        public string CompanyId
        {
            get
            {
                // Same rule as the folder ID: an unset value reads as "".
                if (GetObject(Constants.CompanyId) != null)
                    return GetObject(Constants.CompanyId).ToString();

                return "";
            }
            set
            {
                SetObject(Constants.CompanyId, value);
            }
        }

        /// <summary>
        /// Gets or sets the name of the application.
        /// </summary>
        /// <value>The name of the application.</value>
        public string ApplicationName
        {
            get
            {
                return GetString(Constants.ApplicationName);
            }
            set
            {
                SetString(Constants.ApplicationName, value);
            }
        }


        /// <summary>
        /// Gets or sets the state of the connection.
        /// </summary>
        /// <value>The state of the connection.</value>
        public ConnectedState ConnectionState
        {
            get
            {
                // Casting an unset value (null) to this enum throws, so it must be set before it
                // is read.
                return (ConnectedState)GetObject(Constants.ConnectionState);
            }
            set
            {
                SetObject(Constants.ConnectionState, value);
            }
        }

        /// <summary>
        /// Gets or sets the company data folder connection.
        /// </summary>
        /// <value>The company data folder connection.</value>
        public AccountingConnectionInfo CompanyDataFolderConnection
        {
            get
            {
                // The "as" cast returns null both when the value is unset and when it is of
                // another type.
                return GetObject(Constants.CompanyDataFolderConnection) as AccountingConnectionInfo;
            }
            set
            {
                SetObject(Constants.CompanyDataFolderConnection, value);
            }
        }

        /// <summary>
        /// Gets or sets the system connection.
        /// </summary>
        /// <value>The system connection.</value>
        public IConnectionInfo SystemConnection
        {
            get
            {
                // Returns null when unset or when the stored value is not an IConnectionInfo.
                return GetObject(Constants.SystemConnection) as IConnectionInfo;
            }
            set
            {
                SetObject(Constants.SystemConnection, value);
            }
        }

        /// <summary>
        /// Gets or sets the core connection.
        /// </summary>
        /// <value>The core connection.</value>
        public IConnectionInfo CoreConnection
        {
            get
            {
                // Same null rule as SystemConnection.
                return GetObject(Constants.CoreConnection) as IConnectionInfo;
            }
            set
            {
                SetObject(Constants.CoreConnection, value);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CRESession"/> class.
        /// </summary>
        public CRESession()
        {
        }

        /// <summary>
        /// An enumeration to hold the 3 possible states of connection to use for CRE terms.
        /// </summary>
        public enum ConnectedState
        {
            /// <summary>
            /// Connected to the Workstation.
            /// </summary>
            Workstation = 0,
            /// <summary>
            /// Connected to the Enterprise Database.
            /// </summary>
            EnterpriseConnected,
            /// <summary>
            /// Disconnected from Enterprise and using local data.
            /// </summary>
            EnterpriseDisconnected
        }
    }
}
