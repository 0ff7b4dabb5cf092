/*
 * A transaction command that deletes one downloaded row from a client table. It binds the user id,
 * the sync mode and the row's values. It then executes the DELETE text from
 * DownloadStatementBuilder, whose WHERE clause refers to each value by its parameter name.
 */
using System.Collections.Generic;
using Ixritec.Sync.Client.Core.ClientDatabase.Transaction;
using Ixritec.Sync.Client.Core.EventRunning.EventScriptGetting;
using Ixritec.Sync.Contract;
using Ixritec.Sync.DataCommon.Database;

namespace Ixritec.Sync.Client.Core.Downloading.EventsGetting.Data.Delete
{
    public class DownloadDeleteEvent : ITransactionCommand
    {
        private readonly IEnumerable<DatabaseParameter> dataParameters;
        private readonly IDatabaseConnection databaseConnection;
        private readonly IEventScriptGetter eventScriptGetter;
        private readonly SyncMode syncMode;
        private readonly SyncTablesGetting.SyncClientTable syncClientTable;
        private readonly string userId;

        public DownloadDeleteEvent(string userId, SyncMode syncMode, SyncTablesGetting.SyncClientTable syncClientTable,
            IEnumerable<DatabaseParameter> dataParameters, IEventScriptGetter eventScriptGetter, IDatabaseConnection databaseConnection)
        {
            this.userId = userId;
            this.syncMode = syncMode;
            this.syncClientTable = syncClientTable;
            this.dataParameters = dataParameters;
            this.eventScriptGetter = eventScriptGetter;
            this.databaseConnection = databaseConnection;
        }

        /// <summary>
        /// No separator is added here, so table Orders gives DownloadDeleteOrders.
        /// </summary>
        public string Id { get { return "DownloadDelete" + syncClientTable.Name; } }

        public void Execute(ITransactionDbCommand transactionDbCommand)
        {
            transactionDbCommand.AddParameter("UserId", userId);
            transactionDbCommand.AddParameter("SyncMode", syncMode);
            transactionDbCommand.AddParameters(dataParameters);
            // The builder returns its cached text when the previous delete was for the same table,
            // so each row of a table is expected to carry the same parameter names. Every name the
            // text uses as @Name is bound just above.
            string statement = Downloading.EventsGetting.Data.DownloadStatementBuilder.BuildDeleteStatement(syncClientTable, dataParameters);

            transactionDbCommand.ExecuteNonQuery(statement);
        }
    }
}
