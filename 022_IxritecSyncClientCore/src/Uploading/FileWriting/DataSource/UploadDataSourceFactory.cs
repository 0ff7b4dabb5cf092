/*
 * Creates upload data sources, each sharing the injected tables getter and data getter. Every call
 * returns a new source bound to the connection passed in, so the connection is chosen per upload
 * rather than when the factory is built.
 */
using Ixritec.Sync.Client.Core.SyncTablesGetting;
using Ixritec.Sync.Client.Core.Uploading.FileWriting.DataGetting;
using Ixritec.Sync.DataCommon.Database;
using Ixritec.Sync.DataWriting;

namespace Ixritec.Sync.Client.Core.Uploading.FileWriting.DataSource
{
    public class UploadDataSourceFactory : IUploadDataSourceFactory
    {
        private readonly ISyncTablesGetter syncTablesGetter;
        private readonly IUploadDataGetter uploadDataGetter;

        public UploadDataSourceFactory(ISyncTablesGetter syncTablesGetter, IUploadDataGetter uploadDataGetter)
        {
            this.syncTablesGetter = syncTablesGetter;
            this.uploadDataGetter = uploadDataGetter;
        }

        public IDataSource<SyncClientTable> Create(IDatabaseConnection databaseConnection)
        {
            return new UploadDataSource(syncTablesGetter, uploadDataGetter, databaseConnection);
        }
    }
}
