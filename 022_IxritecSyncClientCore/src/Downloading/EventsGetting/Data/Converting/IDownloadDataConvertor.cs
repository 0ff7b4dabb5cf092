/*
 * Contract turning one downloaded SyncRow for a client table into a single transaction command,
 * using the user id, the sync mode and an open connection.
 */
using Ixritec.Sync.Client.Core.ClientDatabase.Transaction;
using Ixritec.Sync.Client.Core.SyncTablesGetting;
using Ixritec.Sync.Contract;
using Ixritec.Sync.DataCommon.Database;
using Ixritec.Sync.DataReading;

namespace Ixritec.Sync.Client.Core.Downloading.EventsGetting.Data.Converting
{
    public interface IDownloadDataConvertor
    {
        ITransactionCommand ToTransactionCommand(string userId, SyncMode syncMode, SyncRow downloadSyncRow, SyncClientTable syncTable, IDatabaseConnection databaseConnection);
    }
}
