using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Text.RegularExpressions;
using System.Threading;

using Sage.AOF;
using Sage.Data.AOF;
using Sage.Data.CRE;
using Sage.Diagnostics;

namespace Sage.Data.CRE
{
    /// <summary>
    /// Maintains a run-time collection of db connections so that other classes don't have to.
    /// </summary>
    public class ConnectionPool
    {
        /// <summary>
        /// Hold a static list of connections across the entire application.
        /// </summary>
        private static SortedList _pool = new SortedList();

        /// <summary>
        /// Timer to do lazy-cleanup of the connection pool.
        /// </summary>
        private static Timer _cleanPoolTimer = new Timer(CleanPool, null, 5 * 60 * 1000, 5 * 60 * 1000);

        /// <summary>
        /// Default Constructor.
        /// </summary>
        public ConnectionPool()
        {
        }

        /// <summary>
        /// Gets a List of all currently open connections.
        /// </summary>
        /// <returns></returns>
        public static List<IDbConnection> GetConnections()
        {
            // Builds a fresh list on each call, so callers may iterate it without holding the pool
            // lock while other threads change the pool.
            List<IDbConnection> copyPool = new List<IDbConnection>();

            // All reads and writes of the static pool lock on the pool itself, so the timer
            // callback and callers never walk it at the same time.
            lock (_pool)
            {
                // Lets work on all connection lists backwards so that
                // we don't have to worry about loops being shortened

                // Count down, thru the sorted list entries.
                for (int i = _pool.Count - 1; i >= 0; i--)
                {
                    // Each pool value is an ArrayList of ConnectionPoolInfo entries, keyed by the
                    // exact connection string text.
                    ArrayList connectionSpecificArray = (ArrayList)_pool.GetByIndex(i);

                    foreach (ConnectionPoolInfo connectionPoolData in connectionSpecificArray)
                    {
                        // A connection appears once in the result even if it is listed under more
                        // than one key or more than once in a list.
                        if (!copyPool.Contains(connectionPoolData.Connection))
                            copyPool.Add(connectionPoolData.Connection);
                    }
                }
            }
            // The list holds both in-use and idle connections; an entry's state may change as soon
            // as the lock is released.
            return copyPool;
        }

        /// <summary>
        /// Gets an open connection.  
        /// </summary>
        /// <returns>
        /// </returns>
        public IDbConnection GetConnection(string connectionString)
        {
            // Empty strings are rejected before the lookup, because an empty key could never match
            // a usable pooled entry.
            ArgumentValidator.ValidateNonEmptyString(
                connectionString, 
                "connectionString", 
                GetType().Name);

            IDbConnection resultConnection = null;

            lock (_pool)
            {
                // The lookup is an exact, case-sensitive string match, so two strings that differ
                // only in case or spacing get separate lists.
                if (_pool.ContainsKey(connectionString))
                {
                    ArrayList connectionSpecificArray = (ArrayList)_pool[connectionString];

                    foreach (ConnectionPoolInfo connectionPoolData in connectionSpecificArray)
                    {
                        // Only idle connections that are still open are handed out; closed or
                        // broken idle entries are left for the cleanup timer to remove.
                        if (!connectionPoolData.InUse && connectionPoolData.Connection.State == ConnectionState.Open)
                        {
                            // The entry is marked in use while still under the lock, so two
                            // threads cannot take the same connection.
                            connectionPoolData.InUse = true;
                            resultConnection = connectionPoolData.Connection;
                            break;
                        }
                    }
                }

                // A new connection is not added to the pool here; it joins the pool only when
                // ReleaseConnection is called with it.
                if (resultConnection == null)
                {
                    resultConnection = new tsDbConnection();
                    resultConnection.ConnectionString = connectionString;
                    // Open runs while the pool lock is held, so a slow open blocks every other
                    // pool call until it finishes. A connection that fails to open is disposed.
                    try
                    {
                        resultConnection.Open();
                    }
                    catch
                    {
                        resultConnection.Dispose();
                        throw;
                    }
                }
            }

            return resultConnection;
        }

