using System;

namespace Sage.Data.CRE
{
    /// <summary>
    /// Provides data providers with a generic connection interface to make use of design pattern of passing a connection of the same type from layer-to-layer, which makes re-use easier and effeciencies much higher.
    /// </summary>
    public interface IDataConnectionProvider : IDisposable
    {
        /// <summary>
        /// Establishes a connection to the respecive database object required for the provided connection type.
        /// </summary>
        void EstablishConnection();
    }
}
