using System.Data;

using Sage.Diagnostics;

namespace Sage.Data.CRE
{
    /// <summary>
    /// Class that contains an IDbConnection and any auxiliary data related to that connection
    /// (IsInUse, CloseOnRelease, etc.)
    /// Note: This is an internal use only class - Directly accessing its members make the developer accept the risk that 
    /// modifications to it could break this library.
    /// </summary>
    public class ConnectionPoolInfo
    {
        /// <summary>
        /// Changed only by the pool while its lock is held; the class itself adds no locking.
        /// </summary>
        private bool _inUse;
        /// <summary>
        /// Set by RemoveConnections for a checked-out connection and acted on at its next release.
        /// </summary>
        private bool _closeOnRelease;
        /// <summary>
        /// Fixed at construction; the pool finds entries by this reference.
        /// </summary>
        private IDbConnection _connection;


        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="connection"></param>
        public ConnectionPoolInfo(IDbConnection connection)
        {
            // Null is rejected because the pool reads Connection.State on every entry without a
            // null check.
            ArgumentValidator.ValidateNonNullReference(
                connection, 
                "connection", 
                GetType().Name);

            _connection = connection;
        }

        /// <summary>
        /// Whether the connection is in use by an IDbConnection consumer
        /// </summary>
        public bool InUse
        {
            get
            {
                return _inUse;
            }
            set
            {
                // The pool reads and writes this only under its lock; setting it from outside the
                // pool bypasses that lock.
                _inUse = value;
            }
        }

        /// <summary>
        /// Whether or not the connection should be closed when it is "released" from use
        /// </summary>
        public bool CloseOnRelease
        {
            get
            {
                return _closeOnRelease;
            }
            set
            {
                // Has an effect only inside ReleaseConnection; after a close there, the entry is
                // removed from the list.
                _closeOnRelease = value;
            }
        }

        /// <summary>
        /// The IDbConnection being wrapped in this class
        /// </summary>
        public IDbConnection Connection
        {
            get
            {
                return _connection;
            }
        }
    }
}
