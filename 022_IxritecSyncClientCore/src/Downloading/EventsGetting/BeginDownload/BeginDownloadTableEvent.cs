/*
 * A transaction command that runs one table's begin-download script, with the user id and sync
 * mode bound as the parameters UserId and SyncMode.
 */
using Ixritec.Sync.Client.Core.ClientDatabase.Transaction;
using Ixritec.Sync.Contract;

namespace Ixritec.Sync.Client.Core.Downloading.EventsGetting.BeginDownload
{
    public class BeginDownloadTableEvent : ITransactionCommand
    {
        private readonly string statement;
        private readonly SyncMode syncMode;
        private readonly string tableName;
        private readonly string userId;

        public BeginDownloadTableEvent(string tableName, string statement, string userId, SyncMode syncMode)
        {
            this.tableName = tableName;
            this.statement = statement;
            this.userId = userId;
            this.syncMode = syncMode;
        }

        public string Id
        {
            // For a table named Orders this gives BeginDownload_Orders.
            get { return "BeginDownload_" + tableName; }
        }

        public void Execute(ITransactionDbCommand transactionDbCommand)
        {
            transactionDbCommand.AddParameter("UserId", userId);
            transactionDbCommand.AddParameter("SyncMode", syncMode);
            string eventAfterInsertScript = statement;
            // Both parameters are bound before this check, so they are added even when a null or
            // empty script means nothing is executed.
            if (!string.IsNullOrEmpty(eventAfterInsertScript))
            {
                transactionDbCommand.ExecuteNonQuery(eventAfterInsertScript);
            }
        }
    }
}
