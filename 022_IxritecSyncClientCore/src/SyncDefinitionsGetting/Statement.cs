/*
 * SQL that lists every sync definition name in sequence-number order.
 */
namespace Ixritec.Sync.Client.Core.SyncDefinitionsGetting
{
    public class Statement
    {
        public const string SelectSyncDefinitions = @"
SELECT SD_DEFINITION
FROM SyncDefinition
ORDER BY SD_SEQNO";
    }
}
