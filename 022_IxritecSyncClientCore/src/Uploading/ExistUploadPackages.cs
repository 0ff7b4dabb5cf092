/*
 * Result of checking pending upload packages: none, all upload-only, or some normal.
 */
namespace Ixritec.Sync.Client.Core.Uploading
{
    public enum ExistUploadPackages
    {
        No,
        AllUploadOnly,
        LeastOneNormal
    }
}
