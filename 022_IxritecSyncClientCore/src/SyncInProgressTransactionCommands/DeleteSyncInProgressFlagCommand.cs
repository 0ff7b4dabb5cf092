/*
 * Transaction command that clears the sync-in-progress marker by deleting every SyncInfo row. It
 * logs before running. Id names the command within the transaction.
 */
using Ixritec.Sync.Client.Core.ClientDatabase.Transaction;
using Ixritec.Sync.Client.Core.Logging;

namespace Ixritec.Sync.Client.Core.SyncInProgressTransactionCommands
{
    public class DeleteSyncInProgressFlagCommand : ITransactionCommand
    {
        private const string DeleteSyncInProgressFlagStatement = "delete from SyncInfo";

        public string Id
        {
            get { return "DeleteSyncInProgressFlag"; }
        }

        public void Execute(ITransactionDbCommand transactionDbCommand)
        {
            ClientLogger.LogNotice("DeleteSyncInProgressFlagCommand execution started.");
            transactionDbCommand.ExecuteNonQuery(DeleteSyncInProgressFlagStatement);
        }
    }
}
