/*
 * Format string that selects at most one row from a bracket-quoted table name.
 */
namespace Ixritec.Sync.Client.Core.SyncTableFieldsGetting
{
    public class SyncTableFieldsSelectPattern
    {
        public const string GetFields = "SELECT * FROM [{0}] LIMIT 1";
    }
}
