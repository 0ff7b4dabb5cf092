/*
 * Contract for creating an IDataSource over client sync tables from an open database connection.
 */
using Ixritec.Sync.Client.Core.SyncTablesGetting;
using Ixritec.Sync.DataCommon.Database;
using Ixritec.Sync.DataWriting;

namespace Ixritec.Sync.Client.Core.Uploading.FileWriting.DataSource
{
    public interface IUploadDataSourceFactory
    {
        IDataSource<SyncClientTable> Create(IDatabaseConnection databaseConnection);
    }
}
