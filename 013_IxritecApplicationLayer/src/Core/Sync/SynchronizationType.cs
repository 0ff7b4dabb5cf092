/*
 * Sync kinds, Full, Normal or UploadOnly, with Full as the default.
 */
namespace Ixritec.ApplicationLayer.Core.Sync
{
    public enum SynchronizationType
    {
        Full,
        Normal,
        UploadOnly
    }
}
