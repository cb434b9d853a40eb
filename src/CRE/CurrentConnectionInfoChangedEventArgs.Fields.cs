using System;
using Sage.Data.CRE;
using Sage.Data.AOF;


namespace Sage.Data.CRE
{
    /// <summary>
    /// The event arguments for the current connection info changed
    /// </summary>
    public sealed partial class CurrentConnectionInfoChangedEventArgs : EventArgs
    {
        /// <summary>
        /// The connection type being modified
        /// </summary>
        public readonly ConnectionInfoType ConnectionInfoType;
        /// <summary>
        /// The specific connection info intended to replace it
        /// </summary>
        public readonly IConnectionInfo ConnectionInfo;

        /// <summary>
        /// Instantiate the event data.
        /// </summary>
        /// <param name="connInfoType"></param>
        /// <param name="connInfo"></param>
        public CurrentConnectionInfoChangedEventArgs(ConnectionInfoType connInfoType, IConnectionInfo connInfo)
        {
            // The fields are readonly, so handlers cannot change the values they receive.
            this.ConnectionInfoType = connInfoType;
            // May be null if the caller passes null; no check is made here.
            this.ConnectionInfo = connInfo;
        }
    }
}
