/*
 * Builds the full ordered command sequence for applying one download package. The begin-download
 * events for the sync tables come first, then one command per data row of the file, then the
 * end-download events. All three parts are enumerated lazily in this order. Nothing, including the
 * table lookup, runs until the caller starts enumerating, and each part starts only after the
 * previous one is exhausted.
 */
using System.Collections.Generic;
using System.Linq;
using DalleZo.Core.Interfaces.IO;
using Ixritec.Sync.Client.Core.ClientDatabase.Transaction;
using Ixritec.Sync.Client.Core.Downloading.EventsGetting.BeginDownload;
using Ixritec.Sync.Client.Core.Downloading.EventsGetting.Data;
using Ixritec.Sync.Client.Core.Downloading.EventsGetting.EndDownload;
using Ixritec.Sync.Client.Core.SyncTablesGetting;
using Ixritec.Sync.Contract;
using Ixritec.Sync.DataCommon.Database;
using Ixritec.Sync.DataWriting;

namespace Ixritec.Sync.Client.Core.Downloading.EventsGetting
{
    public class DownloadEventsGetter : IDownloadEventsGetter
    {
        private readonly ISyncTablesGetter syncTablesGetter;
        private readonly IBeginDownloadEventsGetter beginDownloadEventsGetter;
        private readonly IDownloadDataEventsGetter downloadDataEventsGetter;
        private readonly IEndDownloadEventsGetter endDownloadEventsGetter;
        

        public DownloadEventsGetter(ISyncTablesGetter syncTablesGetter, IBeginDownloadEventsGetter beginDownloadEventsGetter, IDownloadDataEventsGetter downloadDataEventsGetter,
            IEndDownloadEventsGetter endDownloadEventsGetter)
        {
            this.syncTablesGetter = syncTablesGetter;
            this.beginDownloadEventsGetter = beginDownloadEventsGetter;
            this.downloadDataEventsGetter = downloadDataEventsGetter;
            this.endDownloadEventsGetter = endDownloadEventsGetter;
        }
        
        public IEnumerable<ITransactionCommand> Get(string userId, SyncMode syncMode, IFile downloadFile, IDatabaseConnection databaseConnection, string defaultSyncDefinition)
        {
            // Sync tables are loaded once and shared by all three parts. Keying by Name lets the
            // data part find each row's table; a duplicate name makes ToDictionary throw
            // ArgumentException.
            var syncTables = this.syncTablesGetter.GetAllSyncTables(databaseConnection, TableOrder.NotDeleteOrder).ToDictionary(x => x.Name);

            var startDownloadEvents = this.beginDownloadEventsGetter.Get(userId, syncMode, databaseConnection, syncTables.Values);
            foreach (var commandEvent in startDownloadEvents)
            {
                yield return commandEvent;
            }

            // Data commands sit strictly between the begin and end events, so the end-table events
            // run after every row of the package.
            var downloadEvents = this.downloadDataEventsGetter.Get(userId, syncMode, downloadFile, databaseConnection, syncTables, defaultSyncDefinition);
            foreach (var commandEvent in downloadEvents)
            {
                yield return commandEvent;
            }

            var endDownloadEvents = this.endDownloadEventsGetter.Get(userId, syncMode, databaseConnection, syncTables.Values);
            foreach (var commandEvent in endDownloadEvents)
            {
                yield return commandEvent;
            }
        }
    }
}
