/*
 * Builds the begin-download commands for a set of tables. For each table it asks the event script
 * getter for that table's BeginDownloadTable script and yields a BeginDownloadTableEvent carrying
 * the script, user id and sync mode. Results are produced lazily, so no script is fetched until
 * the caller enumerates them.
 */
using System.Collections.Generic;
using Ixritec.Sync.Client.Core.ClientDatabase.Transaction;
using Ixritec.Sync.Client.Core.EventRunning;
using Ixritec.Sync.Client.Core.EventRunning.EventScriptGetting;
using Ixritec.Sync.Contract;
using Ixritec.Sync.DataCommon;
using Ixritec.Sync.DataCommon.Database;

namespace Ixritec.Sync.Client.Core.Downloading.EventsGetting.BeginDownload
{
    public class BeginDownloadEventsGetter : IBeginDownloadEventsGetter
    {
        private readonly IEventScriptGetter eventScriptGetter;

        public BeginDownloadEventsGetter(IEventScriptGetter eventScriptGetter)
        {
            this.eventScriptGetter = eventScriptGetter;
        }

        public IEnumerable<ITransactionCommand> Get(string userId, SyncMode syncMode, IDatabaseConnection databaseConnection,
            IEnumerable<SyncTable> syncTables)
        {
            foreach (SyncTable syncTable in syncTables)
            {
                string eventScript = eventScriptGetter.Get(Event.BeginDownloadTable, syncTable.Name, syncTable.SyncDefinition, databaseConnection);
                // Only a null script skips the table; an empty script still yields an event, and
                // that event then runs nothing.
                if (eventScript != null)
                    yield return new BeginDownloadTableEvent(syncTable.Name, eventScript, userId, syncMode);
            }
        }
    }
}
