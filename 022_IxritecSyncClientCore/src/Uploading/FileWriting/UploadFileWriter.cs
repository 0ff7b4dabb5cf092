/*
 * Writes an upload package's table data. Each call builds a data source over the given connection
 * and hands that source, the package and the package id to the injected data writer. What gets
 * written is decided by those two collaborators.
 */
using System;
using Ixritec.Sync.Client.Core.Uploading.FileWriting.DataSource;
using Ixritec.Sync.Client.Core.SyncTablesGetting;
using Ixritec.Sync.DataCommon.Database;
using Ixritec.Sync.DataWriting;

namespace Ixritec.Sync.Client.Core.Uploading.FileWriting
{
	public class UploadFileWriter : IUploadFileWriter
	{
        private readonly IDataWriter<SyncClientTable> dataWriter;
        private readonly IUploadDataSourceFactory uploadDataSourceFactory;

        public UploadFileWriter(IUploadDataSourceFactory uploadDataSourceFactory,
            IDataWriter<SyncClientTable> dataWriter)
        {
            this.uploadDataSourceFactory = uploadDataSourceFactory;
            this.dataWriter = dataWriter;
        }

		public void Write(IUploadPackage uploadPackage, IDatabaseConnection databaseConnection, Guid packageId)
		{
		    var dataSource = uploadDataSourceFactory.Create(databaseConnection);
            dataWriter.Write(dataSource, uploadPackage, packageId);
        }
	}
}
