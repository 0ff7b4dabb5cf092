/*
 * Constant key names for the user id and sync mode values.
 */
namespace Ixritec.Sync.Client.Core.EventRunning
{
    public class EventsParametersNames
    {
        public const string UserId = "UserId";
        public const string SyncMode = "SyncMode";
    }
}
