/*
 * Contract producing the transaction commands for the end-download stage from a user id, a sync
 * mode, an open connection and the sync tables.
 */
using System.Collections.Generic;
using Ixritec.Sync.Client.Core.ClientDatabase.Transaction;
using Ixritec.Sync.Contract;
using Ixritec.Sync.DataCommon;
using Ixritec.Sync.DataCommon.Database;

namespace Ixritec.Sync.Client.Core.Downloading.EventsGetting.EndDownload
{
    public interface IEndDownloadEventsGetter
    {
        IEnumerable<ITransactionCommand> Get(string userId, SyncMode syncMode, IDatabaseConnection databaseConnection, IEnumerable<SyncTable> syncTables);
    }
}