        /// <summary>
        /// Releases a connection into the "pool" making it available for use 
        /// by another consumer.
        /// </summary>
        /// <param name="connection"></param>
        public void ReleaseConnection(IDbConnection connection)
        {
            // A null connection would fail on reading its ConnectionString, so it is rejected
            // first.
            ArgumentValidator.ValidateNonNullReference(
                connection,
                "connection",
                GetType().Name);

            // The key is read from the connection itself, so releasing it under a different string
            // is not possible.
            string connectionString = connection.ConnectionString;

            // Strings that contain "pool=false" skip the pool; the connection is closed and
            // disposed right away.
            if (ConnectionCanBePooled(connectionString))
            {
                lock (_pool)
                {
                    // The first release for a given string creates that string's list.
                    if (!_pool.ContainsKey(connectionString))
                        _pool.Add(connectionString, new ArrayList());

                    // Always bubble the item found to the top -- it was released last
                    ConnectionPoolInfo bubbleEntry = null;

                    // This will find the specific one, or go to its pool.
                    ArrayList connectionSpecificArray = (ArrayList)_pool[connectionString];

                    // Matches by reference, so only the exact object handed out by GetConnection
                    // is found.
                    foreach (ConnectionPoolInfo connectionPoolData in connectionSpecificArray)
                    {
                        if (connectionPoolData.Connection == connection)
                        {
                            // The entry is marked idle before any close, so the timer never sees a
                            // closed entry that is still flagged in use.
                            connectionPoolData.InUse = false;

                            // This is set by RemoveConnections while the connection was checked
                            // out; here the deferred close and dispose are carried out.
                            if (connectionPoolData.CloseOnRelease)
                                CloseConnection(connection);

                            bubbleEntry = connectionPoolData;

                            // An entry whose connection is still open stays in the list so it can
                            // be reused.
                            if (connection.State == ConnectionState.Open)
                                break;

                            // A connection that is no longer open is dropped. The method breaks
                            // right after Remove, so the foreach never advances over the changed
                            // list.
                            connectionSpecificArray.Remove(connectionPoolData);
                            break;
                        }
                    }
                    // Not found in the list means a connection from GetConnection's new-connection
                    // branch; it is added only if it is still open.
                    if (bubbleEntry == null)
                    {
                        if (connection.State == ConnectionState.Open)
                        {
                            bubbleEntry = new ConnectionPoolInfo(connection);
                            connectionSpecificArray.Add(bubbleEntry);
                        }
                    }
                }
            }
            else
            {
                // A non-poolable connection is closed and disposed; the caller must not use it
                // after release.
                CloseConnection(connection);
            }
        }

        /// <summary>
        /// Makes any Company specific connections scheduled for a close at the next point they are released back into the pool.
        /// </summary>
        public void RemoveConnections(string connectionString)
        {
            // Empty strings are rejected; null handling is left to the validator.
            ArgumentValidator.ValidateNonEmptyString(
                connectionString,
                "connectionString",
                GetType().Name);

            // Idle entries are closed now and busy entries are flagged, so no connection is closed
            // while a consumer still holds it.
            lock (_pool)
            {
                if (_pool.ContainsKey(connectionString))
                {
                    ArrayList connectionSpecificArray = (ArrayList)_pool[connectionString];

                    // Lets work on pool backwards so that we don't have to worry about loops being shortened
                    for (int i = connectionSpecificArray.Count - 1; i >= 0; i--)
                    {
                        // The "as" cast followed by the null check skips any entry that is not a
                        // ConnectionPoolInfo instead of throwing.
                        ConnectionPoolInfo conInfo = (connectionSpecificArray[i] as ConnectionPoolInfo);

                        if (conInfo != null)
                        {
                            if (conInfo.InUse)
                            {
                                // The close is deferred until the holder calls ReleaseConnection.
                                conInfo.CloseOnRelease = true;
                            }
                            else
                            {
                                // The entry is unlisted before the close, so a failing close does
                                // not leave a dead entry in the pool.
                                connectionSpecificArray.RemoveAt(i);   // remove it first, then close it
                                CloseConnection(conInfo.Connection);
                            }
                        }
                    }

                    // Removing all connections doesn't mean we shouldn't remove the ArrayList from the main pool
                    if (connectionSpecificArray.Count == 0)
                        _pool.Remove(connectionString);
                }
            }
        }

        /// <summary>
        /// Determines if a connection can even be contained in the pool or if it is evil.   For instance, something with pooling=no
        /// shouldn't be pooled...
        /// </summary>
        /// <param name="connectionString"></param>
        /// <returns></returns>
        private static bool ConnectionCanBePooled(string connectionString)
        {
            // The check is a plain substring test on the lowercased string, so "Pool=False" also
            // matches, but "pool = false" with spaces does not.
            bool returnValue = true;

            if (connectionString.ToLower(
                Thread.CurrentThread.CurrentCulture).IndexOf("pool=false") >= 0)
                returnValue = false;

            return returnValue;
        }

        /// <summary>
        /// Determines if a connection can be automatically removed when Closed or has exceeded its life
        /// </summary>
        /// <param name="connectionString"></param>
        /// <returns></returns>
        private static bool AutoRemoveConnection(string connectionString)
        {
            // Connections whose strings contain "autoremove=false" are never swept by the timer;
            // they leave the pool only through RemoveConnections or a close on release.
            bool returnValue = true;

            if (connectionString.ToLower(
                Thread.CurrentThread.CurrentCulture).IndexOf("autoremove=false") >= 0)
                returnValue = false;

            return returnValue;
        }

