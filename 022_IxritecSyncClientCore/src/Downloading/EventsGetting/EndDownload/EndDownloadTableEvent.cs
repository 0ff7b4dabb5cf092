/*
 * Transaction command that runs a table's end-download script with the sync's user id and mode
 * bound as the UserId and SyncMode parameters.
 */
using Ixritec.Sync.Client.Core.ClientDatabase.Transaction;
using Ixritec.Sync.Contract;

namespace Ixritec.Sync.Client.Core.Downloading.EventsGetting.EndDownload
{
    public class EndDownloadTableEvent : ITransactionCommand
    {
        private readonly string statement;
        private readonly SyncMode syncMode;
        private readonly string tableName;
        private readonly string userId;

        public EndDownloadTableEvent(string tableName, string statement, string userId, SyncMode syncMode)
        {
            this.tableName = tableName;
            this.statement = statement;
            this.userId = userId;
            this.syncMode = syncMode;
        }

        /// <summary>
        /// The table name prefixed with EndDownload, e.g. EndDownloadOrders for table Orders.
        /// </summary>
        public string Id => "EndDownload" + this.tableName;

        public void Execute(ITransactionDbCommand transactionDbCommand)
        {
            // Parameters are added even when the statement is empty, in which case nothing is
            // executed.
            transactionDbCommand.AddParameter("UserId", this.userId);
            transactionDbCommand.AddParameter("SyncMode", this.syncMode);

            var stmt = this.statement;
            if (!string.IsNullOrEmpty(stmt))
            {
                transactionDbCommand.ExecuteNonQuery(stmt);
            }
        }
    }
}
