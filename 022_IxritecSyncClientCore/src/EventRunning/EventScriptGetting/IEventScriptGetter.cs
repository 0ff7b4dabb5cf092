/*
 * Returns a script string for an Event, a table name and a sync definition, given an open
 * connection.
 */
using Ixritec.Sync.DataCommon.Database;

namespace Ixritec.Sync.Client.Core.EventRunning.EventScriptGetting
{
    public interface IEventScriptGetter
    {
        string Get(Event syncEvent, string tableName, string syncDefinition, IDatabaseConnection databaseConnection);
    }
}
