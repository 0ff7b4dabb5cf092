/*
 * Outcome reported with an upload.
 */
namespace Ixritec.Sync.Contract
{
    /// <summary>
    /// Success is 0, so default(SyncResultType) is Success.
    /// </summary>
    public enum SyncResultType
    {
        Success,
        Failure
    }
}
