/*
 * Contract producing the transaction commands for one download file; unlike the stage getters it
 * takes no table list, only the user id, mode, connection and default sync definition.
 */
using System.Collections.Generic;
using DalleZo.Core.Interfaces.IO;
using Ixritec.Sync.Client.Core.ClientDatabase.Transaction;
using Ixritec.Sync.Contract;
using Ixritec.Sync.DataCommon.Database;

namespace Ixritec.Sync.Client.Core.Downloading.EventsGetting
{
    public interface IDownloadEventsGetter
    {
        IEnumerable<ITransactionCommand> Get(string userId, SyncMode syncMode, IFile downloadFile, IDatabaseConnection databaseConnection, string defaultSyncDefinition);
    }
}
