/*
 * Internal states of one Dir upload, from Created (0) to Failed (5).
 */
namespace Ixritec.ApplicationLayer.Dir
{
    internal enum DirUploadStatus
    {
        Created = 0,

        Uploading,

        Successful,

        SuccessfulWithServerFailed,

        NetworkFailed,

        Failed
    }
}
