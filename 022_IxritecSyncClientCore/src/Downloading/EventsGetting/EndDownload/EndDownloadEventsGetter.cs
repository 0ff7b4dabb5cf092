/*
 * Yields one end-download command for each sync table that has an EndDownloadTable event script,
 * in the order the tables are given; tables whose script lookup returns null get no command.
 */
using System.Collections.Generic;
using Ixritec.Sync.Client.Core.ClientDatabase.Transaction;
using Ixritec.Sync.Client.Core.EventRunning;
using Ixritec.Sync.Client.Core.EventRunning.EventScriptGetting;
using Ixritec.Sync.Contract;
using Ixritec.Sync.DataCommon;
using Ixritec.Sync.DataCommon.Database;

namespace Ixritec.Sync.Client.Core.Downloading.EventsGetting.EndDownload
{
    public class EndDownloadEventsGetter : IEndDownloadEventsGetter
    {
        private readonly IEventScriptGetter eventScriptGetter;

        public EndDownloadEventsGetter(IEventScriptGetter eventScriptGetter)
        {
            this.eventScriptGetter = eventScriptGetter;
        }

        public IEnumerable<ITransactionCommand> Get(string userId, SyncMode syncMode, IDatabaseConnection databaseConnection, IEnumerable<SyncTable> syncTables)
        {
            foreach (var table in syncTables)
            {
                // The script is looked up per table from its name, its sync definition and the
                // open connection, one lookup per table as the sequence is enumerated.
                var eventStatement = this.eventScriptGetter.Get(Event.EndDownloadTable, table.Name, table.SyncDefinition, databaseConnection);
                if (eventStatement != null)
                {
                    yield return new EndDownloadTableEvent(table.Name, eventStatement, userId, syncMode);
                }
            }
        }
    }
}
