/*
 * A transaction command that writes one downloaded row into a client table, using the
 * insert-or-update text from DownloadStatementBuilder. It binds the user id, the sync mode and one
 * parameter per table field.
 */
using System.Collections.Generic;
using Ixritec.Sync.Client.Core.ClientDatabase.Transaction;
using Ixritec.Sync.Contract;
using Ixritec.Sync.DataCommon.Database;

namespace Ixritec.Sync.Client.Core.Downloading.EventsGetting.Data.InsertUpdate
{
    public class DownloadInsertUpdateEvent : ITransactionCommand
    {
        private readonly IEnumerable<DatabaseParameter> dataParameters;
        private readonly SyncMode syncMode;
        private readonly SyncTablesGetting.SyncClientTable syncClientTable;
        private readonly string userId;

        public DownloadInsertUpdateEvent(string userId, SyncMode syncMode, SyncTablesGetting.SyncClientTable syncClientTable,
            IEnumerable<DatabaseParameter> dataParameters)
        {
            this.userId = userId;
            this.syncMode = syncMode;
            this.syncClientTable = syncClientTable;
            this.dataParameters = dataParameters;
        }

        /// <summary>
        /// Table Orders gives DownloadInsertUpdateOrders; no separator is added.
        /// </summary>
        public string Id { get { return "DownloadInsertUpdate" + syncClientTable.Name; } }

        public void Execute(ITransactionDbCommand transactionDbCommand)
        {
            transactionDbCommand.AddParameter("UserId", userId);
            transactionDbCommand.AddParameter("SyncMode", syncMode);
            // The text names each field and primary key as @Name, so this list must hold a value,
            // possibly null, for every one of them. DownloadDataConvertor provides that by
            // emitting one parameter per table field.
            transactionDbCommand.AddParameters(dataParameters);
            //состовится строка в зависимости от того есть ли запись в UploadTable(т.е. приоритет у изменений на клиенте)
            string statement = Downloading.EventsGetting.Data.DownloadStatementBuilder.BuildInsertOrUpdateStatement(syncClientTable, dataParameters);

            transactionDbCommand.ExecuteNonQuery(statement);
        }
    }
}
