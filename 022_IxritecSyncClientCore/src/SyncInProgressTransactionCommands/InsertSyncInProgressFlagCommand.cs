/*
 * Transaction command that marks a sync as in progress by inserting one SyncInfo row with the flag
 * set to 1. It logs before running.
 */
using Ixritec.Sync.Client.Core.ClientDatabase.Transaction;
using Ixritec.Sync.Client.Core.Logging;

namespace Ixritec.Sync.Client.Core.SyncInProgressTransactionCommands
{
    public class InsertSyncInProgressFlagCommand : ITransactionCommand
    {
        private const string InsertSyncInProgressFlagStatement = "insert into SyncInfo(SyncInProgress) values (1)";

        public string Id
        {
            get { return "InsertSyncInProgressFlag"; }
        }

        public void Execute(ITransactionDbCommand transactionDbCommand)
        {
            ClientLogger.LogNotice("InsertSyncInProgressFlagCommand execution started.");
            transactionDbCommand.ExecuteNonQuery(InsertSyncInProgressFlagStatement);
        }
    }
}
