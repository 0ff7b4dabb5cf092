/*
 * Supplies the data writer with the tables to upload and each table's changed rows. Everything is
 * read over the one connection given at construction. Tables come from the sync tables getter in
 * the requested order. Rows are fetched per data type through the upload data getter, and a notice
 * is logged for each type queried.
 */
using System.Collections.Generic;
using System.Linq;
using Ixritec.Sync.Client.Core.Logging;
using Ixritec.Sync.Client.Core.SyncTablesGetting;
using Ixritec.Sync.Client.Core.Uploading.FileWriting.DataGetting;
using Ixritec.Sync.DataCommon.Database;
using Ixritec.Sync.DataWriting;
using Ixritec.Sync.DataWriting.XmlWriting;

namespace Ixritec.Sync.Client.Core.Uploading.FileWriting.DataSource
{
    public class UploadDataSource : IDataSource<SyncClientTable>
    {
        private readonly IDatabaseConnection databaseConnection;
        private readonly ISyncTablesGetter syncTablesGetter;
        private readonly IUploadDataGetter uploadDataGetter;

        public UploadDataSource(ISyncTablesGetter syncTablesGetter, IUploadDataGetter uploadDataGetter,
            IDatabaseConnection databaseConnection)
        {
            this.syncTablesGetter = syncTablesGetter;
            this.uploadDataGetter = uploadDataGetter;
            this.databaseConnection = databaseConnection;
        }

        /// <summary>
        /// Uses the connection stored at construction, so each connection needs its own data
        /// source.
        /// </summary>
        public IEnumerable<SyncClientTable> GetTables(TableOrder tableOrder)
        {
            return syncTablesGetter.GetSyncTablesToUpload(databaseConnection, tableOrder);
        }

        /// <summary>
        /// InsertUpdate always returns no rows, so only the Insert, Update and Delete types are
        /// queried.
        /// </summary>
        public IEnumerable<DataRow> GetTableData(SyncClientTable dataClientTable, DataType dataType)
        {
            var dataRows = Enumerable.Empty<DataRow>();
            if (dataType != DataType.InsertUpdate)
            {
                dataRows = uploadDataGetter.Get(databaseConnection, dataClientTable, dataType);
                // Schema and name joined by a dot, for example "dbo.Orders".
                var table = string.Format("{0}.{1}", dataClientTable.Schema, dataClientTable.Name);
                ClientLogger.LogNotice("Uploading. Script \"{0}\" for table \"{1}\" is executed", dataType, table);
            }
            return dataRows;
        }
    }
}
