/*
 * Reads sync table rows, either all of them or only those to upload, using a statement built for
 * the requested order. It then runs one extra query per table to fill in its primary key names.
 */
using System.Collections.Generic;
using System.Linq;
using Ixritec.Sync.Client.Core.SyncTablesGetting.StatementBuilding;
using Ixritec.Sync.DataCommon;
using Ixritec.Sync.DataCommon.Database;
using Ixritec.Sync.DataWriting;

namespace Ixritec.Sync.Client.Core.SyncTablesGetting
{
    public class SyncTablesGetter : ISyncTablesGetter
    {
        private readonly ISyncTablesStatementBuilder syncTablesStatementBuilder;

        public SyncTablesGetter(ISyncTablesStatementBuilder syncTablesStatementBuilder)
        {
            this.syncTablesStatementBuilder = syncTablesStatementBuilder;
        }

        public IEnumerable<SyncClientTable> GetAllSyncTables(IDatabaseConnection databaseConnection, TableOrder tableOrder = TableOrder.SequenceNumberAscending)
        {
            string statement = syncTablesStatementBuilder.BuildSelectSyncTablesStatement(tableOrder);
            // Materialized into an array so the PrimaryKeys assigned below stay on the same
            // objects that are returned. Re-running the query would produce fresh rows without
            // keys.
            SyncClientTable[] syncTables = databaseConnection.ExecuteQuery<SyncClientTable>(statement).ToArray();

            SetPrimaryKeysToEachTable(syncTables, databaseConnection);

            return syncTables;
        }

        public IEnumerable<SyncClientTable> GetSyncTablesToUpload(IDatabaseConnection databaseConnection, TableOrder tableOrder = TableOrder.SequenceNumberAscending)
        {
            string statement = syncTablesStatementBuilder.BuildSelectSyncTablesToUploadStatement(tableOrder);
            SyncClientTable[] syncTables = databaseConnection.ExecuteQuery<SyncClientTable>(statement).ToArray();

            SetPrimaryKeysToEachTable(syncTables, databaseConnection);

            return syncTables;
        }

        /// <summary>
        /// With N tables this runs N queries, one per table, after the initial list query.
        /// </summary>
        private static void SetPrimaryKeysToEachTable(IEnumerable<SyncClientTable> syncTables, IDatabaseConnection databaseConnection)
        {
            foreach (SyncClientTable table in syncTables)
            {
                var parameters = new DatabaseParameter[]
                {
                    new DatabaseParameter(Parameter.SyncTableId, table.Id),
                };
                // Each table's Id is bound to the @ST_ID placeholder.
                table.PrimaryKeys = databaseConnection.GetColumnValues<string>(Statement.SelectSyncTablePrimaryKeys,
                    parameters);
            }
        }
    }
}
