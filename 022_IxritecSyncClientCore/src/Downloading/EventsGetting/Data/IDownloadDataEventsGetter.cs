/*
 * Contract producing transaction commands from a download file, with the client tables passed as a
 * dictionary keyed by string, along with a default sync definition, user id, sync mode and
 * connection.
 */
using System.Collections.Generic;
using DalleZo.Core.Interfaces.IO;
using Ixritec.Sync.Client.Core.ClientDatabase.Transaction;
using Ixritec.Sync.Client.Core.SyncTablesGetting;
using Ixritec.Sync.Contract;
using Ixritec.Sync.DataCommon.Database;

namespace Ixritec.Sync.Client.Core.Downloading.EventsGetting.Data
{
    public interface IDownloadDataEventsGetter
    {
        IEnumerable<ITransactionCommand> Get(string userId, SyncMode syncMode, IFile downloadFile, 
            IDatabaseConnection databaseConnection, Dictionary<string, SyncClientTable> syncTables, string defaultSyncDefinition);
    }
}
