/*
 * Parameter names for the event script query. Each must match an @ placeholder in that SQL.
 */
namespace Ixritec.Sync.Client.Core.EventRunning.EventScriptGetting
{
    public class EventScriptQueriesParamsName 
    {
        public const string TableName = "tableName";
        public const string EventName = "eventName";
        public const string SyncDefinition = "syncDefinition";
    }
}
