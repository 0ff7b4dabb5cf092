/*
 * Background sync outcome: Ok, which is the default, or MissingUser.
 */
namespace Ixritec.ApplicationLayer.Core.Sync
{
    public enum BackgroundSyncResult
    {
        Ok,
        MissingUser
    }
}
