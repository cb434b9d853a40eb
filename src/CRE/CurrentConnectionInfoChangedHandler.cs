namespace Sage.Data.CRE
{
    /// <summary>
    /// Handles a change of the current connection info.
    /// </summary>
    public delegate void CurrentConnectionInfoChangedHandler(object sender, CurrentConnectionInfoChangedEventArgs args);
}
