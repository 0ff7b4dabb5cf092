/*
 * Synchronization modes a client can request when beginning a session.
 */
namespace Ixritec.Sync.Contract
{
    /// <summary>
    /// Members take implicit values 0 (Full) through 8 (OfflineOnly), so reordering or inserting
    /// members shifts any stored or cast integers.
    /// </summary>
    public enum SyncMode
    {
        Full,
        ManualNormal,
        ManualUploadOnly,
        AutomaticNormal,
        AutomaticUploadOnly,
        Automatic,
        Incremental,
        AutomaticIncremental,
        OfflineOnly
    }
}