        /// <summary>
        /// Callback used by the cleanup timer to cleanup the pool.
        /// </summary>
        /// <param name="state"></param>
        internal static void CleanPool(object state)
        {
            // Runs on a timer thread-pool thread every five minutes; the first run is five minutes
            // after the class is first used.
            lock (_pool)
            {
                // Work on it backwards since we might be Removing entries
                for (int i = _pool.Count - 1; i >= 0; i--)
                {
                    // The key and value are read by the same index, so the key passed below
                    // belongs to this list.
                    ArrayList connectionSpecificArray = (ArrayList)_pool.GetByIndex(i);

                    // The list is changed in place; a list left empty has its key removed so the
                    // SortedList does not grow forever.
                    CleanActiveConnections((string)_pool.GetKey(i), connectionSpecificArray);

                    if (connectionSpecificArray.Count == 0)
                        _pool.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Removes any connections that need to be closed. Uses the ArrayList's behavior instead of doing a ToArray
        /// </summary>
        /// <param name="connectionString"></param>
        /// <param name="activeConnections"></param>
        private static void CleanActiveConnections(string connectionString, ArrayList activeConnections)
        {
            // Check to see if we want to autoremove this type of connection or if we need to manually clear it
            if (AutoRemoveConnection(connectionString))
            {
                // If a connection in our pool isn't marked in use, we must want to remove it.
                bool removeUnusedConnections = ConnectionsShouldBeClosed(connectionString);

                // Walks backwards because RemoveAt shifts the later items down.
                for (int i = activeConnections.Count - 1; i >= 0; i--)
                {
                    ConnectionPoolInfo connPoolInfo = (ConnectionPoolInfo)activeConnections[i];

                    // In-use entries are never touched here, even when their connection is broken.
                    if (!connPoolInfo.InUse)
                    {
                        // An idle entry is dropped when its connection is closed or broken, or
                        // when its data folder no longer matches the session.
                        if (connPoolInfo.Connection.State == ConnectionState.Closed ||
                            connPoolInfo.Connection.State == ConnectionState.Broken ||
                            (removeUnusedConnections && !connPoolInfo.InUse))
                        {
                            // The entry leaves the list before CloseConnection runs, in the same
                            // order as RemoveConnections.
                            activeConnections.RemoveAt(i);
                            CloseConnection(connPoolInfo.Connection);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Closes and disposes of a connection.
        /// </summary>
        /// <param name="connection"></param>
        private static void CloseConnection(IDbConnection connection)
        {
            // Close is called only when the connection is open; Dispose is always called, so the
            // object cannot be reused afterwards.
            if (connection.State == ConnectionState.Open)
                connection.Close();

            connection.Dispose();
        }

        /// <summary>
        /// Determines if the current location has company specific connections that should be maintained
        /// since an open connection to the database is expected to return.
        /// </summary>
        /// <returns></returns>
        private static bool ConnectionsShouldBeClosed(string connectionString)
        {
            // Assume Old means to close all, while workstation, and visual generic connections are okay.
            return 
                (
                !CachedDatabaseIsCurrent(WorkingSetConnectionKeys.AccountingConnection, "provider=Accounting Data", connectionString) ||
                !CachedDatabaseIsCurrent(WorkingSetConnectionKeys.EstimatingEstimateConnection, "provider=Estimating Estimate", connectionString) ||
                !CachedDatabaseIsCurrent(WorkingSetConnectionKeys.EstimatingDatabaseConnection, "provider=Estimating Database", connectionString)
                );
        }

        /// <summary>
        /// Checks to see if a companydata folder path in the session is the same as a specific connection string being checked.
        /// If the data folder is no longer the same, (or no longer exists) then we want to now close the same named provider connections.
        /// </summary>
        /// <param name="workingSetKey"></param>
        /// <param name="providerKey"></param>
        /// <param name="connectionString"></param>
        /// <returns></returns>
        private static bool CachedDatabaseIsCurrent(string workingSetKey, string providerKey, string connectionString)
        {
            // Defaults to current, so a string that does not match this provider, or a session
            // without this key, never causes a close.
            bool isCurrent = true;

            // A new WorkingSet is made on each call; the session values are read through the
            // WorkingSetV1 cast.
            WorkingSet ws = new WorkingSet();

            // First see if a connection called that exists with a provider called that
            if (((WorkingSetV1)ws).Contains(workingSetKey) &&
                connectionString.IndexOf(providerKey) >= 0)
            {
                // Then see if that specific connection is the open company folder in the session
                string sessionConnectionString = string.Empty;
                // Whichever side has no dbq part compares as an empty string, so two strings with
                // no dbq count as the same folder.
                string newConnectionString = string.Empty;

                // Takes the first "dbq=...;" segment, for example "dbq=C:\Data\Co1;". The match is
                // case-sensitive, so "DBQ=" is not found.
                Regex regex = new Regex(@"dbq=[^;]+;");

                MatchCollection sessionMatches = regex.Matches(((IConnectionInfo)((WorkingSetV1)ws).GetValue(workingSetKey)).ConnectionString);

                if (sessionMatches.Count >= 1)
                    sessionConnectionString = sessionMatches[0].Value;

                MatchCollection newMatches = regex.Matches(connectionString);

                if (newMatches.Count >= 1)
                    newConnectionString = newMatches[0].Value;

                // The comparison ignores case, so "dbq=C:\DATA;" and "dbq=c:\data;" count as the
                // same folder.
                isCurrent =  (string.Compare(sessionConnectionString, newConnectionString, true, Thread.CurrentThread.CurrentCulture) == 0);
            }

            return isCurrent;
        }
    }
}
