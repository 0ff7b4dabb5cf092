/*
 * Finishes the sync table queries by appending a sort direction to their trailing ST_SEQNO.
 */
using Ixritec.Sync.DataWriting;

namespace Ixritec.Sync.Client.Core.SyncTablesGetting.StatementBuilding
{
    public class SyncTablesStatementBuilder : ISyncTablesStatementBuilder
    {
        public string BuildSelectSyncTablesStatement(TableOrder order)
        {
            return BuildStatement(Statement.SelectSyncTables, order);
        }

        public string BuildSelectSyncTablesToUploadStatement(TableOrder order)
        {
            return BuildStatement(Statement.SelectSyncTablesWToUpload, order);
        }

        private static string BuildStatement(string baseStatement, TableOrder order)
        {
            // Any value other than SequenceNumberAscending gives DESC.
            string orderStr = order == TableOrder.SequenceNumberAscending ? "ASC" : "DESC";

            // For example, SequenceNumberAscending gives "...ST_SEQNO ASC". The base text already
            // ends with a space. SD_SEQNO stays ascending whatever the direction.
            return baseStatement + orderStr;
        }
    }
}
