/*
 * Contract returning the transaction commands for the upload tables, built through an open
 * connection.
 */
using System.Collections.Generic;
using Ixritec.Sync.Client.Core.ClientDatabase.Transaction;
using Ixritec.Sync.DataCommon.Database;

namespace Ixritec.Sync.Client.Core.Uploading.UploadTablesCleaning
{
    public interface IUploadTablesCleaner
    {
        IEnumerable<ITransactionCommand> GetTransactionCommands(IDatabaseConnection databaseConnection);
    }
}
