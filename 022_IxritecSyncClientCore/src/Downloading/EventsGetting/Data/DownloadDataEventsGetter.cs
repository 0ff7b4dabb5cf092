/*
 * Turns the rows of a downloaded package file into transaction commands, one for each row that
 * belongs to a sync table. A table store built from the sync tables is handed to the row reader,
 * and each row is converted by the convertor. Commands are yielded lazily, so the file is read
 * only as the caller enumerates, and both readers are disposed when enumeration ends or the
 * enumerator is disposed. A notice is logged each time the reader moves on from one table to the
 * next.
 */
using System.Collections.Generic;
using Ixritec.Sync.Client.Core.ClientDatabase.Transaction;
using Ixritec.Sync.Client.Core.Downloading.EventsGetting.Data.Converting;
using Ixritec.Sync.Client.Core.Logging;
using Ixritec.Sync.Client.Core.SyncTablesGetting;
using DalleZo.Core.Interfaces.IO;
using Ixritec.Sync.DataCommon;
using Ixritec.Sync.DataCommon.Database;
using Ixritec.Sync.DataReading;
using Ixritec.Sync.DataReading.SyncTablesStoring;
using Ixritec.Sync.Contract;

namespace Ixritec.Sync.Client.Core.Downloading.EventsGetting.Data
{
    public class DownloadDataEventsGetter : IDownloadDataEventsGetter
    {
        private readonly ISyncTableStoreFactory syncTableStoreFactory;
        private readonly ISyncRowsReaderFactory syncRowsReaderFactory;
        private readonly IDownloadDataConvertor downloadDataConvertor;
        /// <summary>
        /// Schema-qualified name of the table whose rows are being read, used only to log a table
        /// once its rows are done; it lives on the instance, not per call.
        /// </summary>
        private string currentTableName;
        
        public DownloadDataEventsGetter(ISyncTableStoreFactory syncTableStoreFactory, ISyncRowsReaderFactory syncRowsReaderFactory, IDownloadDataConvertor downloadDataConvertor)
        {
            this.syncTableStoreFactory = syncTableStoreFactory;
            this.syncRowsReaderFactory = syncRowsReaderFactory;
            this.downloadDataConvertor = downloadDataConvertor;
        }
        
        public IEnumerable<ITransactionCommand> Get(string userId, SyncMode syncMode, IFile downloadFile, IDatabaseConnection databaseConnection, Dictionary<string, SyncClientTable> syncTables, string defaultSyncDefinition)
        {
            using (var syncTableStore = this.syncTableStoreFactory.Create(syncTables.Values))
            {
                using (var downloadSyncRowsReader = this.syncRowsReaderFactory.Create(downloadFile, syncTableStore, defaultSyncDefinition))
                {
                    SyncRow syncRow;

                    while ((syncRow = downloadSyncRowsReader.ReadNext()) != null)
                    {
                        // Rows without a resolved sync table are skipped and yield no command.
                        if (syncRow.SyncTable != null)
                        {
                            // A change of schema.name means every row of the previous table has
                            // been yielded, so that table is logged. When the field is null or
                            // empty, LogProcessedTable logs nothing.
                            if (this.currentTableName != $"{syncRow.SyncTable.Schema}.{syncRow.SyncTable.Name}")
                            {
                                LogProcessedTable(this.currentTableName);
                                this.currentTableName = $"{syncRow.SyncTable.Schema}.{syncRow.SyncTable.Name}";
                            }

                            // The dictionary is keyed by table name without schema; a row whose
                            // table name is not a key throws KeyNotFoundException.
                            var syncClientTable = syncTables[syncRow.SyncTable.Name];
                            yield return this.downloadDataConvertor.ToTransactionCommand(userId, syncMode, syncRow, syncClientTable, databaseConnection);
                        }
                    }

                    // Logs the last table, which has no following table to trigger its notice.
                    LogProcessedTable(this.currentTableName);
                }
            }
        }

        private static void LogProcessedTable(string tableName)
        {
            if (!string.IsNullOrEmpty(tableName))
            {
                ClientLogger.LogNotice("Downloading. Table \"{0}\" is processed", tableName);
            }
        }
    }
}
