/*
 * Upload state: none, an upload running, or data waiting to upload.
 */
namespace Ixritec.ApplicationLayer.Core
{
    public enum UploadSyncStatus
    {
        None,
        UploadRunning,
        ExistsUploadData
    }
}
