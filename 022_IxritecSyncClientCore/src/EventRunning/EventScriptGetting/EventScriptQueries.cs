/*
 * Holds the SQL that reads one event's script, joining each script to its table and that table's
 * sync definition, and filtering on all three names.
 */
namespace Ixritec.Sync.Client.Core.EventRunning.EventScriptGetting
{
    public class EventScriptQueries
    {
        public const string GetEvetScript = @"select ss_script
           from SyncScript
           join SyncTable 
             on SyncTable.st_id = SyncScript.st_id
           join SyncDefinition
            on SyncTable.sd_id = SyncDefinition.sd_id
           where SyncTable.st_table = @tableName and SyncDefinition.sd_definition = @syncDefinition and SyncScript.ss_event = @eventName";
    }
}
