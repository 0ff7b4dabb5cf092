/*
 * Looks up the script stored for one event on one table under one sync definition, and keeps the
 * last lookup so that a repeat call with the same three keys skips the database. Get passes the
 * call to GetTableEvent, then stores the keys and the result as the new single cache entry, so
 * each call replaces the previous one.
 */
using Ixritec.Sync.DataCommon.Database;

namespace Ixritec.Sync.Client.Core.EventRunning.EventScriptGetting
{
    public class EventScriptGetter : IEventScriptGetter
    {
        private string previousEventName;
        private string previousStatement;
        private string previousTableName;
        private string previousSyncDefinition;


        public string Get(Event syncEvent, string tableName, string syncDefinition, IDatabaseConnection databaseConnection)
        {
            string results = GetTableEvent(syncEvent, tableName, syncDefinition, databaseConnection);

            // The cache is rewritten on every call, including hits, so it always reflects the most
            // recent request.
            previousTableName = tableName;
            previousSyncDefinition = syncDefinition;
            previousEventName = syncEvent.Name;
            previousStatement = results;

            return results;
        }

        private string GetTableEvent(Event syncEvent, string tableName, string syncDefinition, IDatabaseConnection databaseConnection)
        {
            string results;

            // A hit needs all three keys to match. The connection is not part of the key, so a
            // different connection with the same keys still gets the cached script.
            if (previousTableName == tableName && previousEventName == syncEvent.Name && previousSyncDefinition == syncDefinition)
            {
                results = previousStatement;
            }
            else
            {
                DatabaseParameter tName = new DatabaseParameter(
                    EventScriptQueriesParamsName.TableName,
                    tableName);
                DatabaseParameter eventName = new DatabaseParameter(
                    EventScriptQueriesParamsName.EventName,
                    syncEvent.Name);
                DatabaseParameter syncDef = new DatabaseParameter(
                    EventScriptQueriesParamsName.SyncDefinition,
                    syncDefinition);

                // The parameters are passed in a different order from how they were built. Each
                // one carries a name matching an @ placeholder in the query.
                results = databaseConnection.ExecuteScalar<string>(EventScriptQueries.GetEvetScript, tName, syncDef, eventName);
            }

            return results;
        }
    }
}
