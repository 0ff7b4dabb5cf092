/*
 * SQL for sync table metadata. The column aliases match SyncClientTable property names so rows map
 * directly onto it.
 */
namespace Ixritec.Sync.Client.Core.SyncTablesGetting.StatementBuilding
{
    public class Statement
    {
        /// <summary>
        /// Ends with ST_SEQNO and no direction. SyncTablesStatementBuilder appends ASC or DESC.
        /// </summary>
        public const string SelectSyncTables = @"
SELECT SyncTable.ST_ID as Id,
       SyncTable.ST_SCHEMA as Schema,
       SyncTable.ST_TABLE as Name,
       SyncTable.ST_UPLOADSCHEMA as UploadSchema,
       SyncTable.ST_UPLOADTABLE as UploadTable,
       SyncTable.ST_SEQNO as SequenceNumber,
       SyncDefinition.SD_DEFINITION as SyncDefinition
FROM SyncTable
    join SyncDefinition
            on SyncTable.SD_ID = SyncDefinition.SD_ID
ORDER BY SD_SEQNO ASC, ST_SEQNO ";

        /// <summary>
        /// Keeps only tables that have both upload targets set and are marked with ST_CHANGED = 1.
        /// </summary>
        public const string SelectSyncTablesWToUpload = @"
SELECT SyncTable.ST_ID as Id,
       SyncTable.ST_SCHEMA as Schema,
       SyncTable.ST_TABLE as Name,
       SyncTable.ST_UPLOADSCHEMA as UploadSchema,
       SyncTable.ST_UPLOADTABLE as UploadTable,
       SyncTable.ST_SEQNO as SequenceNumber,
       SyncDefinition.SD_DEFINITION as SyncDefinition
FROM SyncTable
    join SyncDefinition
            on SyncTable.SD_ID = SyncDefinition.SD_ID
WHERE ST_UPLOADSCHEMA is not null and ST_UPLOADTABLE is not null
      AND ST_CHANGED = 1
ORDER BY SD_SEQNO ASC, ST_SEQNO ";

        public const string SelectSyncTablePrimaryKeys = @"
SELECT STK_FIELD
FROM SyncTableKey
WHERE ST_ID = @ST_ID";
    }
}
