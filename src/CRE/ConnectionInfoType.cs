/*
 * Names seven kinds of connection info; no member sets a value, so each integer is its declaration
 * position, making CREAccountingConnectionInfo 0.
 */
namespace Sage.Data.CRE
{
    /// <summary>
    /// Defines available connection info types... .
    /// <example>ConnectionInfoType.CREAccountingConnectionInfo</example>
    /// </summary>
    public enum ConnectionInfoType
    {
        CREAccountingConnectionInfo,
        CREEstimatingEstimateConnectionInfo,
        CREEstimatingDatabaseConnectionInfo,
        CRESystemConnectionInfo,
        SolvinorOfficeConnectionInfo,
        SMConnectionInfo,
        LegacyPOIVConnectionInfo
    }
}
