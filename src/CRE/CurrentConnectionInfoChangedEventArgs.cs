using System;

namespace Sage.Data.CRE
{
    /// <summary>
    /// Contains an updated IConnectionInfo value.
    /// </summary>
    public partial class CurrentConnectionInfoChangedEventArgs : EventArgs
    {
    }
}
